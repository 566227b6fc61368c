/*
 * Builds a data template for the messages page in which each inflated item is a grid filled with a
 * colour looked up under a resource key, holding one white glyph icon; the colour lookup checks
 * the page's resources before the application's.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using ContentView = Microsoft.Maui.Controls.ContentView;
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.ViewModels;
using selvaRex.Mobile.Lib.ViewControls.Common;
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.ImageEditor;
using Syncfusion.Maui.ListView;
using Grid = Microsoft.Maui.Controls.Grid;
using Icon = selvaRex.Mobile.Lib.ViewControls.Common.Icon;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.Buttons;

namespace selvaRex.Mobile.Lib.Views;

/// <summary>
///     The messages page.
/// </summary>
public partial class MessagesPage : ContentPage
{
    /// <summary>
    ///     Builds the orange swipe template holding a white icon.
    /// </summary>
    private DataTemplate CreateOrangeSwipeTemplate()
    {
        // The factory runs once for each item the template is inflated for, so every item gets its
        // own grid and icon rather than sharing views.
        return new DataTemplate(() =>
        {
            var root = new Grid();

            // Fill on both axes stretches the coloured grid over the whole root cell.
            var background = new Grid
            {
                BackgroundColor = FindColorResource("SwipeOrange"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };

            var icon = new Icon();
            icon.SetValue(Icon.GlyphProperty, "\uE82A");
            icon.SetValue(Icon.ColorProperty, Colors.White);

            background.Children.Add(icon);
            root.Children.Add(background);
            return root;
        });
    }

    private Color FindColorResource(string key)
    {
        // The application is consulted only when the page lacks the key; a null
        // Application.Current makes the comparison false.
        if (Resources.TryGetValue(key, out var value)
            || Application.Current?.Resources.TryGetValue(key, out value) == true)
        {
            // A stored value that is not a Color comes back as null here.
            return value as Color;
        }

        return null;
    }
}
