/*
 * Stores a textbook entry as a Textbook row tied to a subscription and a student, copying its
 * fields from a Textbook model; one constructor takes the row key from the caller and the other
 * generates a new Guid, but both otherwise fill the same values.
 */
using SQLite;
using System;

namespace selvaRex.Mobile.Lib.Models
{
    [Table("Textbook")]
    public record TextbookDto : TextbookBase
    {
        [PrimaryKey]
        required public Guid Id { get; init; }
        required public Guid SubscriptionId { get; init; }
        required public int Type { get; init; }
        required public int Matiere { get; init; }
        required public bool Unread { get; init; }
        required public bool Done { get; init; }
        required public bool IsDownloaded { get; init; }

        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public TextbookDto() { }
        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public TextbookDto(Guid id, Guid subscriptionId, Guid studentId, Textbook m)
        {
            (Id, SubscriptionId, StudentId, UId) = (id, subscriptionId, studentId, m.UId);
            Subject = m.Subject;
            Type = m.Type.Code;
            StartTime = m.StartTime;
            EndTime = m.EndTime;
            // A missing Matiere is stored as code 0.
            Matiere = m.Matiere?.Code ?? default;
            Teacher = m.Teacher;
            Unread = m.Unread;
            // New rows always start not done and not downloaded, whatever the source says; Unread
            // is copied from it.
            Done = false;
            DownloadUrl = m.DownloadUrl;
            IsDownloaded = false;
        }

        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public TextbookDto(Guid subscriptionId, Guid studentId, Textbook m)
        {
            (Id, SubscriptionId, StudentId, UId) = (Guid.NewGuid(), subscriptionId, studentId, m.UId);
            Subject = m.Subject;
            Type = m.Type.Code;
            StartTime = m.StartTime;
            EndTime = m.EndTime;
            Matiere = m.Matiere?.Code ?? default;
            Teacher = m.Teacher;
            Unread = m.Unread;
            Done = false;
            DownloadUrl = m.DownloadUrl;
            IsDownloaded = false;
        }
    }
}
