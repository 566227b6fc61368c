/*
 * Records for news items: per-item read, like and link state, and a key pairing Id with UId.
 */
namespace selvaRex.Mobile.Lib.Models;

public record NewsInfoDto
{
    public Guid UId { get; init; }
    public int Category { get; init; }
    public DateTime Date { get; set; }
    public bool Unread { get; init; }
    public bool? Likeit { get; init; }
    public string Url { get; init; }
}

public record NewsKey {
    public required Guid Id { get; init; }
    public Guid UId { get; set; }
}
