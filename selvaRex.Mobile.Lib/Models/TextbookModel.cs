using System;
using System.Collections.Generic;
using System.Linq;

namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// Represents a model for a textbook.
/// </summary>
public record TextbookModel : TextbookBase
{
    /// <summary>
    /// Gets the unique identifier of the textbook.
    /// </summary>
    public Guid Id { get; init; }

    /// <summary>
    /// Gets the subject details of the textbook.
    /// </summary>
    public Subject Matiere { get; init; }

    /// <summary>
    /// Gets the type of the textbook.
    /// </summary>
    public TextbookType Type { get; init; }

    /// <summary>
    /// Gets the content of the textbook.
    /// </summary>
    public string Content { get; init; }

    /// <summary>
    /// Gets or sets the textbook attachments of the textbook.
    /// </summary>
    public IEnumerable<TextbookDocumentAttachment> Attachments { get; set; }


    /// <summary>
    /// Gets or sets the schoolbag attachments of the textbook.
    /// </summary>
    public IEnumerable<SchoolbagAttachment> SchoolbagAttachments { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether textbook is done.
    /// </summary>
    public bool Done { get; set; }

    public TextbookModel()
    {
    }

    /// <summary>
    /// Ids, dates, teacher and flags come from the DTO; type, subject details, content and both
    /// attachment lists are stored as passed, null included.
    /// </summary>
    public TextbookModel(
        TextbookDto m,
        TextbookType type,
        Subject matiere,
        string content,
        IEnumerable<TextbookDocumentAttachment> documents,
        IEnumerable<SchoolbagAttachment> bags)
    {
        Id = m.Id;
        UId = m.UId;
        StudentId = m.StudentId;
        Type = type;
        Subject = m.Subject;
        StartTime = m.StartTime;
        EndTime = m.EndTime;
        Matiere = matiere;
        Teacher = m.Teacher;
        Content = content;
        Attachments = documents;
        SchoolbagAttachments = bags;
        Done = m.Done;
        DownloadUrl = m.DownloadUrl;
        Unread = m.Unread;
    }

    /// <summary>
    /// True if either list has at least one item; a null list counts as empty.
    /// </summary>
    public bool HasAttachments => (Attachments != null && Attachments.Any())
        || (SchoolbagAttachments != null && SchoolbagAttachments.Any());

    /// <summary>
    /// One line when there is no end time or it equals the start, otherwise start and end on two
    /// lines; day and month names follow the current culture.
    /// </summary>
    public string Time => (EndTime == null || StartTime == EndTime)
        ? $"{StartTime:dddd dd MMMM}"
        : $"{StartTime:dddd dd MMMM}\n{EndTime:dddd dd MMMM}";

    /// <summary>
    /// Compares dates only, so an end later on the same day stays hidden, while Time still shows
    /// both lines.
    /// </summary>
    public bool EndTimeVisible => EndTime.HasValue && StartTime.Date != EndTime.Value.Date;
}
