/*
 * Builds each yearly item of the instalments tab: a header with the year plus due and paid titles
 * or a state title, chosen by view-model flags, then the year's Periodes rendered with
 * PeriodeTemplate rows. SummaryTemplate holds the page in root so resource lookups try page
 * resources before application ones, and hands that reference on to PeriodeTemplate.
 */
namespace selvaRex.Mobile.Lib.Views;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using selvaRex.Mobile.Lib.ViewModels;

public partial class PaymentPage : global::Microsoft.Maui.Controls.ContentPage {
	private sealed partial class SummaryTemplate {
		internal object LoadDataTemplate() {
			var itemGrid = new Grid();
			itemGrid.RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star));

			var headerGrid = new Grid();
			// 100 units for the year, then two equal columns for due and paid.
			headerGrid.ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(new GridLength(100d)), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star));
			headerGrid.HeightRequest = 30d;
			// SetAppTheme swaps between the light and dark container colors as the app theme
			// changes.
			headerGrid.SetAppTheme(VisualElement.BackgroundColorProperty, FindResource("PrimaryContainerLightColor"), FindResource("PrimaryContainerDarkColor"));

			var yearLabel = new Label();
			yearLabel.SetBinding(Label.TextProperty, "Year");
			yearLabel.Style = (Style)FindResource("HeaderTitleStyle");
			yearLabel.HorizontalOptions = LayoutOptions.Start;
			yearLabel.Padding = new Thickness(5d, 0d);
			headerGrid.Children.Add(yearLabel);

			var dueLabel = new Label();
			dueLabel.Text = "Dû";
			dueLabel.Style = (Style)FindResource("HeaderTitleStyle");
			Grid.SetColumn(dueLabel, 1);
			dueLabel.HorizontalOptions = LayoutOptions.End;
			dueLabel.Padding = new Thickness(5d, 0d);
			// Header visibility binds to the page view model rather than the year item, through
			// ViewModelBinding.
			dueLabel.SetBinding(VisualElement.IsVisibleProperty, ViewModelBinding("ShowPaymentAmounts"));
			headerGrid.Children.Add(dueLabel);

			var paidLabel = new Label();
			paidLabel.Text = "Payé";
			paidLabel.Style = (Style)FindResource("HeaderTitleStyle");
			Grid.SetColumn(paidLabel, 2);
			paidLabel.HorizontalOptions = LayoutOptions.End;
			paidLabel.Padding = new Thickness(5d, 0d);
			paidLabel.SetBinding(VisualElement.IsVisibleProperty, ViewModelBinding("ShowPaymentAmounts"));
			headerGrid.Children.Add(paidLabel);

			// The state title spans columns 1 and 2, sharing cells with the due and paid titles;
			// the two view-model flags decide which appear.
			var stateLabel = new Label();
			stateLabel.Text = "État";
			stateLabel.Style = (Style)FindResource("HeaderTitleStyle");
			Grid.SetColumn(stateLabel, 1);
			Grid.SetColumnSpan(stateLabel, 2);
			stateLabel.HorizontalOptions = LayoutOptions.Center;
			stateLabel.Padding = new Thickness(5d, 0d);
			stateLabel.SetBinding(VisualElement.IsVisibleProperty, ViewModelBinding("DontShowPaymentAmounts"));
			headerGrid.Children.Add(stateLabel);

			itemGrid.Children.Add(headerGrid);

			var periodsLayout = new VerticalStackLayout();
			Grid.SetRow(periodsLayout, 1);
			var periodsView = new CollectionView();
			periodsView.SetBinding(ItemsView.ItemsSourceProperty, "Periodes");
			var periodTemplate = new PeriodeTemplate();
			periodTemplate.root = root;
			// Each period row comes from PeriodeTemplate, which receives the same page reference.
			periodsView.ItemTemplate = new DataTemplate(periodTemplate.LoadDataTemplate);
			periodsLayout.Children.Add(periodsView);
			itemGrid.Children.Add(periodsLayout);
			return itemGrid;
		}

		/// <summary>
		/// Walks up to the nearest ancestor BindingContext of type PaymentPageViewModel, so a
		/// binding inside an item template reaches page-level flags.
		/// </summary>
		private static Binding ViewModelBinding(string path) {
			return new Binding(path, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PaymentPageViewModel)));
		}

		/// <summary>
		/// A null root skips the page dictionary; the application indexer throws
		/// KeyNotFoundException for a missing key instead of returning null.
		/// </summary>
		private object FindResource(string key) {
			if (root != null && root.Resources.TryGetValue(key, out var value))
				return value;
			return Application.Current.Resources[key];
		}
	}
}
