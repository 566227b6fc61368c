
/*
 * Flattens inbox messages and their attachment metadata into two SQLite tables, Message_Inbox and
 * Message_Inbox_Attachment. A MessageInboxDto copies a MessageInbox field by field and adds a row
 * Key, the subscription and a read flag. Each MessageInboxAttachmentDto row carries the
 * subscription and a message key so attachments can be found per message.
 */
using System;

namespace selvaRex.Mobile.Lib.Models;

[SQLite.Table("Message_Inbox")]
public record class MessageInboxDto : MessageBase
{
    [SQLite.PrimaryKey]
    public Guid Key { get; init; }

    public Guid SubscriptionId { get; init; }

    public string MessageFrom { get; init; }

	/// <summary>
	/// Unlike most fields this has a setter, so a loaded row can be marked read and saved again.
	/// </summary>
	public bool Unread { get; set; }

	public int AttachmentsCount { get; set; }

    /// <summary>
    /// Derived on each read, so it follows AttachmentsCount, e.g. 0 gives false and 2 gives true.
    /// </summary>
    public bool HasAttachments { get => this.AttachmentsCount > 0; }

	public bool IsDownloaded { get; init; } = false;

	public MessageInboxDto() { }

    /// <summary>
    /// Builds a new row with a fresh Key; m and m.From must not be null or the copy throws.
    /// </summary>
    public MessageInboxDto(Guid subscriptionId, MessageInbox m, bool? unread)
    {
        this.Key = Guid.NewGuid();
        this.Id = m.Id;
        this.SubscriptionId = subscriptionId;
        this.Date = m.Date;
        this.Subject = m.Subject;
        this.Body = m.Body;
        this.Priority = m.Priority;
        // Joins the sender's Type and Value into one string with no separator between them.
        this.MessageFrom = m.From.Type + m.From.Value;
        this.AttachmentsCount = m.AttachmentsCount;
		// A null unread flag counts as unread, so new messages default to Unread true.
		this.Unread = unread ?? true;
        this.Type = m.Type;
        this.Status = m.Status;
        this.DownloadUrl = m.DownloadUrl;
		this.IsDownloaded = false;
    }
    
    /// <summary>
    /// Keeps the given Key, so the rebuilt record keeps the identity of an existing row; here
    /// unread is required rather than defaulted.
    /// </summary>
    public MessageInboxDto(Guid key, Guid subscriptionId, MessageInbox m, bool unread)
    {
        this.Key = key;
        this.Id = m.Id;
        this.SubscriptionId = subscriptionId;
        this.Date = m.Date;
        this.Subject = m.Subject;
        this.Body = m.Body;
        this.Priority = m.Priority;
        this.MessageFrom = m.From.Type + m.From.Value;
        this.AttachmentsCount = m.AttachmentsCount;
		this.Unread = unread;
        this.Type = m.Type;
        this.Status = m.Status;
        this.DownloadUrl = m.DownloadUrl;
        this.IsDownloaded = this.IsDownloaded;
    }
}

[SQLite.Table("Message_Inbox_Attachment")]
public record class MessageInboxAttachmentDto
{
    [SQLite.PrimaryKey]
    public Guid Id { get; init; }

	public Guid SubscriptionId { get; init; }

	public Guid MessageKey { get; init; }

	public string Name { get; init; }
    
	public string ContentType { get; init; }

	public MessageInboxAttachmentDto() { }

    /// <summary>
    /// Each attachment gets its own new Id; only the name and content type are kept from m.
    /// </summary>
    public MessageInboxAttachmentDto(Guid subscriptionId, Guid messageKey, MessageAttachment m)
    {
        this.Id = Guid.NewGuid();
        this.SubscriptionId = subscriptionId;
        this.MessageKey = messageKey;
        this.ContentType = m.ContentType;
		this.Name = m.Name;
    }
}
