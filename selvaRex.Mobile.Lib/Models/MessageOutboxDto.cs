
/*
 * Stores a MessageOutbox as a Message_Outbox SQLite row, copying its fields onto MessageBase and
 * adding a fresh primary Key, the subscription and a recipient string built by m.Totostring().
 * HasAttachments is worked out from AttachmentsCount each time it is read.
 */
using System;
using System.Reflection.Metadata;

namespace selvaRex.Mobile.Lib.Models;

[SQLite.Table("Message_Outbox")]
public record class MessageOutboxDto : MessageBase
{
    [SQLite.PrimaryKey]
    public Guid Key { get; init; }

	public Guid SubscriptionId { get; init; }

	public string MessageTo { get; init; }

    public bool Unread { get; set; }

	public int AttachmentsCount { get; init; }

    public bool HasAttachments { get => this.AttachmentsCount > 0; }

    public bool IsDownloaded { get; init; } = false;

	public MessageOutboxDto() { }

    public MessageOutboxDto(Guid subscriptionId, MessageOutbox m, bool? unread)
    {
        // Every call makes a new Key, so saving the same message twice gives two rows.
        this.Key = Guid.NewGuid();
        this.Id = m.Id;
        this.SubscriptionId = subscriptionId;
        this.Date = m.Date;
        this.Subject = m.Subject;
        this.Body = m.Body;
        this.Priority = m.Priority;
        this.MessageTo = m.Totostring();
        this.AttachmentsCount = m.AttachmentsCount;
        this.Type = m.Type;
        this.Unread = false;// It's meaningless in Outbox messages.
        this.Status = m.Status;
        this.DownloadUrl = m.DownloadUrl;
        // A message with no download URL counts as already downloaded, e.g. a null or empty URL
        // gives true.
        this.IsDownloaded = string.IsNullOrEmpty(m.DownloadUrl);
        this.Unread = unread ?? true;
    }
}
