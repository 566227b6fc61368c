namespace selvaRex.Mobile.Lib.Views;

// A flyout item of AppShell: its page type, glyph and unread badge (Title and Icon come from ShellContent).
public class ShellContentEx : ShellContent
{
    public static readonly BindableProperty BadgeProperty =
        BindableProperty.Create(nameof(Badge), typeof(object), typeof(ShellContentEx));
    public static readonly BindableProperty GlyphProperty =
        BindableProperty.Create(nameof(Glyph), typeof(string), typeof(ShellContentEx));

    public Type Page { get; set; }
    public object Badge { get => GetValue(BadgeProperty); set => SetValue(BadgeProperty, value); }
    public string Glyph { get => (string)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
}
