/*
 * Builds the swipe-action view for the messages list: a grid filled with the SwipeRed resource
 * color and holding a white icon, wrapped in an outer grid, with taps sent to the page's
 * TapGestureRecognizer_Tapped handler.
 */
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.ViewControls.Common;
using selvaRex.Mobile.Lib.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Nexsoft.Mobile.Framework.Commands;
using Nexsoft.Mobile.Framework.Services.Abstract;
using Syncfusion.Maui.ListView;

namespace selvaRex.Mobile.Lib.Views;

public partial class MessagesPage : ContentPage
{
    private DataTemplate CreateSwipeTemplate()
    {
        // The factory runs each time the template is instantiated, so every swipe view gets its
        // own grids and tap recognizer.
        return new DataTemplate(() =>
        {
            object swipeRed;
            // A page-level SwipeRed overrides the application-level one, which is only consulted
            // when the page lacks the key.
            if (!Resources.TryGetValue("SwipeRed", out swipeRed))
                Application.Current?.Resources.TryGetValue("SwipeRed", out swipeRed);

            var swipeGrid = new Grid
            {
                BackgroundColor = (Color)swipeRed,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };

            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += TapGestureRecognizer_Tapped;
            swipeGrid.GestureRecognizers.Add(tapGesture);

            var icon = new Icon();
            icon.SetValue(Icon.GlyphProperty, "\uE825");
            icon.SetValue(Icon.ColorProperty, Colors.White);
            swipeGrid.Children.Add(icon);

            var rootGrid = new Grid();
            rootGrid.Children.Add(swipeGrid);
            return rootGrid;
        });
    }
}
