/*
 * Builds rows of the SQLite table Message_Reregistration, tying a reregistration message's year
 * and limit date to a subscription and a message id. The primary key Key is separate from
 * MessageId; one constructor draws a fresh Key, the other keeps the one the caller supplies.
 */
using SQLite;
using System;

namespace selvaRex.Mobile.Lib.Models
{
    [Table("Message_Reregistration")]
    public record MessageReregistrationDto
    {
        [PrimaryKey]
        public required Guid Key { get; init; }
        public required Guid SubscriptionId { get; init; }
        public required Guid MessageId { get; init; }
        public required string Year { get; init; }
        public required DateTime LimitDate { get; init; }

        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public MessageReregistrationDto() { }
        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public MessageReregistrationDto(Guid sub, Guid id, MessageReregistration m)
        {
            // A new Guid per call, so building twice from the same message gives two distinct
            // primary keys.
            var (_key, _sub, _id, _year, _limitDate) = (Guid.NewGuid(), sub, id, m.Year, m.LimitDate);

            Key = _key;
            SubscriptionId = _sub;
            MessageId = _id;
            Year = _year;
            LimitDate = _limitDate;
        }

        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public MessageReregistrationDto(Guid key, Guid sub, Guid id, MessageReregistration m)
        {
            // Passing an earlier row's key yields a row with the same primary key.
            var (_key, _sub, _id, _year, _limitDate) = (key, sub, id, m.Year, m.LimitDate);

            Key = _key;
            SubscriptionId = _sub;
            MessageId = _id;
            Year = _year;
            LimitDate = _limitDate;
        }

    }
}
