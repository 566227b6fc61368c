/*
 * Code-behind for a message compose page that hands the subject and body inputs to the view model
 * when shown and turns the combo box selection into the recipient string.
 */
using SelectionChangedEventArgs = Syncfusion.Maui.Inputs.SelectionChangedEventArgs;
using CommunityToolkit.Maui.Behaviors;
using selvaRex.Mobile.Lib.ViewModels;
using selvaRex.Mobile.Lib.Models;
using Syncfusion.Maui.Inputs;

namespace selvaRex.Mobile.Lib.Views;

public partial class NewMessagePage : ContentPage
{
    public NewMessagePage(NewMessagePageViewModel viewModel)
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        viewModel!.AddInputs(txtSubject, txtBody);
    }

    /// <summary>
    /// Read from BindingContext on each access, so it is null when the context is another type.
    /// </summary>
    NewMessagePageViewModel? viewModel => BindingContext as NewMessagePageViewModel;

    private void SfComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection != null && e.CurrentSelection.Count > 0)
        {
            // The recipient is Type followed by Value with no separator; a first item that is not
            // a MessageUser leaves it unchanged.
            if (e.CurrentSelection[0] is MessageUser itemSource)
                viewModel!.Recipient = $"{itemSource.Type}{itemSource.Value}";
        }
        else
        {
            // A null or empty selection clears the recipient.
            viewModel!.Recipient = null;
        }
    }
}
