/*
 * Maps a SQLite Teacher row tied to a student and subscription, holding plain and Arabic name
 * fields and an optional photo as raw bytes.
 */
using SQLite;

namespace selvaRex.Mobile.Lib.Models;

[Table("Teacher")]
public record TeacherDto
{
    /// <summary>
    /// SQLite assigns Key on insert, while the Guid Id is an ordinary column and not a key here.
    /// </summary>
    [PrimaryKey]
    [AutoIncrement]
    public int Key { get; init; }
    public Guid Id { get; init; }
    public Guid StudentId { get; init; }
    public Guid SubscriptionId { get; init; }
    public string? FirstName { get; init; }
    public string? LastName { get; init; }
    public string? ArabicFirstName { get; init; }
    public string? ArabicLastName { get; init; }
    public byte[]? Photo { get; init; }
}
