/*
 * Builds a data template whose factory creates a red, filling grid holding one centred font icon,
 * used as swipe item content.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
namespace selvaRex.Mobile.Lib.Views;
public partial class NewMakeAppointmentPage : global::Microsoft.Maui.Controls.ContentPage
{
	private DataTemplate CreateSwipeItemTemplate()
	{
		// The factory runs for each item created, so every swipe item gets its own views rather
		// than sharing them.
		return new DataTemplate(() =>
		{
			var iconImage = new Image
			{
				BackgroundColor = Colors.Transparent,
				Source = new FontImageSource
				{
					FontFamily = "Icons",
					Glyph = "\ue825",
					Size = 16d
				}
			};
			Grid.SetColumn(iconImage, 0);

			var iconGrid = new Grid
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			iconGrid.Children.Add(iconImage);

			var swipeGrid = new Grid
			{
				BackgroundColor = (Color)Resources["SwipeRed"],
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill
			};
			swipeGrid.Children.Add(iconGrid);
			return swipeGrid;
		});
	}
}
