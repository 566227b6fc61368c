/*
 * Immutable record that links a download identifier to its student, with an optional name and
 * type.
 */
using System.Text.Json.Serialization;

namespace selvaRex.Mobile.Lib.Models;

public record DocumentAttachmentInfo
{
    public Guid DownloadId { get; init; }
    public Guid StudentId { get; init; }
    public string? Name { get; init; } = null;
    public string? Type { get; init; } = null;
}
