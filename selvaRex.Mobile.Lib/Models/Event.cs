/*
 * Calendar event models: EventBase carries timing, recurrence and read state; Event adds a type
 * and multilingual texts and is rebuilt from UTF-8 JSON bytes through Newtonsoft.Json; EventType
 * can be built from an EventTypeDto whose four name fields fill a Language.
 */
using System.Text;
using Newtonsoft.Json;

namespace selvaRex.Mobile.Lib.Models;

public record EventBase
{
    public string UId { get; init; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public bool IsAllDay { get; set; }

    public bool IsReadonly { get; set; }

    public string RecurrenceRule { get; set; }

    public Guid? RecurrenceID { get; set; }

    public string RecurrenceException { get; set; }

    public bool Unread { get; set; }
}

public record Event : EventBase
{
    public EventType Type { get; init; }
    public Language Subject { get; init; }
    public Language Description { get; init; }
    public Language Detail { get; init; }

    public static Event Get(byte[] data)
    {
        return JsonConvert.DeserializeObject<Event>(Encoding.UTF8.GetString(data));
    }
}

/// <summary>
/// Lets sets and dictionaries treat event types as the same by Code alone, unlike the record's own
/// equality.
/// </summary>
public sealed class EventTypeEqualityComparer : IEqualityComparer<EventType>
{
    public bool Equals(EventType x, EventType y)
    {
        // Name and Color are ignored, so two types with Code 3 but different colors count as
        // equal.
        return x.Code == y.Code;
    }

    public int GetHashCode(EventType obj)
    {
        return obj.Code.GetHashCode();
    }
}

public record EventType
{
    public int Code { get; init; }

    public Language Name { get; init; }

    public string Color { get; set; }

    public EventType()
    {
    }

    public EventType(int code, Language name, string color)
    {
        Code = code;
        Name = name;
        Color = color;
    }

    public EventType(EventTypeDto m)
    {
        Code = m.Code;
        Name = new Language(m.NameFr, m.NameAr, m.NameEn, m.NameSp);
        Color = m.Color;
    }
}
