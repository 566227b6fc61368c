// Stand-in for the Syncfusion.Maui.Scheduler package (not served here): only the members the app calls.
using System.Collections.ObjectModel;

namespace Syncfusion.Maui.Scheduler;

public class SchedulerAppointment
{
    public object? Id { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public string? Subject { get; set; }
    public Brush? Background { get; set; }
    public Color? TextColor { get; set; }
    public bool IsAllDay { get; set; }
    public bool IsReadOnly { get; set; }
    public string? RecurrenceRule { get; set; }
}

public class SchedulerQueryAppointmentsEventArgs : EventArgs
{
    public ReadOnlyCollection<DateTime> VisibleDates { get; init; } = new(new List<DateTime>());
}

public class SchedulerViewChangedEventArgs : EventArgs
{
    public ReadOnlyCollection<DateTime> NewVisibleDates { get; init; } = new(new List<DateTime>());
}
