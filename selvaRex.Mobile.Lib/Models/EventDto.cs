/*
 * Maps calendar events to rows of the SQLite table "Event" from two sources. An Event gives a
 * read-only row with a new random key, its type code and its recurrence data. An EventInfo gives
 * an editable row of type 0 keyed by its own UId. The Update overloads refresh an existing row in
 * place and leave Id, UId, SubscriptionId and CalendarEventId as they are.
 */
using Humanizer.Localisation;
using SQLite;
using System;

namespace selvaRex.Mobile.Lib.Models;

[Table("Event")]
public record EventDto : EventBase
{
    [PrimaryKey]
    public Guid Id { get; init; }
    public Guid SubscriptionId { get; init; }
    public int Type { get; set; }
    public string CalendarEventId { get; set; }

    public EventDto()
    {
    }
    /// <summary>
    /// Copies the same fields as the Event constructor and sets IsReadonly back to true.
    /// </summary>
    public void Update(Event m)
    {
        Type = m.Type.Code;
        StartTime = m.StartTime;
        EndTime = m.EndTime;
        IsAllDay = m.IsAllDay;
        IsReadonly = true;
        RecurrenceRule = m.RecurrenceRule;
        RecurrenceID = m.RecurrenceID;
        RecurrenceException = m.RecurrenceException;
        Unread = m.Unread;
    }
    /// <summary>
    /// Only the times and the all-day flag change; type, recurrence fields and Unread keep their
    /// stored values.
    /// </summary>
    public void Update(EventInfo m)
    {
        StartTime = m.StartTime;
        EndTime = m.EndTime;
        IsAllDay = m.IsAllDay;
    }
    public EventDto(Guid subscriptionId, Event m)
    {
        Id = Guid.NewGuid();
        UId = m.UId;
        SubscriptionId = subscriptionId;
        Type = m.Type.Code;
        StartTime = m.StartTime;
        EndTime = m.EndTime;
        IsAllDay = m.IsAllDay;
        IsReadonly = true;
        RecurrenceRule = m.RecurrenceRule;
        RecurrenceID = m.RecurrenceID;
        RecurrenceException = m.RecurrenceException;
        Unread = m.Unread;
    }
    public EventDto(Guid subscriptionId, EventInfo m)
    {
        // Guid.Parse throws a FormatException when UId is not a GUID string; otherwise the same
        // UId always yields the same Id.
        Id = Guid.Parse(m.UId);
        UId = m.UId;
        SubscriptionId = subscriptionId;
        Type = 0;
        StartTime = m.StartTime;
        EndTime = m.EndTime;
        IsAllDay = m.IsAllDay;
        IsReadonly = false;
        RecurrenceRule = null;
        RecurrenceID = null;
        RecurrenceException = null;
        Unread = m.Unread;
    }
}
