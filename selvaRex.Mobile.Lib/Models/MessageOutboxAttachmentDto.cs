/*
 * Maps one message attachment to a row of the Message_Outbox_Attachment table through sqlite-net
 * attributes. The constructor copies the attachment's own Id, name and content type and adds the
 * subscription and message key it belongs to.
 */
using System;
using SQLite;

namespace selvaRex.Mobile.Lib.Models;
[Table("Message_Outbox_Attachment")]
public record MessageOutboxAttachmentDto
{
    [PrimaryKey]
    public Guid Id { get; init; }
    public Guid SubscriptionId { get; init; }
    public Guid MessageKey { get; init; }
    public string Name { get; init; }
    public string ContentType { get; init; }

    /// <summary>
    /// sqlite-net needs a parameterless constructor to build rows it reads back.
    /// </summary>
    public MessageOutboxAttachmentDto() { }
    public MessageOutboxAttachmentDto(Guid subscriptionId,Guid messageKey, MessageAttachment m)
    {
        // The row reuses the attachment's Id as its primary key, so storing the same attachment
        // twice targets the same row.
        Id = m.Id;
        SubscriptionId = subscriptionId;
        MessageKey = messageKey;
        ContentType = m.ContentType;
        Name = m.Name;
    }
}
