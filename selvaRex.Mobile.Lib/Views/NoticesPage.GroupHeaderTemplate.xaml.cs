/*
 * Builds the header shown above each notice group: a bordered row with a 10-by-10 colour marker,
 * the group key and the item count. Both labels switch text colour between the light and dark
 * theme resources. Bindings read Items, Key and Count from the group object. Resources come from
 * the page dictionary first, then the application's.
 */
using CommunityToolkit.Mvvm.Messaging;
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Services;
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.DataSource.Extensions;
using Syncfusion.Maui.Inputs;
using System.Collections.ObjectModel;
using System.Timers;

namespace selvaRex.Mobile.Lib.Views;

public partial class NoticesPage : ContentPage
{
	public ObservableCollection<GroupResult> Groups { get; set; }

	private object LoadGroupHeaderTemplate()
	{
		var border = new Border
		{
			Style = (Style)FindResource("BorderTitleStyle")
		};

		var grid = new Grid
		{
			ColumnDefinitions =
			{
				new ColumnDefinition(new GridLength(20)),
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Star)
			},
			HorizontalOptions = LayoutOptions.FillAndExpand
		};

		var marker = new Rectangle
		{
			HeightRequest = 10,
			WidthRequest = 10,
			VerticalOptions = LayoutOptions.Center
		};
		// The converter receives the group's whole Items collection, so the marker colour comes
		// from the group's contents.
		marker.SetBinding(Shape.FillProperty, new Binding("Items", converter: new NoticesColorConverter()));
		grid.Children.Add(marker);

		var keyLabel = new Label
		{
			Style = (Style)FindResource("HighlightStyle"),
			VerticalOptions = LayoutOptions.Center
		};
		keyLabel.SetBinding(Label.TextProperty, new Binding("Key"));
		keyLabel.SetAppTheme(Label.TextColorProperty, FindResource("SurfaceLightColor"), FindResource("SurfaceDarkColor"));
		Grid.SetColumn(keyLabel, 1);
		grid.Children.Add(keyLabel);

		var countLabel = new Label
		{
			Style = (Style)FindResource("SubTitleStyle"),
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.End
		};
		countLabel.SetBinding(Label.TextProperty, new Binding("Count"));
		countLabel.SetAppTheme(Label.TextColorProperty, FindResource("SurfaceLightColor"), FindResource("SurfaceDarkColor"));
		Grid.SetColumn(countLabel, 2);
		grid.Children.Add(countLabel);

		border.Content = grid;
		return border;
	}

	/// <summary>
	/// When both lookups miss, or there is no application, value keeps the null left by the failed
	/// page lookup, so callers get null. A found value that is not a Style makes their casts throw.
	/// </summary>
	private object FindResource(string key)
	{
		if (Resources.TryGetValue(key, out var value))
			return value;
		Application.Current?.Resources.TryGetValue(key, out value);
		return value;
	}
}
