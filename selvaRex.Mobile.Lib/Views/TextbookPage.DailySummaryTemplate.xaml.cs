/*
 * Builds the item template for a list of daily summaries: a bordered row with a coloured square, a
 * subject name and an item count, each bound to the item the template is applied to. Styles and
 * colours are looked up by key, first in the page's resources and then in the application's.
 */
using selvaRex.Mobile.Lib.Models;
using Microsoft.Maui.Controls.Shapes;

namespace selvaRex.Mobile.Lib.Views;

public partial class TextbookPage
{
	object FindResource(string key)
	{
		// Page resources take precedence, so a page can override an application-wide key; a key
		// found in neither dictionary makes the indexer throw.
		if (Resources.TryGetValue(key, out var value))
			return value;
		return Application.Current!.Resources[key];
	}

	/// <summary>
	/// The factory runs once for each view the template creates, so every item gets its own
	/// controls.
	/// </summary>
	DataTemplate CreateDailySummaryTemplate() => new DataTemplate(() =>
	{
		// The 20-unit column holds the marker, Auto fits the name, and the Star column takes the
		// remaining width so the end-aligned count sits at the right edge.
		var grid = new Grid
		{
			RowDefinitions = { new RowDefinition(GridLength.Auto) },
			ColumnDefinitions = { new ColumnDefinition(new GridLength(20)),
							  new ColumnDefinition(GridLength.Auto),
							  new ColumnDefinition(GridLength.Star) },
			HorizontalOptions = LayoutOptions.FillAndExpand
		};

		var marker = new Rectangle
		{
			HeightRequest = 10,
			WidthRequest = 10,
			VerticalOptions = LayoutOptions.Center
		};
		marker.SetBinding(Shape.FillProperty, new Binding("Matiere.BackgroundColor"));
		grid.Children.Add(marker);

		var titleLabel = new Label
		{
			Style = (Style)FindResource("HighlightStyle"),
			VerticalOptions = LayoutOptions.Center
		};
		titleLabel.SetBinding(Label.TextProperty, new Binding("Matiere.Name"));
		// Text colour switches between the two resources when the app theme changes between light
		// and dark.
		titleLabel.SetAppThemeColor(Label.TextColorProperty, (Color)FindResource("SurfaceLightColor"), (Color)FindResource("SurfaceDarkColor"));
		Grid.SetColumn(titleLabel, 1);
		grid.Children.Add(titleLabel);

		var countLabel = new Label
		{
			Style = (Style)FindResource("SubTitleStyle"),
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.End
		};
		countLabel.SetBinding(Label.TextProperty, new Binding(nameof(TextbookDailySummary.ItemCount)));
		countLabel.SetAppThemeColor(Label.TextColorProperty, (Color)FindResource("SurfaceLightColor"), (Color)FindResource("SurfaceDarkColor"));
		Grid.SetColumn(countLabel, 2);
		grid.Children.Add(countLabel);

		return new Border
		{
			Style = (Style)FindResource("BorderTitleStyle"),
			Content = grid,
		};
	});
}
