/*
 * Value converters for XAML bindings, built on one abstract base that is one-way only and works as
 * its own markup extension. Each subclass implements only Convert: a list index becomes a colour,
 * HTML becomes plain text, a date becomes relative wording, and bytes, a URL or base64 text become
 * an image source. A separate class builds, in code, the item template for a caption and value
 * pair.
 */
using Humanizer;
using HtmlAgilityPack;

namespace selvaRex.Mobile.Lib.Helpers;

// Converters the XAML and templates name in the Helpers namespace; usable as {hlp:Name} too.
public abstract class ViewConverter : IValueConverter, IMarkupExtension<IValueConverter>
{
    public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    /// <summary>
    /// The converters go one way only, so a two-way binding fails with this exception when it
    /// writes back.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    /// <summary>
    /// Returns this same instance, so each use in markup gets the object the extension created.
    /// </summary>
    public IValueConverter ProvideValue(IServiceProvider serviceProvider) => this;
    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;
}

public class IndexColorConverter : ViewConverter
{
    static readonly Color[] colors = [Colors.CornflowerBlue, Colors.Orange, Colors.MediumSeaGreen, Colors.IndianRed, Colors.MediumPurple, Colors.Teal];
    /// <summary>
    /// Index -7 gives abs 7, and 7 % 6 = 1, which picks Orange. A value that is not an int counts
    /// as 0, which picks CornflowerBlue.
    /// </summary>
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        colors[Math.Abs(value is int i ? i : 0) % colors.Length];
}

public class HtmlToTextConverter : ViewConverter
{
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not string html || html.Length == 0)
            return string.Empty;
        var doc = new HtmlDocument();
        doc.LoadHtml(html);
        // InnerText removes the tags but can still hold entities such as &amp;. Decoding them,
        // then trimming, gives the plain text to display.
        return System.Net.WebUtility.HtmlDecode(doc.DocumentNode.InnerText).Trim();
    }
}

public class DateHumanizerConverter : ViewConverter
{
    /// <summary>
    /// A DateTime is treated as local time (utcDate: false), and the wording follows the binding's
    /// culture. Any other value, including null, gives an empty string.
    /// </summary>
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value switch
    {
        DateTime d => d.Humanize(utcDate: false, culture: culture),
        DateTimeOffset d => d.Humanize(culture: culture),
        _ => string.Empty
    };
}

public class PictureCoverter : ViewConverter
{
    /// <summary>
    /// The cases are tried in order: a non-empty byte array, then an absolute URI string, then any
    /// other non-empty string read as base64. Decoding runs inside the stream lambda, so bad base64
    /// fails when the image loads, not here.
    /// </summary>
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value switch
    {
        byte[] { Length: > 0 } bytes => ImageSource.FromStream(() => new MemoryStream(bytes)),
        string { Length: > 0 } s when Uri.TryCreate(s, UriKind.Absolute, out var uri) => ImageSource.FromUri(uri),
        string { Length: > 0 } s => ImageSource.FromStream(() => new MemoryStream(System.Convert.FromBase64String(s))),
        _ => null
    };
}

// Item template for a person's extra data (ExtraData: Name, Value), as a field caption and its value.
public class ExtraDataTemplate
{
    /// <summary>
    /// Builds new controls on each call. The bindings resolve against each item's BindingContext,
    /// and the styles come from dynamic resources so that theme changes apply.
    /// </summary>
    internal object LoadDataTemplate()
    {
        var name = new Label();
        name.SetBinding(Label.TextProperty, "Name.French");
        name.SetDynamicResource(VisualElement.StyleProperty, "FieldNameStyle");
        var value = new Label();
        value.SetBinding(Label.TextProperty, "Value");
        value.SetDynamicResource(VisualElement.StyleProperty, "FieldValueStyle");
        return new VerticalStackLayout { Margin = new Thickness(0, 0, 0, 5), Children = { name, value } };
    }
}
