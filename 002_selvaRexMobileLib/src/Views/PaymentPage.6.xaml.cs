using selvaRex.Mobile.Lib.Models;

namespace selvaRex.Mobile.Lib.Views;

/// <summary>
/// Interaction logic for PaymentPage.xaml
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PaymentPage : ContentPage
{
    #region ctor
    /// <summary>
    /// Initializes a new instance of the <see cref="PaymentPage"/> page
    /// </summary>
    public PaymentPage()
    {
        InitializeComponent();
    }
    #endregion

    #region templates
    /// <summary>
    /// Creates the template showing one row of the payment history
    /// </summary>
    private DataTemplate CreatePaymentHistoryTemplate()
    {
        return new DataTemplate(() =>
        {
            var layout = new VerticalStackLayout();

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
            amountLabel.SetBinding(Label.TextProperty, new Binding(nameof(PaymentHistory.Amount), stringFormat: "{0:#,##0} dhs"));
            Grid.SetColumn(amountLabel, 2);
            grid.Children.Add(amountLabel);

            layout.Children.Add(grid);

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

    /// <summary>
    /// Looks up a resource in the page, then in the application resources
    /// </summary>
    private object FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;

        return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
    }
    #endregion
}
