/*
 * Builds the tile template for the textbook page, binding each item's display fields and key onto
 * a new Ship control and its command onto the page's view model.
 */
using selvaRex.Mobile.Lib.ViewModels;
using selvaRex.Mobile.Lib.ViewControls.Common;

namespace selvaRex.Mobile.Lib.Views;

public partial class TextbookPage : ContentPage
{
	private static DataTemplate CreateTileTemplate()
	{
		return new DataTemplate(() =>
		{
			var ship = new Ship();
			ship.SetBinding(Ship.TitleProperty, new Binding("Title"));
			ship.SetBinding(Ship.SubTitleProperty, new Binding("SubTitle"));
			ship.SetBinding(Ship.PictureProperty, new Binding("Picture"));
			ship.SetBinding(Ship.AvatarNameProperty, new Binding("AvatarName"));
			ship.SetBinding(Ship.KeyProperty, new Binding("Id"));
			ship.Margin = new Thickness(3);
			// TwoWay binding means selecting a tile writes IsSelected back to the item.
			ship.SetBinding(Ship.IsSelectedProperty, new Binding("IsSelected", BindingMode.TwoWay));
			// The command is not on the item: it resolves from the nearest ancestor whose binding
			// context is a TextbookPageViewModel.
			ship.SetBinding(Ship.CommandProperty, new Binding("LoadDataChildCommand",
				source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TextbookPageViewModel))));
			return ship;
		});
	}
}
