/*
 * Builds in code the row template for a payment summary list, where each item becomes a
 * four-column grid with a student name beside three formatted amounts, followed by a thin divider.
 * The template factory calls CreateAmountLabel once per amount column, and both look up
 * "LabelStyle" and "Gray200" as dynamic resources.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace selvaRex.Mobile.Lib.Views;

public partial class PaymentPage : ContentPage
{
    internal static DataTemplate CreatePaymentSummaryDetailTemplate()
    {
        // The lambda runs for every row created, so each item gets its own fresh controls bound to
        // that row's binding context.
        return new DataTemplate(() =>
        {
            // The name column is fixed at 100 units, and the three amount columns split the
            // remaining width equally.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(100)),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)
                },
                MinimumHeightRequest = 60
            };

            var studentLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(5, 0)
            };
            // No column is set, so this label sits in column 0.
            studentLabel.SetBinding(Label.TextProperty, new Binding("Student"));
            studentLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
            grid.Children.Add(studentLabel);

            grid.Children.Add(CreateAmountLabel("Due", 1));
            grid.Children.Add(CreateAmountLabel("Paid", 2));
            grid.Children.Add(CreateAmountLabel("Rest", 3));

            var separator = new BoxView
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            separator.SetDynamicResource(BoxView.ColorProperty, "Gray200");

            var layout = new VerticalStackLayout();
            layout.Children.Add(grid);
            layout.Children.Add(separator);
            return layout;
        });
    }

    private static Label CreateAmountLabel(string path, int column)
    {
        var label = new Label
        {
            HorizontalTextAlignment = TextAlignment.End,
            VerticalTextAlignment = TextAlignment.Center,
            Padding = new Thickness(5, 0)
        };
        // "#,##0" groups thousands and rounds away decimals, so 12345.6 shows as "12,346 dhs",
        // with the separator depending on the current culture.
        label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: "{0:#,##0} dhs"));
        label.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
        // The callers pass columns 1 to 3, which keeps column 0 free for the student name.
        Grid.SetColumn(label, column);
        return label;
    }
}
