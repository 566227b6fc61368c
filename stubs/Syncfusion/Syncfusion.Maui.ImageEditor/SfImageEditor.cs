// Stand-in for the Syncfusion.Maui.ImageEditor package (not served here): shows its Source as an Image.
using Syncfusion.Maui.Core.Internals;

namespace Syncfusion.Maui.ImageEditor;

public class SfImageEditor : ContentView
{
    public static readonly BindableProperty SourceProperty = Prop.Create<SfImageEditor, ImageSource>(nameof(Source), changed: v => v.Content = new Image { Source = v.Source });
    public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    public bool AutoGenerateToolbarItems { get; set; } = true;
}
