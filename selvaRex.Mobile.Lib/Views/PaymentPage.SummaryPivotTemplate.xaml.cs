/*
 * Builds each yearly item of the summary tab: a header with the year and Dû, Payé and Reste
 * titles, then the year's detail list and a totals row bound to the item's Due, Paid and Rest.
 * Small helpers share one four-column layout and the header label look, and FindResource resolves
 * keys for this file and the history row template, page resources first.
 */
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace selvaRex.Mobile.Lib.Views;

public partial class PaymentPage : ContentPage
{
    private const string HeaderTitleStyleKey = "HeaderTitleStyle";
    private const string AmountFormat = "{0:#,##0} dhs";

    /// <summary>
    /// Builds the content of a yearly payment summary item: a header with the year and
    /// column titles, the payment details and a totals row.
    /// </summary>
    private View LoadPaymentSummaryPivotTemplate()
    {
        // Row 0 sizes to the header; row 1 takes the remaining height for details and totals.
        var pivotGrid = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) }
        };

        // The 30-unit header and 50-unit totals row share CreateAmountGrid, so their columns line
        // up: 100 units for the label, then three equal shares for due, paid and rest.
        var headerGrid = CreateAmountGrid(30);
        headerGrid.SetAppThemeColor(
            VisualElement.BackgroundColorProperty,
            (Color)FindResource("PrimaryContainerLightColor"),
            (Color)FindResource("PrimaryContainerDarkColor"));

        var yearLabel = CreateHeaderLabel(0, LayoutOptions.Start);
        // Only the year is bound from the item; the three column titles are fixed text.
        yearLabel.SetBinding(Label.TextProperty, nameof(PaymentSummaryPivot.Year));
        headerGrid.Add(yearLabel, 0);

        var dueTitleLabel = CreateHeaderLabel(1, LayoutOptions.End);
        dueTitleLabel.Text = "Dû";
        headerGrid.Add(dueTitleLabel, 1);

        var paidTitleLabel = CreateHeaderLabel(2, LayoutOptions.End);
        paidTitleLabel.Text = "Payé";
        headerGrid.Add(paidTitleLabel, 2);

        var restTitleLabel = CreateHeaderLabel(3, LayoutOptions.End);
        restTitleLabel.Text = "Reste";
        headerGrid.Add(restTitleLabel, 3);

        pivotGrid.Add(headerGrid, 0, 0);

        var bodyLayout = new VerticalStackLayout();

        var detailsView = new CollectionView
        {
            BackgroundColor = Colors.White,
            ItemTemplate = CreatePaymentSummaryDetailTemplate()
        };
        // Details binds relative to the pivot item, so each year lists only its own lines.
        detailsView.SetBinding(ItemsView.ItemsSourceProperty, nameof(PaymentSummaryPivot.Details));
        bodyLayout.Children.Add(detailsView);

        var totalGrid = CreateAmountGrid(50);
        totalGrid.SetAppThemeColor(
            VisualElement.BackgroundColorProperty,
            (Color)FindResource("SelectedLightColor"),
            (Color)FindResource("SelectedDarkColor"));

        var totalLabel = CreateHeaderLabel(0, LayoutOptions.Start);
        totalLabel.Text = "Total";
        totalLabel.VerticalOptions = LayoutOptions.Center;
        totalGrid.Add(totalLabel, 0);

        // Totals are formatted by AmountFormat: a Rest of 2000.4 shows as 2,000 dhs.
        totalGrid.Add(CreateTotalAmountLabel(1, nameof(PaymentSummaryPivot.Due)), 1);
        totalGrid.Add(CreateTotalAmountLabel(2, nameof(PaymentSummaryPivot.Paid)), 2);
        totalGrid.Add(CreateTotalAmountLabel(3, nameof(PaymentSummaryPivot.Rest)), 3);

        bodyLayout.Children.Add(totalGrid);
        pivotGrid.Add(bodyLayout, 0, 1);

        return pivotGrid;
    }

    private static Grid CreateAmountGrid(double heightRequest)
    {
        return new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(100)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            },
            HeightRequest = heightRequest
        };
    }

    /// <summary>
    /// Applies the shared header style, side padding and column; callers still pass the same column
    /// index to Grid.Add.
    /// </summary>
    private Label CreateHeaderLabel(int column, LayoutOptions horizontalOptions)
    {
        var label = new Label
        {
            Style = (Style)FindResource(HeaderTitleStyleKey),
            HorizontalOptions = horizontalOptions,
            Padding = new Thickness(5, 0)
        };
        Grid.SetColumn(label, column);
        return label;
    }

    /// <summary>
    /// Keeps the header label look but right-aligns and vertically centers it, binding the given
    /// path with the dhs amount format.
    /// </summary>
    private Label CreateTotalAmountLabel(int column, string path)
    {
        var label = CreateHeaderLabel(column, LayoutOptions.End);
        label.VerticalOptions = LayoutOptions.Center;
        label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: AmountFormat));
        return label;
    }

    /// <summary>
    /// Tries the page dictionary, then the application dictionary; when neither has the key, the
    /// result is null and the casts at call sites pass null on.
    /// </summary>
    private object FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        // TryGetValue leaves value null on a miss, and the null-conditional skips the lookup when
        // there is no current application.
        Application.Current?.Resources.TryGetValue(key, out value);
        return value;
    }
}
