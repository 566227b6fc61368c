/*
 * Wraps a MessageUser as a row of the SQLite table Message_User, adding a primary key Id and the
 * owning SubscriptionId to the inherited message fields. Both filled constructors copy the same
 * six fields from m; they differ only in whether Id is supplied or freshly generated.
 */
using SQLite;
using System;


namespace selvaRex.Mobile.Lib.Models
{
    [Table("Message_User")]
    public record MessageUserDto : MessageUser
    {
        [PrimaryKey]
        public Guid Id { get; init; }
        public Guid SubscriptionId { get; init; }
        public MessageUserDto() { }
        public MessageUserDto(Guid id, Guid subscriptionId, MessageUser m)
        {
            // Despite its name, _message holds the row id passed in, not message content.
            var (_message, _subscriptionId, _name, _description, _messageType, _type, _value, _canRespond) =
                (id, subscriptionId, m.Name, m.Description, m.MessageType, m.Type, m.Value, m.CanRespond);
            Id = _message;
            SubscriptionId = _subscriptionId;
            Name = _name;
            Description = _description;
            MessageType = _messageType;
            Type = _type;
            Value = _value;
            CanRespond = _canRespond;
        }
        public MessageUserDto(Guid subscriptionId, MessageUser m)
        {
            // Guid.NewGuid makes each call a new primary key, even for identical message content.
            var (_message, _subscriptionId, _name, _description, _messageType, _type, _value, _canRespond) =
                (Guid.NewGuid(), subscriptionId, m.Name, m.Description, m.MessageType, m.Type, m.Value, m.CanRespond);
            Id = _message;
            SubscriptionId = _subscriptionId;
            Name = _name;
            Description = _description;
            MessageType = _messageType;
            Type = _type;
            Value = _value;
            CanRespond = _canRespond;
        }
    }
}
