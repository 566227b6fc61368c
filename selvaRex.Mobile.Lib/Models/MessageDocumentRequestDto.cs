
/*
 * Stores a MessageDocumentRequest as a Message_DocumentRequest SQLite row, adding a primary Key
 * and the owning subscription and message ids. The three-argument constructor creates a new Key,
 * while the four-argument one keeps a Key the caller already has.
 */
using System;
using System.Reflection.Metadata;

namespace selvaRex.Mobile.Lib.Models;

[SQLite.Table("Message_DocumentRequest")]
public record class MessageDocumentRequestDto : MessageDocumentRequest
{
    [SQLite.PrimaryKey]
    public Guid Key { get; init; }

	public Guid SubscriptionId { get; init; }

	public Guid MessageId { get; init; }

	/// <summary>
	/// Used by sqlite-net when it reads rows back.
	/// </summary>
	public MessageDocumentRequestDto() { }

    public MessageDocumentRequestDto(Guid sub, Guid id, MessageDocumentRequest m) : base(m)
    {
        this.Key = Guid.NewGuid();
        this.SubscriptionId = sub;
        this.MessageId = id;
    }

    public MessageDocumentRequestDto(Guid key, Guid sub, Guid id, MessageDocumentRequest m) : base(m)
    {
        this.Key = key;
        this.SubscriptionId = sub;
        this.MessageId = id;
    }
}
