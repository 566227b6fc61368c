/*
 * Textbook entry that extends TextbookBase. It is built either empty or from a TextbookDto,
 * together with a type and document count that the caller resolves separately.
 */
using Syncfusion.Maui.Scheduler;
using System.Text.Json.Serialization;

namespace selvaRex.Mobile.Lib.Models;

public record TextbookInfo : TextbookBase
{
    public Guid Id { get; init; }
    public TextbookType? Type { get; init; } = null;
    public int DocumentsCount { get; init; } = 0;
    public bool Unread { get; init; } = false;
    public bool Done { get; init; } = false;

    public TextbookInfo() : base() { }

    public TextbookInfo(TextbookDto m, TextbookType? type, int? documentsCount)
            : this()
    {
        Id = m.Id;
        StudentId = m.StudentId;
        UId = m.UId;
        Subject = m.Subject;
        // A null type is replaced by a default TextbookType, so Type is never null after this
        // constructor.
        Type = type ?? new TextbookType();
        StartTime = m.StartTime;
        EndTime = m.EndTime;
        Teacher = m.Teacher;
        // A null count is stored as 0.
        DocumentsCount = documentsCount ?? 0;
        Unread = m.Unread;
        Done = m.Done;
    }
}
