// Stand-in for the Plugin.Maui.CalendarStore package (not served here): keeps calendars and events in a JSON file in the host's data folder.
using System.Text.Json;
using System.Text.Json.Serialization;
using Host;

namespace Plugin.Maui.CalendarStore;

public class Calendar
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    [JsonIgnore] public Color? Color { get; set; }
    [JsonInclude] internal string? ColorHex { get => Color?.ToArgbHex(true); set => Color = value is null ? null : Color.FromArgb(value); }
}

public class CalendarEvent
{
    public string Id { get; set; } = "";
    public string CalendarId { get; set; } = "";
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    public string Location { get; set; } = "";
    public DateTimeOffset StartDate { get; set; }
    public DateTimeOffset EndDate { get; set; }
    public bool IsAllDay { get; set; }
}

public interface ICalendarStore
{
    Task<IEnumerable<Calendar>> GetCalendars();
    Task<string> CreateCalendar(string name, Color? color = null);
    Task<IEnumerable<CalendarEvent>> GetEvents(string? calendarId = null, DateTimeOffset? startDate = null, DateTimeOffset? endDate = null);
    Task<string> CreateEvent(string calendarId, string title, string description, string location, DateTimeOffset startDateTime, DateTimeOffset endDateTime, bool isAllDay = false);
    Task UpdateEvent(string eventId, string title, string description, string location, DateTimeOffset startDateTime, DateTimeOffset endDateTime, bool isAllDay);
    Task DeleteEvent(string eventId);
}

public static class CalendarStore
{
    public static ICalendarStore Default { get; } = new FileCalendarStore();
}

internal sealed class FileCalendarStore : ICalendarStore
{
    sealed class State
    {
        public List<Calendar> Calendars { get; set; } = [];
        public List<CalendarEvent> Events { get; set; } = [];
    }

    static string FilePath => Path.Combine(HostPlatform.DataFolder, "calendars.json");

    T Use<T>(Func<State, T> action, bool save = false)
    {
        lock (this)
        {
            var state = File.Exists(FilePath) ? JsonSerializer.Deserialize<State>(File.ReadAllText(FilePath))! : new State();
            var result = action(state);
            if (save) File.WriteAllText(FilePath, JsonSerializer.Serialize(state));
            return result;
        }
    }

    static CalendarEvent Find(State s, string eventId)
        => s.Events.FirstOrDefault(e => e.Id == eventId) ?? throw new ArgumentException($"No event with id {eventId}", nameof(eventId));

    public Task<IEnumerable<Calendar>> GetCalendars() => Task.FromResult<IEnumerable<Calendar>>(Use(s => s.Calendars));

    public Task<string> CreateCalendar(string name, Color? color = null) => Task.FromResult(Use(s =>
    {
        var c = new Calendar { Id = Guid.NewGuid().ToString("N"), Name = name, Color = color };
        s.Calendars.Add(c);
        return c.Id;
    }, true));

    public Task<IEnumerable<CalendarEvent>> GetEvents(string? calendarId = null, DateTimeOffset? startDate = null, DateTimeOffset? endDate = null)
        => Task.FromResult<IEnumerable<CalendarEvent>>(Use(s => s.Events
            .Where(e => (calendarId == null || e.CalendarId == calendarId) && (startDate == null || e.EndDate >= startDate) && (endDate == null || e.StartDate <= endDate))
            .ToList()));

    public Task<string> CreateEvent(string calendarId, string title, string description, string location, DateTimeOffset startDateTime, DateTimeOffset endDateTime, bool isAllDay = false)
        => Task.FromResult(Use(s =>
        {
            if (!s.Calendars.Any(c => c.Id == calendarId)) throw new ArgumentException($"No calendar with id {calendarId}", nameof(calendarId));
            var e = new CalendarEvent { Id = Guid.NewGuid().ToString("N"), CalendarId = calendarId };
            Set(e, title, description, location, startDateTime, endDateTime, isAllDay);
            s.Events.Add(e);
            return e.Id;
        }, true));

    public Task UpdateEvent(string eventId, string title, string description, string location, DateTimeOffset startDateTime, DateTimeOffset endDateTime, bool isAllDay)
        => Task.FromResult(Use(s => Set(Find(s, eventId), title, description, location, startDateTime, endDateTime, isAllDay), true));

    public Task DeleteEvent(string eventId) => Task.FromResult(Use(s => s.Events.Remove(Find(s, eventId)), true));

    static bool Set(CalendarEvent e, string title, string description, string location, DateTimeOffset start, DateTimeOffset end, bool isAllDay)
    {
        (e.Title, e.Description, e.Location, e.StartDate, e.EndDate, e.IsAllDay) = (title, description, location, start, end, isAllDay);
        return true;
    }
}
