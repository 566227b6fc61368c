/*
 * Builds the view shown behind a swipe item: a fill-sized grid with the SwipeRed background,
 * holding a centred icon image. FindResource supplies that colour by searching parentValues first,
 * then the application's resources.
 */
namespace selvaRex.Mobile.Lib.Views;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

public partial class NewMakeAppointmentPage : ContentPage
{
	private sealed partial class SwipeItemTemplate
	{
		internal object LoadDataTemplate()
		{
			Grid swipeGrid = new Grid
			{
				BackgroundColor = (Color)FindResource("SwipeRed"),
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				Children = {new Grid
				{
					Children = {new Image
					{
						Source = new FontImageSource
						{
							FontFamily = "Icons",
							Glyph = "\ue825",
							Size = 16,
						},
						BackgroundColor = Colors.Transparent,
					}},
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center,
				}}
			};

			return swipeGrid;
		}

		private object FindResource(string key)
		{
			if (parentValues != null)
			{
				foreach (var parent in parentValues)
				{
					// The first parent holding the key wins, so earlier entries shadow later ones;
					// a provider's resources are read only once created.
					if (parent is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out var value))
						return value;
					if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var dictionaryValue))
						return dictionaryValue;
				}
			}

			// Application resources are the last fallback; null comes back when there is no
			// current application or no source has the key.
			var application = Application.Current;
			if (application != null && application.Resources.TryGetValue(key, out var appValue))
				return appValue;

			return null;
		}
	}
}
