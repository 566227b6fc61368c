/*
 * Adds the Ticks bindable property and the data template for the child selector tiles. Each tile
 * is a Ship whose display fields bind to a TileInfo. Its command comes from the page's
 * AttendancePageViewModel.
 */
namespace selvaRex.Mobile.Lib.Views;

using System;

using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.ViewControls.Common;
using selvaRex.Mobile.Lib.ViewModels;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;

/// <summary>
/// Represents the attendance page.
/// </summary>
public partial class AttendancePage : ContentPage
{
	/// <summary>
	/// The calendar ticks.
	/// </summary>
	public static readonly BindableProperty TicksProperty = BindableProperty.Create(
		nameof(Ticks),
		typeof(Tick[]),
		typeof(AttendancePage),
		Array.Empty<Tick>(),
		BindingMode.TwoWay);

	/// <summary>
	/// CLR wrapper over TicksProperty, which defaults to an empty array and binds two-way by
	/// default.
	/// </summary>
	public Tick[] Ticks
	{
		get => (Tick[])this.GetValue(TicksProperty);
		set => this.SetValue(TicksProperty, value);
	}

	/// <summary>
	/// Creates the template that shows a tile as a selectable ship loading its attendances.
	/// </summary>
	/// <returns>The tile template.</returns>
	private static DataTemplate CreateTileTemplate()
	{
		// The factory runs once per realized item, so each tile gets its own Ship and bindings.
		return new DataTemplate(() =>
		{
			var ship = new Ship();
			ship.SetBinding(Ship.TitleProperty, nameof(TileInfo.Title));
			ship.SetBinding(Ship.SubTitleProperty, nameof(TileInfo.SubTitle));
			ship.SetBinding(Ship.PictureProperty, nameof(TileInfo.Picture));
			ship.SetBinding(Ship.AvatarNameProperty, nameof(TileInfo.AvatarName));
			ship.SetBinding(Ship.KeyProperty, nameof(TileInfo.Id));
			ship.Margin = new Thickness(3d);
			// The binding is two-way, so a selection changed inside the Ship is written back to
			// TileInfo.IsSelected.
			ship.SetBinding(Ship.IsSelectedProperty, new Binding(nameof(TileInfo.IsSelected), BindingMode.TwoWay));
			// The Ship's own context is a TileInfo, so the command is looked up on the nearest
			// ancestor whose context is the page view model.
			ship.SetBinding(
				Ship.CommandProperty,
				new Binding(
					"LoadAttendancesCommand",
					source: new RelativeBindingSource(
						RelativeBindingSourceMode.FindAncestorBindingContext,
						typeof(AttendancePageViewModel))));
			return ship;
		});
	}
}
