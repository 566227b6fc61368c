// Stand-in for the Syncfusion.Maui.Scheduler package (not served here): only the members the app calls.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Syncfusion.Maui.Core.Internals;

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

public enum SchedulerView { Day, Week, WorkWeek, Month, TimelineDay, TimelineWeek, TimelineWorkWeek, TimelineMonth, Agenda }

// The month view: a header with the previous/next arrows, then each appointment of the visible month; asks for them through QueryAppointmentsCommand.
public class SfScheduler : ContentView
{
    public static readonly BindableProperty AppointmentsSourceProperty = Prop.Create<SfScheduler, IEnumerable>(nameof(AppointmentsSource), changed: s => s.SourceChanged());
    public static readonly BindableProperty SelectedDateProperty = Prop.Create<SfScheduler, DateTime?>(nameof(SelectedDate), null, BindingMode.TwoWay);
    public static readonly BindableProperty QueryAppointmentsCommandProperty = Prop.Create<SfScheduler, ICommand>(nameof(QueryAppointmentsCommand));
    public IEnumerable AppointmentsSource { get => (IEnumerable)GetValue(AppointmentsSourceProperty); set => SetValue(AppointmentsSourceProperty, value); }
    public DateTime? SelectedDate { get => (DateTime?)GetValue(SelectedDateProperty); set => SetValue(SelectedDateProperty, value); }
    public ICommand QueryAppointmentsCommand { get => (ICommand)GetValue(QueryAppointmentsCommandProperty); set => SetValue(QueryAppointmentsCommandProperty, value); }
    /// <summary>
    /// View is stored but never read: this stub always lists one month, while Syncfusion's
    /// scheduler draws the chosen day, week, month, timeline or agenda view.
    /// </summary>
    public SchedulerView View { get; set; }
    public DateTime DisplayDate { get; set; } = DateTime.Today;
    IEnumerable? watched;

    public SfScheduler() => Loaded += (s, e) => Move(0);

    void Move(int months)
    {
        DisplayDate = new DateTime(DisplayDate.Year, DisplayDate.Month, 1).AddMonths(months);
        var dates = Enumerable.Range(0, DateTime.DaysInMonth(DisplayDate.Year, DisplayDate.Month)).Select(i => DisplayDate.AddDays(i)).ToList();
        QueryAppointmentsCommand?.Execute(new SchedulerQueryAppointmentsEventArgs { VisibleDates = new(dates) });
        Render();
    }

    void SourceChanged()
    {
        Prop.Watch(watched, AppointmentsSource, (s, e) => Dispatcher.Dispatch(Render));
        watched = AppointmentsSource;
        Render();
    }

    void Render()
    {
        var layout = new VerticalStackLayout();
        var header = new HorizontalStackLayout();
        header.Children.Add(new Button { Text = "<", Command = new Command(() => Move(-1)) });
        header.Children.Add(new Label { Text = DisplayDate.ToString("MMMM yyyy") });
        header.Children.Add(new Button { Text = ">", Command = new Command(() => Move(1)) });
        layout.Children.Add(header);
        // Only StartTime's month is tested, so a RecurrenceRule is not expanded here, unlike
        // Syncfusion, which shows each occurrence of a recurring appointment.
        foreach (var a in Prop.List(AppointmentsSource).OfType<SchedulerAppointment>().Where(a => a.StartTime.Year == DisplayDate.Year && a.StartTime.Month == DisplayDate.Month).OrderBy(a => a.StartTime))
            layout.Children.Add(new Label { Text = $"{a.StartTime:dd/MM HH:mm} {a.Subject}" });
        Content = layout;
    }
}
