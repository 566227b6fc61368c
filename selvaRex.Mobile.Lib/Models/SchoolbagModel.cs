/*
 * Holds the full detail of a schoolbag entry. It combines a transfer object with a resolved
 * subject, period, type, category, rendered content and attachment list. The identity, title,
 * date, teacher, answer window, download and read fields it copies come from the inherited base.
 */
using Humanizer;

namespace selvaRex.Mobile.Lib.Models;

public record class SchoolbagModel : SchoolbagBase
{
    public Guid Id { get; init; }
    public Subject Matiere { get; init; }
    public Periode Periode { get; init; }
    public SchoolbagCategory Category { get; init; }
    public SchoolbagType Type { get; init; }
    public string Content { get; init; }
    public IEnumerable<SchoolbagDocumentInfo>? Attachments { get; set; }
    /// <summary>
    /// Reports false for both a null list and an empty one, and enumerates Attachments each time it
    /// is read.
    /// </summary>
    public bool HasAttachments => Attachments is not null && Attachments.Any();

    public SchoolbagModel() { }
    public SchoolbagModel(SchoolbagDto m,
        SchoolbagType type,
        SchoolbagCategory category,
        Subject matiere,
        Periode periode,
        string content,
        IEnumerable<SchoolbagDocumentInfo> documents)
    {
        StudentId = m.StudentId;
        UId = m.UId;
        Title = m.Title;
        Matiere = matiere;
        Periode = periode;
        Type = type;
        Category = category;
        Date = m.Date;
        Description = m.Description;
        Teacher = m.Teacher;
        Content = content;
        Attachments = documents;
        Answer = m.Answer;
        AnswerStartTime = m.AnswerStartTime;
        AnswerEndTime = m.AnswerEndTime;
        DownloadUrl = m.DownloadUrl;
        Unread = m.Unread;
    }
}
