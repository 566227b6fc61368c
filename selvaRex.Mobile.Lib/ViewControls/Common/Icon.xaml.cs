/*
 * Shows a glyph from the Icons font as the image of a button and runs a bindable command when the
 * button is clicked. Glyph, Color and Size are bindable, and a change to any of them rebuilds
 * Source from the current values through GetFontImageSource. An empty glyph gives a null Source,
 * which leaves the button without an image. The click handler passes CommandParameter to both
 * CanExecute and Execute of the Tapped command.
 */
using Microsoft.Maui.Diagnostics;
using System;
using System.Windows.Input;

namespace selvaRex.Mobile.Lib.ViewControls.Common;

public partial class Icon : ImageButton
{
    public static readonly BindableProperty GlyphProperty =
        BindableProperty.Create(nameof(Glyph), typeof(string), typeof(Icon), string.Empty, propertyChanged: SetGlyph);

    public string Glyph
    {
        get { return (string)GetValue(GlyphProperty); }
        set { SetValue(GlyphProperty, value); }
    }

    /// <summary>
    /// Clears Source at once for a null or empty glyph. Otherwise it builds Source from the new
    /// glyph and the current Color and Size.
    /// </summary>
    static void SetGlyph(BindableObject bindable, object oldValue, object newValue)
    {
        if (((string)newValue).IsNullOrEmpty())
        {
            (bindable as Icon).Source = null;
            return;
        }

        (bindable as Icon).Source = GetFontImageSource((string)newValue, (bindable as Icon).Color, (bindable as Icon).Size);
    }

    /// <summary>
    /// Defaults to white so a glyph shows even when no color is set.
    /// </summary>
    public static readonly BindableProperty ColorProperty =
        BindableProperty.Create(nameof(Color), typeof(Microsoft.Maui.Graphics.Color), typeof(Icon), Microsoft.Maui.Graphics.Color.Parse("White"), propertyChanged: SetColor);

    public Microsoft.Maui.Graphics.Color Color
    {
        get { return (Microsoft.Maui.Graphics.Color)GetValue(ColorProperty); }
        set { SetValue(ColorProperty, value); }
    }

    /// <summary>
    /// Rebuilds Source with the new color and the current glyph. While Glyph is empty this sets
    /// Source to null, so the color only takes effect once a glyph arrives and SetGlyph reads it
    /// back.
    /// </summary>
    static void SetColor(BindableObject bindable, object oldValue, object newValue)
    { 
        (bindable as Icon).Source = GetFontImageSource((bindable as Icon).Glyph, (Microsoft.Maui.Graphics.Color)newValue, (bindable as Icon).Size);
    }

    /// <summary>
    /// The default size is 24 units.
    /// </summary>
    public static readonly BindableProperty SizeProperty =
        BindableProperty.Create(nameof(Size), typeof(double), typeof(Icon), 24.00, propertyChanged: SetSize);

    public double Size
    {
        get { return (double)GetValue(SizeProperty); }
        set { SetValue(SizeProperty, value); }
    }

    static void SetSize(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as Icon).Source = GetFontImageSource((bindable as Icon).Glyph, (bindable as Icon).Color, (double)newValue);
    }

    /// <summary>
    /// Used by all three change callbacks. It returns null for an empty glyph, so callers can
    /// assign the result straight to Source. For a glyph with the color red and size 32, it yields
    /// a 32-unit red glyph from the Icons font family.
    /// </summary>
    static FontImageSource GetFontImageSource(string glyph, Microsoft.Maui.Graphics.Color color, double size)
    {
        if (!string.IsNullOrEmpty(glyph))
        {
            var source = new FontImageSource
            {
                FontFamily = $"Icons",
                Size = size,
                Color = color,
                Glyph = glyph,
            };

            return source;
        }

        return null;
    }

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Icon), null);

    public object CommandParameter
    {
        get { return GetValue(CommandParameterProperty); }
        set { SetValue(CommandParameterProperty, value); }
    }

    public static readonly BindableProperty TappedProperty =
        BindableProperty.Create(nameof(Tapped), typeof(ICommand), typeof(Icon), null);

    public ICommand Tapped
    {
        get { return (ICommand)GetValue(TappedProperty); }
        set { SetValue(TappedProperty, value); }
    }

    /// <summary>
    /// Ignores the click when no command is bound or the command refuses the current
    /// CommandParameter.
    /// </summary>
    void ImageButton_Clicked(object sender, EventArgs e)
    {
        if (Tapped is null || !Tapped.CanExecute(CommandParameter))
        {
            return;
        }

        Tapped.Execute(CommandParameter);
    }

    public Icon()
    {
        InitializeComponent();
    }
}
