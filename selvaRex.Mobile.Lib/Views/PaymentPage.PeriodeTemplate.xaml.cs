/*
 * Defines the template for one instalment period row, and the PeriodeTemplate holder through which
 * SummaryTemplate hands it to each year's period list. A row shows the period name, due and paid
 * amounts, and a status spanning both amount columns, each amount or status label shown according
 * to a CltSettings flag, over a background derived from the whole item.
 */
using CommunityToolkit.Maui.Views;
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.Services;
using selvaRex.Mobile.Lib.ViewModels;
using Microsoft.Maui.Controls;

namespace selvaRex.Mobile.Lib.Views;

public partial class PaymentPage : ContentPage
{
    private sealed partial class SummaryTemplate { internal PaymentPage root; }

    private sealed class PeriodeTemplate
    {
        internal PaymentPage root;
        /// <summary>
        /// Creates a fresh DataTemplate on each call and returns its content, so every realized
        /// period item gets its own control tree.
        /// </summary>
        internal object LoadDataTemplate() => CreatePaymentPeriodeTemplate().CreateContent();
    }

    /// <summary>
    /// It needs no page state: styles and the separator color come through dynamic resources rather
    /// than a FindResource lookup.
    /// </summary>
    private static DataTemplate CreatePaymentPeriodeTemplate()
    {
        return new DataTemplate(() =>
        {
            var item = new VerticalStackLayout();
            // Binding to '.' passes the whole period item to PaidColorConverter, so the background
            // can depend on more than one of its properties.
            item.SetBinding(VisualElement.BackgroundProperty, new Binding(".", converter: new PaidColorConverter()));

            // The first column is fixed at 150 units for the name and the two star columns split
            // the rest; MinimumHeightRequest keeps short rows at least 54 units tall.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(150)),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)
                },
                MinimumHeightRequest = 54
            };

            var periodeLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(5, 0)
            };
            // SetDynamicResource tracks the LabelStyle key, so replacing that resource restyles
            // existing labels.
            periodeLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
            periodeLabel.SetBinding(Label.TextProperty, new Binding("PeriodeName"));
            grid.Children.Add(periodeLabel);

            // Visibility is read from CltSettings once when the row is built, not bound, so a
            // later settings change only affects rows built afterwards.
            var dueLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(5, 0),
                IsVisible = CltSettings.ShowPaymentAmounts
            };
            dueLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
            // For example, Due 1500 shows as 1,500 dhs with comma grouping.
            dueLabel.SetBinding(Label.TextProperty, new Binding("Due", stringFormat: "{0:#,##0} dhs"));
            Grid.SetColumn(dueLabel, 1);
            grid.Children.Add(dueLabel);

            var paidLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(5, 0),
                IsVisible = CltSettings.ShowPaymentAmounts
            };
            paidLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
            paidLabel.SetBinding(Label.TextProperty, new Binding("Paid", stringFormat: "{0:#,##0} dhs"));
            Grid.SetColumn(paidLabel, 2);
            grid.Children.Add(paidLabel);

            var statusLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(5, 0),
                IsVisible = CltSettings.DontShowPaymentAmounts
            };
            statusLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
            statusLabel.SetBinding(Label.TextProperty, new Binding("Status"));
            Grid.SetColumn(statusLabel, 1);
            // The status occupies columns 1 and 2, the same cells as the due and paid labels;
            // DontShowPaymentAmounts decides whether it shows.
            Grid.SetColumnSpan(statusLabel, 2);
            grid.Children.Add(statusLabel);

            item.Children.Add(grid);

            var separator = new BoxView
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The separator color also follows the Gray200 resource dynamically.
            separator.SetDynamicResource(BoxView.ColorProperty, "Gray200");
            item.Children.Add(separator);

            return item;
        });
    }
}
