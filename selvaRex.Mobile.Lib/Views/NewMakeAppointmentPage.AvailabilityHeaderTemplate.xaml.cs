/*
 * Builds the header bar used above the appointment page's lists. A Star column holds the
 * "Disponibilités" title, and a fixed 20-unit column holds a 14-size icon whose tap is bound to
 * the view model's availability popup command. FindResource checks the page dictionary first and
 * then the application's, and returns null when neither has the key.
 */
using selvaRex.Mobile.Lib.ViewControls.Common;
using selvaRex.Mobile.Lib.ViewModels;
using Microsoft.Maui.Controls;

namespace selvaRex.Mobile.Lib.Views;

public partial class NewMakeAppointmentPage : ContentPage
{
    private DataTemplate CreateAvailabilityHeaderTemplate()
    {
        return new DataTemplate(() =>
        {
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(20d)),
                },
            };
            grid.Background = (Brush)this.FindResource("PrimaryContainerBrush");

            var title = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                Margin = new Thickness(10d, 0d, 0d, 0d),
                Text = "Disponibilités",
            };
            title.Style = (Style)this.FindResource("HeaderTitleStyle");
            title.VerticalOptions = LayoutOptions.Center;
            title.HorizontalOptions = LayoutOptions.Start;
            grid.Children.Add(title);

            var icon = new Icon();
            icon.SetValue(Icon.GlyphProperty, "\uE80F");
            icon.SetValue(Icon.SizeProperty, 14d);
            Grid.SetColumn(icon, 1);
            icon.VerticalOptions = LayoutOptions.Center;
            // This binding is only the default: LoadConcernedHeaderTemplate rebinds it to the
            // concerned popup command on its copy.
            icon.SetBinding(Icon.TappedProperty, nameof(NewMakeAppointmentPageViewModel.OpenAvaibilityPopupCommand));
            grid.Children.Add(icon);

            return grid;
        });
    }

    private object FindResource(string key)
    {
        if (this.Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current?.Resources.TryGetValue(key, out value) == true)
            return value;
        return null;
    }
}
