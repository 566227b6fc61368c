/*
 * Produces the row template for the payment history list on the payments tab. Each row is a
 * three-column grid of date, receipt number and amount, followed by a thin separator, with
 * bindings resolved against each PaymentHistory item.
 */
using selvaRex.Mobile.Lib.Models;

namespace selvaRex.Mobile.Lib.Views;

/// <summary>
/// Interaction logic for PaymentPage.xaml
/// </summary>
public partial class PaymentPage : ContentPage
{

    #region templates
    /// <summary>
    /// Creates the template showing one row of the payment history
    /// </summary>
    private DataTemplate CreatePaymentHistoryTemplate()
    {
        // The factory runs once per realized item, so every row gets its own controls; resources
        // come from the page's FindResource, page dictionary first.
        return new DataTemplate(() =>
        {
            var layout = new VerticalStackLayout();

            // Three equal star columns give each value a third of the width.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star))
            };

            var dateLabel = new Label
            {
                HeightRequest = 40,
                Style = (Style)FindResource("LabelStyle"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // In a custom format '/' is the culture's date separator, so the output is not
            // slash-separated in every culture.
            dateLabel.SetBinding(Label.TextProperty, new Binding(nameof(PaymentHistory.Date), stringFormat: "{0:dd/MM/yyyy}"));
            grid.Children.Add(dateLabel);

            var receiptLabel = new Label
            {
                HeightRequest = 40,
                Style = (Style)FindResource("LabelStyle"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            receiptLabel.SetBinding(Label.TextProperty, new Binding(nameof(PaymentHistory.ReceiptNumber)));
            Grid.SetColumn(receiptLabel, 1);
            grid.Children.Add(receiptLabel);

            var amountLabel = new Label
            {
                HeightRequest = 40,
                Style = (Style)FindResource("LabelStyle"),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // #,##0 rounds to a whole number with group separators, then appends dhs: 12345.6
            // shows as 12,346 dhs where commas group digits.
            amountLabel.SetBinding(Label.TextProperty, new Binding(nameof(PaymentHistory.Amount), stringFormat: "{0:#,##0} dhs"));
            Grid.SetColumn(amountLabel, 2);
            grid.Children.Add(amountLabel);

            layout.Children.Add(grid);

            // The 1-unit line under each row divides consecutive rows.
            var separator = new BoxView
            {
                HeightRequest = 1,
                Color = (Color)FindResource("Gray200"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            layout.Children.Add(separator);

            return layout;
        });
    }

    #endregion
}
