// Stand-in for the Syncfusion.Maui.Inputs package (not served here): only the members the app calls.
using System.Collections;
using System.Globalization;
using Syncfusion.Maui.Core.Internals;

namespace Syncfusion.Maui.Inputs;

public enum NumericEntryUpDownPlacementMode { Hidden, Inline, InlineVertical }

public class SelectionChangedEventArgs : EventArgs
{
    public IList<object> CurrentSelection { get; init; } = new List<object>();
    public IList<object> PreviousSelection { get; init; } = new List<object>();
}

public class SfTextInputLayout : Syncfusion.Maui.Core.SfTextInputLayout { }

// An Entry (typing an item's text selects it) and a line listing the choices.
public class SfComboBox : ContentView
{
    public static readonly BindableProperty ItemsSourceProperty = Prop.Create<SfComboBox, IEnumerable>(nameof(ItemsSource), changed: v => v.SourceChanged());
    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((SfComboBox)b).OnSelected(o, n));
    public static readonly BindableProperty PlaceholderProperty = Prop.Create<SfComboBox, string>(nameof(Placeholder), changed: v => v.entry.Placeholder = v.Placeholder);
    public static readonly BindableProperty DisplayMemberPathProperty = Prop.Create<SfComboBox, string>(nameof(DisplayMemberPath), changed: v => v.Show());
    public static readonly BindableProperty TextMemberPathProperty = Prop.Create<SfComboBox, string>(nameof(TextMemberPath), changed: v => v.Show());
    public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
    public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }
    public string TextMemberPath { get => (string)GetValue(TextMemberPathProperty); set => SetValue(TextMemberPathProperty, value); }
    /// <summary>
    /// IsEditable and IsClearButtonVisible are only stored: the Entry always accepts typing and
    /// shows no clear button, whereas the real control blocks typing when IsEditable is false.
    /// </summary>
    public bool IsEditable { get; set; }
    public bool IsClearButtonVisible { get; set; } = true;
    public event EventHandler<SelectionChangedEventArgs>? SelectionChanged;

    readonly Entry entry = new();
    readonly Label choices = new();
    IEnumerable? watched;

    public SfComboBox()
    {
        Content = new VerticalStackLayout { Children = { entry, choices } };
        entry.TextChanged += (s, e) =>
        {
            var match = Prop.List(ItemsSource).FirstOrDefault(i => string.Equals(TextOf(i), e.NewTextValue?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (match is not null && !Equals(match, SelectedItem)) SelectedItem = match;
        };
    }

    string TextOf(object? item) => Prop.Text(item, TextMemberPath ?? DisplayMemberPath);

    void SourceChanged()
    {
        Prop.Watch(watched, ItemsSource, OnItemsChanged);
        watched = ItemsSource;
        Show();
    }

    void OnItemsChanged(object? s, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => Show();

    void Show()
    {
        choices.Text = string.Join(" | ", Prop.List(ItemsSource).Select(i => Prop.Text(i, DisplayMemberPath)));
        if (SelectedItem is not null) entry.Text = TextOf(SelectedItem);
    }

    void OnSelected(object? old, object? now)
    {
        if (now is not null && !string.Equals(entry.Text, TextOf(now), StringComparison.OrdinalIgnoreCase)) entry.Text = TextOf(now);
        SelectionChanged?.Invoke(this, new SelectionChangedEventArgs
        {
            CurrentSelection = now is null ? new List<object>() : new List<object> { now },
            PreviousSelection = old is null ? new List<object>() : new List<object> { old },
        });
    }
}

// An Entry whose text is the number Value (within Minimum..Maximum).
public class SfNumericEntry : Entry
{
    public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double?), typeof(SfNumericEntry), null, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((SfNumericEntry)b).ShowValue());
    public double? Value { get => (double?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public double Minimum { get; set; } = double.MinValue;
    public double Maximum { get; set; } = double.MaxValue;
    public bool AllowNull { get; set; } = true;
    public string? CustomFormat { get; set; }
    /// <summary>
    /// UpDownPlacementMode is only stored; this stub draws no up and down buttons.
    /// </summary>
    public NumericEntryUpDownPlacementMode UpDownPlacementMode { get; set; }

    public SfNumericEntry() => TextChanged += (s, e) =>
    {
        if (double.TryParse(e.NewTextValue, NumberStyles.Float, CultureInfo.CurrentCulture, out var v)) Value = Math.Clamp(v, Minimum, Maximum);
        else if (string.IsNullOrWhiteSpace(e.NewTextValue) && AllowNull) Value = null;
    };

    void ShowValue()
    {
        var text = Value?.ToString(CustomFormat, CultureInfo.CurrentCulture) ?? "";
        if (Text != text) Text = text;
    }
}
