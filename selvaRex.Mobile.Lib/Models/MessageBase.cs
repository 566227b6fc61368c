/*
 * Fields shared by messages; Date and Subject carry the Indexed attribute.
 */
namespace selvaRex.Mobile.Lib.Models;

public record MessageBase
{
    public Guid Id { get; init; }

    [Indexed]
    public DateTime Date { get; init; }

    [Indexed]
    public string? Subject { get; init; }

    public string? Body { get; set; }

    /// <summary>
    /// Priority falls back to Normal when an initializer leaves it unset.
    /// </summary>
    public MessagePriority Priority { get; init; } = MessagePriority.Normal;

    public MessageCategory Type { get; init; }

    public int? Status { get; set; }

    public string? DownloadUrl { get; set; }
}
