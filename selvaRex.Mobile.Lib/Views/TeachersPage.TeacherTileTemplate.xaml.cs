/*
 * Builds the item template for the teachers list: each item becomes a Ship whose display
 * properties bind by TileInfo property names, with selection bound both ways and the command taken
 * from the page's view model.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using selvaRex.Mobile.Lib.ViewModels;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.ViewControls.Common;

namespace selvaRex.Mobile.Lib.Views;

public partial class TeachersPage : ContentPage
{
	private DataTemplate CreateTeacherTileTemplate()
	{
		// The factory runs for each item view the list creates, so every tile gets its own Ship.
		return new DataTemplate(() =>
		{
			var ship = new Ship();
			ship.SetBinding(Ship.TitleProperty, nameof(TileInfo.Title));
			ship.SetBinding(Ship.SubTitleProperty, nameof(TileInfo.SubTitle));
			ship.SetBinding(Ship.PictureProperty, nameof(TileInfo.Picture));
			ship.SetBinding(Ship.AvatarNameProperty, nameof(TileInfo.AvatarName));
			ship.SetBinding(Ship.KeyProperty, nameof(TileInfo.Id));
			ship.Margin = new Thickness(3);
			// TwoWay writes the Ship's selection changes back to the item.
			ship.SetBinding(Ship.IsSelectedProperty, new Binding(nameof(TileInfo.IsSelected), BindingMode.TwoWay));
			// The tile's own binding context is the item, so the command is found on the nearest
			// ancestor binding context of type TeachersPageViewModel.
			ship.SetBinding(Ship.CommandProperty, new Binding(
				"LoadTeachersCommand",
				source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TeachersPageViewModel))));
			return ship;
		});
	}
}
