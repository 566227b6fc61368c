/*
 * Identifies a transcript by student and code, with a changeable year.
 */
namespace selvaRex.Mobile.Lib.Models;
public record TranscriptKey
{
    public required Guid StudentId { get; init; }
    public string? Year { get; set; }
    public required int Code { get; init; }
}
