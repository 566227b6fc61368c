
/*
 * Flattens a Schoolbag into a row of the Schoolbag SQLite table, keyed by Id and tied to a
 * subscription and a student. Lookup objects are stored only as their integer codes, and
 * IsDownloaded always starts false when built from a Schoolbag.
 */
namespace selvaRex.Mobile.Lib.Models;

[SQLite.Table("Schoolbag")]
public record SchoolbagDto : SchoolbagBase
{
    [SQLite.PrimaryKey]
    public Guid Id { get; init; }

    public Guid SubscriptionId { get; init; }

    public int Matiere { get; init; }

    public int Type { get; init; }

    public int? Category { get; init; }

    public int Periode { get; init; }

    public bool Unread { get; init; }

    public bool? NotDone { get; init; }

    public bool IsDownloaded { get; init; }

    public SchoolbagDto() { }

    /// <summary>
    /// Uses the given id as the primary key; every other field is copied exactly as in the
    /// constructor that generates a new Id.
    /// </summary>
    public SchoolbagDto(Guid id, Guid subscriptionId, Guid studentId, Schoolbag m)
    {
        this.Id = id;
        this.SubscriptionId = subscriptionId;
        this.StudentId = studentId;

        this.UId = m.UId;
        this.Title = m.Title;
        // A missing Matiere or Periode becomes 0, while a missing Category stays null; Type has no
        // null fallback, so m.Type must be non-null.
        this.Matiere = m.Matiere?.Code ?? 0;
        this.Type = m.Type.Code;
        this.Category = m.Category?.Code;
        this.Periode = m.Periode?.Code ?? 0;
        this.Date = m.Date;
        this.Description = m.Description;
        this.Teacher = m.Teacher;
        this.Answer = m.Answer;
        this.AnswerStartTime = m.AnswerStartTime;
        this.AnswerEndTime = m.AnswerEndTime;
        this.ReturnedOn = m.ReturnedOn;
        this.Unread = m.Unread;
        this.DownloadUrl = m.DownloadUrl;
        this.IsDownloaded = false;
    }

    public SchoolbagDto(Guid subscriptionId, Guid studentId, Schoolbag m)
    {
        // A fresh Guid on each call, so converting the same Schoolbag twice yields two rows with
        // different keys.
        this.Id = Guid.NewGuid();
        this.SubscriptionId = subscriptionId;
        this.StudentId = studentId;

        this.UId = m.UId;
        this.Title = m.Title;
        this.Matiere = m.Matiere?.Code ?? 0;
        this.Type = m.Type.Code;
        this.Category = m.Category?.Code;
        this.Periode = m.Periode?.Code ?? 0;
        this.Date = m.Date;
        this.Description = m.Description;
        this.Teacher = m.Teacher;
        this.Answer = m.Answer;
        this.AnswerStartTime = m.AnswerStartTime;
        this.AnswerEndTime = m.AnswerEndTime;
        this.ReturnedOn = m.ReturnedOn;
        this.Unread = m.Unread;
        this.DownloadUrl = m.DownloadUrl;
        this.IsDownloaded = false;
    }

}
