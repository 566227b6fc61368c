/*
 * Carries total, unread and not-done counts for one Matiere code and teacher; unlike the other
 * models it has no table attribute.
 */
namespace selvaRex.Mobile.Lib.Models
{
    public record TextbookDailySummaryDto
    {
        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public TextbookDailySummaryDto() { }
        required public int Matiere { get; init; }
        required public string? Teacher { get; init; }
        required public int Count { get; init; }
        required public int Unread { get; init; }
        required public int NotDone { get; init; }
    }
}
