// Stand-in for the Syncfusion.Maui.Buttons package (not served here): only the members the app calls.
using System.Collections;
using Syncfusion.Maui.Core.Internals;

namespace Syncfusion.Maui.Buttons;

// A MAUI Button: Text, TextColor, Command, Clicked, ImageSource and CornerRadius come from it.
public class SfButton : Button
{
    /// <summary>
    /// ShowIcon is only stored here, and the icon shows whenever ImageSource is set, as on a MAUI
    /// Button; in the real SfButton, ShowIcon decides whether the icon appears.
    /// </summary>
    public bool ShowIcon { get; set; }
}

public class SwitchStateChangedEventArgs : EventArgs
{
    public bool IsOn { get; init; }
}

// A MAUI Switch whose IsOn follows IsToggled; StateChanged runs after each change (and after a two-way binding took it back).
public class SfSwitch : Switch
{
    public static readonly BindableProperty IsOnProperty = BindableProperty.Create(nameof(IsOn), typeof(bool), typeof(SfSwitch), false, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((SfSwitch)b).IsToggled = (bool)n);
    public bool IsOn { get => (bool)GetValue(IsOnProperty); set => SetValue(IsOnProperty, value); }
    public event EventHandler<SwitchStateChangedEventArgs>? StateChanged;

    public SfSwitch() => Toggled += (s, e) =>
    {
        IsOn = e.Value;
        StateChanged?.Invoke(this, new SwitchStateChangedEventArgs { IsOn = e.Value });
    };
}

// A check box with a text: tapping it toggles IsChecked.
public class ToggleButton : ContentView
{
    public static readonly BindableProperty IsCheckedProperty = Prop.Create<ToggleButton, bool>(nameof(IsChecked), false, BindingMode.TwoWay, v => v.OnChecked());
    public static readonly BindableProperty TextProperty = Prop.Create<ToggleButton, string>(nameof(Text));
    public static readonly BindableProperty FontSizeProperty = Prop.Create<ToggleButton, double>(nameof(FontSize), 14d);
    public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

    public ToggleButton()
    {
        var box = new CheckBox();
        box.SetBinding(CheckBox.IsCheckedProperty, new Binding(nameof(IsChecked), BindingMode.TwoWay, source: this));
        var label = new Label();
        label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
        label.SetBinding(Label.FontSizeProperty, new Binding(nameof(FontSize), source: this));
        Content = new HorizontalStackLayout { Children = { box, label } };
        GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(Toggle) });
    }

    protected virtual void Toggle() => IsChecked = !IsChecked;
    protected virtual void OnChecked() { }
}

public class SfCheckBox : ToggleButton { }

public class SfRadioButton : ToggleButton
{
    protected override void Toggle() => IsChecked = true;
    protected override void OnChecked()
    {
        if (IsChecked && Parent is SfRadioGroup group)
            foreach (var other in group.Children.OfType<SfRadioButton>().Where(b => b != this)) other.IsChecked = false;
    }
}

public class SfRadioGroup : StackLayout { }

// One button per item; tapping one sets SelectedIndex.
public class SfSegmentedControl : ContentView
{
    public static readonly BindableProperty ItemsSourceProperty = Prop.Create<SfSegmentedControl, IEnumerable>(nameof(ItemsSource), changed: v => v.Update());
    public static readonly BindableProperty SelectedIndexProperty = Prop.Create<SfSegmentedControl, int>(nameof(SelectedIndex), 0, BindingMode.TwoWay, v => v.Update());
    public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
    public CornerRadius CornerRadius { get; set; }
    public double SegmentHeight { get; set; }

    void Update()
    {
        var row = new HorizontalStackLayout();
        var i = 0;
        foreach (var item in Prop.List(ItemsSource))
        {
            var index = i++;
            // The selected segment is marked only by square brackets, so item "Day" at
            // SelectedIndex reads "[Day]", and CornerRadius and SegmentHeight are not applied; the
            // real control styles the selected segment instead.
            row.Children.Add(new Button { Text = index == SelectedIndex ? $"[{item}]" : item?.ToString(), Command = new Command(() => SelectedIndex = index) });
        }
        Content = row;
    }
}
