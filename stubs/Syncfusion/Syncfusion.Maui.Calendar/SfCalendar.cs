// Stand-in for the Syncfusion.Maui.Calendar package (not served here): keeps its data and shows the week view (from the current week), reported through ViewChanged.
using System.Collections;

namespace Syncfusion.Maui.Calendar;

public enum CalendarView { Month, Year, Decade, Century }
public enum CalendarViewMode { Default, WeekView }

public class CalendarTextStyle { public double FontSize { get; set; } }
public class CalendarHeaderView { public CalendarTextStyle? TextStyle { get; set; } }
public class CalendarHeaderTappedEventArgs : EventArgs { }
public class CalendarViewChangedEventArgs : EventArgs { public IList<DateTime> VisibleDates { get; init; } = new List<DateTime>(); }

public class CalendarEventMappingSettingsCollection<T>
{
    public string? SubjectMapping { get; set; }
    public string? StartTimeZoneMapping { get; set; }
    public string? EndTimeZoneMapping { get; set; }
    public string? StartTimeMapping { get; set; }
    public string? EndTimeMapping { get; set; }
    public string? AllDayMapping { get; set; }
}

public class SfCalendar : ContentView
{
    public CalendarView View { get; set; }
    public CalendarViewMode ViewMode { get; set; }
    public bool ShowWeekNumber { get; set; }
    public Color? TodayHighlightColor { get; set; }
    public bool HideTrailingAndLeadingDates { get; set; }
    public int MinViewsCount { get; set; }
    public int MaxViewsCount { get; set; }
    public CalendarHeaderView? HeaderView { get; set; }
    public IEnumerable? Data { get; private set; }
    public event EventHandler<CalendarHeaderTappedEventArgs>? HeaderTapped;
    public event EventHandler<CalendarViewChangedEventArgs>? ViewChanged;

    DateTime monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));

    public Task SetDataAsync<T>(Func<IEnumerable<T>> source, CalendarEventMappingSettingsCollection<T> mapping, IList<string> fields)
    {
        Data = source();
        // Whatever View and ViewMode hold, this always draws a one-week strip, unlike the real
        // calendar, which shows the view set in View.
        Move(0);
        return Task.CompletedTask;
    }

    // The week view: the previous/next arrows around the visible week, reported through ViewChanged.
    void Move(int weeks)
    {
        monday = monday.AddDays(7 * weeks);
        Content = new HorizontalStackLayout
        {
            new Button { Text = "<", Command = new Command(() => Move(-1)) },
            new Label { Text = $"{monday:dd/MM} - {monday.AddDays(6):dd/MM/yyyy}" },
            new Button { Text = ">", Command = new Command(() => Move(1)) },
        };
        ViewChanged?.Invoke(this, new CalendarViewChangedEventArgs { VisibleDates = Enumerable.Range(0, 7).Select(i => monday.AddDays(i)).ToList() });
    }
}
