// Stand-in for the Syncfusion.Maui.Cards package (not served here): only the members the app calls.
using Syncfusion.Maui.Core.Internals;

namespace Syncfusion.Maui.Cards;

public class SfCardView : ContentView
{
    public static readonly BindableProperty IndicatorColorProperty = Prop.Create<SfCardView, Color>(nameof(IndicatorColor));
    public static readonly BindableProperty IndicatorThicknessProperty = Prop.Create<SfCardView, double>(nameof(IndicatorThickness));
    public static readonly BindableProperty CornerRadiusProperty = Prop.Create<SfCardView, CornerRadius>(nameof(CornerRadius));
    public Color IndicatorColor { get => (Color)GetValue(IndicatorColorProperty); set => SetValue(IndicatorColorProperty, value); }
    public double IndicatorThickness { get => (double)GetValue(IndicatorThicknessProperty); set => SetValue(IndicatorThicknessProperty, value); }
    public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
}
