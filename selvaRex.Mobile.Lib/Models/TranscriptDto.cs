/*
 * Stores transcript entries as rows of the SQLite table "Transcript". Each row copies a
 * Transcript's year, code, date, name, unread flag and download URL, and adds the subscription and
 * student ids. Both constructors start with IsDownloaded false.
 */
using SQLite;
using System;

namespace selvaRex.Mobile.Lib.Models;

[Table("Transcript")]
public record TranscriptDto : TranscriptBase
{
    [PrimaryKey]
    public Guid Id { get; init; }
    public Guid SubscriptionId { get; init; }
    public Guid StudentId { get; init; }

    public bool Unread { get; init; }

    public bool IsDownloaded { get; init; }
    public TranscriptDto()
    {
    }
    /// <summary>
    /// The caller supplies the key, for example an existing row's Id, yet IsDownloaded is still
    /// reset to false.
    /// </summary>
    public TranscriptDto(Guid id, Guid subscriptionId, Guid studentId, Transcript m)
    {
        Id = id;
        SubscriptionId = subscriptionId;
        StudentId = studentId;
        Year = m.Year;
        Code = m.Code;
        Date = m.Date;
        Name = m.Name;
        Unread = m.Unread;
        DownloadUrl = m.DownloadUrl;
        IsDownloaded = false;
    }
    /// <summary>
    /// Same copy as above, but with a new random Id on every call.
    /// </summary>
    public TranscriptDto(Guid subscriptionId, Guid studentId, Transcript m)
    {
        Id = Guid.NewGuid();
        SubscriptionId = subscriptionId;
        StudentId = studentId;
        Year = m.Year;
        Code = m.Code;
        Date = m.Date;
        Name = m.Name;
        Unread = m.Unread;
        DownloadUrl = m.DownloadUrl;
        IsDownloaded = false;
    }
}
/// <summary>
/// Adds the row Id to the fields of TranscriptKey.
/// </summary>
public record TranscriptDtoDtoKey : TranscriptKey
{
    public Guid Id { get; init; }
}
