// Stand-in for the Syncfusion.Maui.TabView package (not served here): only the members the app calls.
using System.Collections.ObjectModel;
using Syncfusion.Maui.Core.Internals;

namespace Syncfusion.Maui.TabView;

public enum TabBarPlacement { Top, Bottom }
public enum TabIndicatorPlacement { Top, Bottom, Fill }
public enum TabImagePosition { Left, Top, Right, Bottom }

public class SfTabItem : ContentView
{
    public static readonly BindableProperty HeaderProperty = Prop.Create<SfTabItem, string>(nameof(Header));
    public string Header { get => (string)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
    public TabImagePosition ImagePosition { get; set; }
}

// A row of header buttons and every tab item, only the selected one visible.
[ContentProperty(nameof(Items))]
public class SfTabView : ContentView
{
    /// <summary>
    /// Only SelectedIndex and Items changes rebuild the view, so a later TabBarPlacement takes
    /// effect only then; the indicator properties and ImagePosition are never read, and the
    /// selected header gets brackets where Syncfusion's tab view draws an indicator.
    /// </summary>
    public static readonly BindableProperty SelectedIndexProperty = Prop.Create<SfTabView, int>(nameof(SelectedIndex), 0, BindingMode.TwoWay, v => v.Update());
    public static readonly BindableProperty TabBarPlacementProperty = Prop.Create<SfTabView, TabBarPlacement>(nameof(TabBarPlacement));
    public static readonly BindableProperty IndicatorPlacementProperty = Prop.Create<SfTabView, TabIndicatorPlacement>(nameof(IndicatorPlacement));
    public static readonly BindableProperty IndicatorBackgroundProperty = Prop.Create<SfTabView, Brush>(nameof(IndicatorBackground));
    public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
    public TabBarPlacement TabBarPlacement { get => (TabBarPlacement)GetValue(TabBarPlacementProperty); set => SetValue(TabBarPlacementProperty, value); }
    public TabIndicatorPlacement IndicatorPlacement { get => (TabIndicatorPlacement)GetValue(IndicatorPlacementProperty); set => SetValue(IndicatorPlacementProperty, value); }
    public Brush IndicatorBackground { get => (Brush)GetValue(IndicatorBackgroundProperty); set => SetValue(IndicatorBackgroundProperty, value); }
    public ObservableCollection<SfTabItem> Items { get; } = new();

    readonly HorizontalStackLayout bar = new();
    readonly VerticalStackLayout layout = new();

    public SfTabView()
    {
        Content = layout;
        Items.CollectionChanged += (s, e) => Update();
    }

    void Update()
    {
        layout.Children.Clear();
        bar.Children.Clear();
        for (var i = 0; i < Items.Count; i++)
        {
            var index = i;
            Items[i].IsVisible = i == SelectedIndex;
            bar.Children.Add(new Button { Text = i == SelectedIndex ? $"[{Items[i].Header}]" : Items[i].Header, Command = new Command(() => SelectedIndex = index) });
        }
        if (TabBarPlacement == TabBarPlacement.Top) layout.Children.Add(bar);
        foreach (var item in Items) layout.Children.Add(item);
        if (TabBarPlacement == TabBarPlacement.Bottom) layout.Children.Add(bar);
    }
}
