/*
 * Record for one textbook entry in daily form, with Date kept as text. Type is the only member
 * that can be reassigned after construction.
 */
using System.Text.Json.Serialization;

namespace selvaRex.Mobile.Lib.Models;

public record TextbookDaily
{
    public string? Date { get; init; } = null;
    public int Matiere { get; init; } = 0;
    public Guid Id { get; init; }
    public Guid UId { get; init; }
    public int TypeCode { get; init; } = 0;
    public string? Subject { get; init; } = null;
    public bool Unread { get; init; } = false;
    public bool Done { get; init; } = false;
    public int AttachmentsCount { get; init; } = 0;
    /// <summary>
    /// True for any count above zero, so zero or negative counts report no attachments.
    /// </summary>
    public bool HasAttachments => AttachmentsCount > 0;

    public TextbookType? Type { get; set; } = null;
}
