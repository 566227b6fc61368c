/*
 * Pairs an entry UId with a student Id as a value-equal record key.
 */
namespace selvaRex.Mobile.Lib.Models;

public record class SchoolbagKey
{
    public Guid UId { get; init; }
    public Guid StudentId { get; init; }
}
