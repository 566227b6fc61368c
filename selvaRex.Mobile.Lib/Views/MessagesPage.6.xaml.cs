/*
 * Builds the swipe background for message rows: a two-column grid with an orange left half and a
 * blue right half, each holding a white icon, with colours looked up by resource key.
 */
using CommunityToolkit.Maui.Core.Views;
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.ViewControls.Common;
using selvaRex.Mobile.Lib.ViewControls.Custom;
using selvaRex.Mobile.Lib.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.DataSource;

namespace selvaRex.Mobile.Lib.Views
{
    public partial class MessagesPage : ContentPage
    {
        private DataTemplate CreateSwipeTemplate()
        {
            // The factory runs each time the template creates content, so every swiped item gets
            // its own grid instead of a shared one.
            return new DataTemplate(() =>
            {
                var swipeGrid = new Grid();
                // Two equal star columns split the width evenly, so a 300-unit row gives each
                // coloured half 150.
                swipeGrid.ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star));

                var orangeGrid = new Grid
                {
                    BackgroundColor = GetSwipeColor("SwipeOrange"),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                var orangeIcon = new Icon();
                orangeIcon.SetValue(Icon.GlyphProperty, "\uE82A");
                orangeIcon.SetValue(Icon.ColorProperty, Colors.White);
                orangeGrid.Children.Add(orangeIcon);
                swipeGrid.Children.Add(orangeGrid);

                var blueGrid = new Grid();
                // Column 1 puts the blue half on the right, while the orange grid stays in column
                // 0 by default.
                blueGrid.SetValue(Grid.ColumnProperty, 1);
                blueGrid.BackgroundColor = GetSwipeColor("SwipeBlue");
                blueGrid.HorizontalOptions = LayoutOptions.Fill;
                blueGrid.VerticalOptions = LayoutOptions.Fill;
                var blueIcon = new Icon();
                blueIcon.SetValue(Icon.GlyphProperty, "\uE828");
                blueIcon.SetValue(Icon.ColorProperty, Colors.White);
                blueGrid.Children.Add(blueIcon);
                swipeGrid.Children.Add(blueGrid);

                return swipeGrid;
            });
        }

        private Color GetSwipeColor(string key)
        {
            object value;
            // Page resources win over application resources, because the second lookup runs only
            // when the first misses; a null Application.Current makes the condition false.
            if (Resources.TryGetValue(key, out value) || Application.Current?.Resources.TryGetValue(key, out value) == true)
            {
                // A value under the key that is not a Color yields null, just as a missing key
                // does below.
                return value as Color;
            }
            return null;
        }
    }
}
