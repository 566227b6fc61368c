/*
 * Represents a yearly timetable of events deserialized from UTF-8 JSON bytes with Newtonsoft.Json;
 * Get returns null when the JSON is the literal null.
 */
using System.Text;
using Newtonsoft.Json;

namespace selvaRex.Mobile.Lib.Models;
public record EDT
{

    public string? Year { get; init; }
    public IEnumerable<EDTEvent> Events { get; init; }
    /// <summary>
    /// Unlike the init-only members, Unread has a setter, so it can be changed after
    /// deserialization.
    /// </summary>
    public bool Unread { get; set; }
   
    public static EDT? Get(byte[] data) => JsonConvert.DeserializeObject<EDT>(Encoding.UTF8.GetString(data));
}

public record EDTEvent
{
    public int EventId { get; init; }
    public int Day { get; init; }
    public DateTime Start { get; init; }
    public DateTime End { get; init; }
    public string ClassRoom { get; init; }
    public string Matiere { get; init; }
    public string? Course { get; init; }
    public string Teacher { get; init; }
    public string Color { get; init; }
    public bool Unread { get; set; }
}
