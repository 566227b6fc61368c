/*
 * Maps a SQLite row tying a teacher, student and subscription to a numeric Code and optional
 * Label, keyed by Id.
 */
using SQLite;

namespace selvaRex.Mobile.Lib.Models;

[Table("TeacherMatiere")]
public record TeacherMatiereDto
{
    [PrimaryKey]
    public Guid Id { get; init; }
    public Guid TeacherId { get; init; }
    public Guid StudentId { get; init; }
    public Guid SubscriptionId { get; init; }
    public int Code { get; init; }
    public string? Label { get; init; }
}
