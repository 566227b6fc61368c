/*
 * Supplies a data template in which each TileInfo item becomes a Ship tile, bound to the item's
 * fields and to a command on the page's view model.
 */
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.ViewControls.Common;
using selvaRex.Mobile.Lib.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace selvaRex.Mobile.Lib.Views;

public partial class NoticesPage : ContentPage
{
	private static DataTemplate CreateNoticeTileTemplate()
	{
		// The lambda runs on each template instantiation, so each item gets its own Ship.
		return new DataTemplate(() =>
		{
			Ship ship = new Ship
			{
				Margin = new Thickness(3.0)
			};
			ship.SetBinding(Ship.TitleProperty, new Binding(nameof(TileInfo.Title)));
			ship.SetBinding(Ship.SubTitleProperty, new Binding(nameof(TileInfo.SubTitle)));
			ship.SetBinding(Ship.PictureProperty, new Binding(nameof(TileInfo.Picture)));
			ship.SetBinding(Ship.AvatarNameProperty, new Binding(nameof(TileInfo.AvatarName)));
			ship.SetBinding(Ship.KeyProperty, new Binding(nameof(TileInfo.Id)));
			// OneWay lets selection flow from item to tile, never back.
			ship.SetBinding(Ship.IsSelectedProperty, new Binding(nameof(TileInfo.IsSelected), BindingMode.OneWay));
			// An ancestor search reaches the command, since the tile's own binding context is the
			// item.
			ship.SetBinding(Ship.CommandProperty, new Binding("LoadNoticesCommand",
				source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NoticesPageViewModel))));
			return ship;
		});
	}
}
