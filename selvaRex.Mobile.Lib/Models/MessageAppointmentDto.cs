
/*
 * Wraps a MessageAppointment as a row of the Message_Appointment SQLite table, adding its own
 * primary Key plus the subscription and message ids it belongs to. One constructor mints a fresh
 * Key for a new row; the other reuses a given Key.
 */
using System;
using System.Reflection.Metadata;

namespace selvaRex.Mobile.Lib.Models;

[SQLite.Table("Message_Appointment")]
public record class MessageAppointmentDto : MessageAppointment
{
    [SQLite.PrimaryKey]
    public Guid Key { get; init; }

	public Guid SubscriptionId { get; init; }

	public Guid MessageId { get; init; }

	/// <summary>
	/// sqlite-net needs a parameterless constructor to build rows it reads back.
	/// </summary>
	public MessageAppointmentDto() { }

    public MessageAppointmentDto(Guid sub, Guid id, MessageAppointment m) : base(m)
    {
        this.Key = Guid.NewGuid();
        this.SubscriptionId = sub;
        this.MessageId = id;
    }

    public MessageAppointmentDto(Guid key, Guid sub, Guid id, MessageAppointment m) : base(m)
    {
        this.Key = key;
        this.SubscriptionId = sub;
        this.MessageId = id;
    }
}
