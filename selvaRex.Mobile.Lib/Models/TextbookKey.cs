/*
 * Identifies a textbook entry by its UId paired with the owning student.
 */
using System.Text.Json.Serialization;

namespace selvaRex.Mobile.Lib.Models;

public record TextbookKey
{
    public Guid UId { get; init; }
    public Guid StudentId { get; init; }
}
