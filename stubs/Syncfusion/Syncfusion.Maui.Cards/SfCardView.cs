// Stand-in for the Syncfusion.Maui.Cards package (not served here): only the members the app calls.
using Syncfusion.Maui.Core.Internals;

namespace Syncfusion.Maui.Cards;

public class SfCardView : ContentView
{
    public static readonly BindableProperty IndicatorColorProperty = Prop.Create<SfCardView, Color>(nameof(IndicatorColor));
    public Color IndicatorColor { get => (Color)GetValue(IndicatorColorProperty); set => SetValue(IndicatorColorProperty, value); }
    public double IndicatorThickness { get; set; }
    public CornerRadius CornerRadius { get; set; }
}
