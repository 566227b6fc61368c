// Stand-in for the Syncfusion.Maui.Picker package (not served here): only the members the app calls.
using System.Globalization;
using Syncfusion.Maui.Core.Internals;

namespace Syncfusion.Maui.Picker;

public enum PickerDateFormat { dd_MM_yyyy, MM_dd_yyyy, dd_MMM_yyyy, yyyy_MM_dd, Default }
public enum PickerTimeFormat { HH_mm, hh_mm_tt, HH_mm_ss, Default }

public class PickerSelectionChangedEventArgs : EventArgs
{
    public DateTime? NewValue { get; init; }
    public DateTime? OldValue { get; init; }
}

/// <summary>
/// An empty view in this stub, with no columns, unlike the real wheel picker.
/// </summary>
public class SfPicker : ContentView { }

// An Entry: typing a date and time (within MinimumDate..MaximumDate) selects it.
public class SfDateTimePicker : ContentView
{
    public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(SfDateTimePicker), null, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((SfDateTimePicker)b).OnSelected((DateTime?)o, (DateTime?)n));
    public static readonly BindableProperty MinimumDateProperty = Prop.Create<SfDateTimePicker, DateTime>(nameof(MinimumDate), DateTime.MinValue);
    public static readonly BindableProperty MaximumDateProperty = Prop.Create<SfDateTimePicker, DateTime>(nameof(MaximumDate), DateTime.MaxValue);
    public DateTime? SelectedDate { get => (DateTime?)GetValue(SelectedDateProperty); set => SetValue(SelectedDateProperty, value); }
    public DateTime MinimumDate { get => (DateTime)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
    public DateTime MaximumDate { get => (DateTime)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }
    /// <summary>
    /// DateFormat, TimeFormat and MinuteInterval are only stored; the stub draws no picker wheels.
    /// </summary>
    public PickerDateFormat DateFormat { get; set; }
    public PickerTimeFormat TimeFormat { get; set; }
    public int MinuteInterval { get; set; } = 1;
    public event EventHandler<PickerSelectionChangedEventArgs>? SelectionChanged;

    readonly Entry entry = new() { Placeholder = "dd/MM/yyyy HH:mm" };

    public SfDateTimePicker()
    {
        Content = entry;
        entry.TextChanged += (s, e) =>
        {
            if (DateTime.TryParse(e.NewTextValue, CultureInfo.CurrentCulture, DateTimeStyles.None, out var d) && d >= MinimumDate && d <= MaximumDate)
                SelectedDate = d;
        };
    }

    void OnSelected(DateTime? old, DateTime? now) => SelectionChanged?.Invoke(this, new PickerSelectionChangedEventArgs { OldValue = old, NewValue = now });
}
