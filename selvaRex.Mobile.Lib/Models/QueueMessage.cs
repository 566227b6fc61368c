/*
 * Turns a RabbitMQ delivery into a typed message, and its routing fields back into a compact JSON
 * item. Get decodes the body bytes as UTF-8 JSON with Newtonsoft, stamps the delivery tag, and
 * overwrites the routing fields from the header properties through QueueMessageItem. It then
 * deserializes the nested Body bytes with System.Text.Json into the CLR type that ObjectType picks
 * from Type. GetItems goes the other way, serializing the routing fields plus a notification id.
 */
using Newtonsoft.Json;

using RabbitMQ.Client;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

using JsonSerializer = System.Text.Json.JsonSerializer;

namespace selvaRex.Mobile.Lib.Models;

public record QueueMessage
{
    /// <summary>
    /// Header values replace whatever routing fields the JSON deserializer filled in.
    /// </summary>
    private void SetProperties(QueueMessageItem item)
    {
        Type = item.Type;
        Key = item.Key;
        SubscriptionId = item.SubscriptionId;
        StudentId = item.StudentId;
        Extra = item.Extra;
    }

    public string GetItems(int notificationId)
    {
        // Extra is not passed on, so the serialized item carries a null Extra.
        return JsonSerializer.Serialize(new QueueMessageItem(SubscriptionId, StudentId, Type, Key, notificationId));
    }

    public MessageType GetExtraMessageType()
    {
        // Example: Extra "3" becomes (MessageType)3 without checking that the enum defines it;
        // null or non-numeric text gives None.
        return int.TryParse(Extra, out int o) ? (MessageType)o : MessageType.None;
    }

    /// <summary>
    /// Unlisted types fall back to string; Notes maps to a sequence so the whole list deserializes
    /// at once.
    /// </summary>
    public Type ObjectType => Type switch
    {
        MessageType.Absences => typeof(Absence),
        MessageType.Retards => typeof(Retard),
        MessageType.EDT => typeof(EDT),
        MessageType.Inbox => typeof(MessageInbox),
        MessageType.Outbox => typeof(MessageOutbox),
        MessageType.Circulars => typeof(Circular),
        MessageType.Notices => typeof(Notice),
        MessageType.Agenda => typeof(Event),
        MessageType.Links => typeof(LinkModel),
        MessageType.News => typeof(News),
        MessageType.Schoolbag => typeof(Schoolbag),
        MessageType.Textbook => typeof(Textbook),
        MessageType.Notes => typeof(IEnumerable<Note>),
        MessageType.Bulletins => typeof(Transcript),
        MessageType.Payment => typeof(Payments),
        MessageType.UpdateMessageCategories => typeof(MessageUser),
        MessageType.UpdateSettings => typeof(ClientSettings),
        MessageType.UpdateFeatures => typeof(SubFeatures),
        MessageType.Subscription => typeof(Subscription),
        MessageType.MessageResponse => typeof(MessageResponse),
        _ => typeof(string)
    };

    public static QueueMessage Get(byte[] body, IBasicProperties properties, ulong deliveryTag)
    {
        try
        {
            var content = Encoding.UTF8.GetString(body.ToArray());

            if (string.IsNullOrEmpty(content)) return null;

            var message = JsonConvert.DeserializeObject<QueueMessage>(content);

            if (message is not null)
            {
                message.DeliveryTag = deliveryTag;

                // Must run before the Body step, since ObjectType reads the Type set here.
                message.SetProperties(new QueueMessageItem(properties));

                if (message.Body is not null && message.Body.Any())
                {
                    message.DataObject = JsonSerializer.Deserialize(message.Body, message.ObjectType);
                }
            }

            return message;
        }
        catch (Exception)
        {
            // Bad JSON, unreadable headers or a Body that doesn't fit ObjectType all yield null,
            // the same result as an empty body.
            return null;
        }
    }

    public ulong DeliveryTag { get; protected set; }

    // custom properties
    public MessageType Type { get; private set; }

    public string Key { get; private set; }

    public Operation Operation { get; init; }

    public Guid? BatchId { get; init; }

    public string? Tag { get; init; }

    public bool? Unread { get; init; }

    public byte[]? Body { get; init; }

    public object? DataObject { get; set; }

    public string? BodyDownloadURL { get; init; }

    public bool DownloadRequired { get; init; }

    // item properties
    public Guid? SubscriptionId { get; private set; }

    public Guid? StudentId { get; private set; }

    public string Extra { get; private set; }

    public MessageNotification Notification { get; init; }
}
