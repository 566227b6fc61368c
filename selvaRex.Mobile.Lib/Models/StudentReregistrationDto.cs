
/*
 * Wraps a StudentReregistration as a Student_Reregistration SQLite row, adding a primary Key and
 * the subscription and message ids it belongs to. One constructor creates a new Key for a fresh
 * row; the other keeps a Key passed in.
 */
using System;
using System.Reflection.Metadata;

namespace selvaRex.Mobile.Lib.Models;

[SQLite.Table("Student_Reregistration")]
public record class StudentReregistrationDto : StudentReregistration
{
    [SQLite.PrimaryKey]
    public Guid Key { get; init; }

	public Guid SubscriptionId { get; init; }

	public Guid MessageId { get; init; }

	/// <summary>
	/// sqlite-net calls this when it reads rows back.
	/// </summary>
	public StudentReregistrationDto() { }

    public StudentReregistrationDto(Guid sub, Guid id, StudentReregistration m) : base(m)
    {
        this.Key = Guid.NewGuid();
        this.SubscriptionId = sub;
        this.MessageId = id;
    }

    public StudentReregistrationDto(Guid key, Guid sub, Guid id, StudentReregistration m) : base(m)
    {
        this.Key = key;
        this.SubscriptionId = sub;
        this.MessageId = id;
    }
}
