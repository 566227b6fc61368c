/*
 * Builds the popup content for choosing children: a prompt above a 250-high scroll of the Childs
 * collection, rendered with the caller's item template. Also routes the hardware back button to
 * the view model's BackCommand.
 */
using selvaRex.Mobile.Lib.ViewModels;

namespace selvaRex.Mobile.Lib.Views;

public partial class NewMakeAppointmentPage : ContentPage
{
    private DataTemplate CreateChildsSelectionTemplate(DataTemplate childItemTemplate)
    {
        return new DataTemplate(() =>
        {
            var childsList = new VerticalStackLayout();
            childsList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding(nameof(NewMakeAppointmentPageViewModel.Childs)));
            BindableLayout.SetItemTemplate(childsList, childItemTemplate);

            var childsScroll = new ScrollView
            {
                HeightRequest = 250,
                Content = childsList
            };

            var layout = new VerticalStackLayout
            {
                Margin = new Thickness(10, 20),
                Spacing = 5
            };
            layout.Children.Add(new Label { Text = "Sélectionner les enfants concernés" });
            layout.Children.Add(childsScroll);

            return layout;
        });
    }

    protected override bool OnBackButtonPressed()
    {
        try
        {
            var viewModel = (NewMakeAppointmentPageViewModel)BindingContext;
            // The command is started without being awaited. Returning true marks the press as
            // handled, so the page does not go back by itself. A wrong BindingContext type or a
            // null command throws into the catch, and false lets default back handling run.
            viewModel.BackCommand.ExecuteAsync(null);

            return true;
        }
        catch
        {
            return false;
        }
    }
}
