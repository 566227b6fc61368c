/*
 * Code-behind that hands tapped web links to the system launcher, with a toast if launching
 * throws, and passes tapped attachments to the bound view model for download.
 */
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.ViewModels;
using static Microsoft.Maui.ApplicationModel.Permissions;
using selvaRex.Mobile.Lib.Resources;
using CommunityToolkit.Maui.Alerts;

namespace selvaRex.Mobile.Lib.Views;

public partial class ShowMessagePage : ContentPage
{
	public ShowMessagePage()
	{
		InitializeComponent();
	}

    private async void WebView_Navigating(object sender, WebNavigatingEventArgs e)
    {
        if(e.Url.StartsWith("http"))
        {
            // Cancelling stops the embedded web view from loading the link, and other URLs still
            // load inside it.
            e.Cancel = true;
            try
            {
                await Launcher.Default.OpenAsync(e.Url);
            }
            catch (Exception)
            {
                await Toast.Make(AppResources.ErrorOccurred, CommunityToolkit.Maui.Core.ToastDuration.Long, 14).Show();
            }
        }
    }

    /// <summary>
    /// The as cast yields null when the binding context is another type.
    /// </summary>
    private ShowMessagePageViewModel viewModel => BindingContext as ShowMessagePageViewModel;

    private async void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
		// A tap parameter that is not a MessageAttachmentInfo arrives as null.
		await viewModel.DownloadFile(e.Parameter as MessageAttachmentInfo);
    }
}
