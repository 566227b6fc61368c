/*
 * Hands tapped attachments to the bound view model for download, and opens web view links outside
 * the page.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;

namespace selvaRex.Mobile.Lib.Views;

public partial class ShowOutboxMessagePage
{
    /// <summary>
    /// Null unless the binding context is that view model type.
    /// </summary>
    private ViewModels.ShowOutboxMessagePageViewModel viewModel => BindingContext as ViewModels.ShowOutboxMessagePageViewModel;

    public ShowOutboxMessagePage()
	{
        InitializeComponent();
    }

    private async void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        await viewModel.DownloadFile(e.Parameter as Models.MessageAttachmentInfo);
    }

    private async void WebView_Navigating(object sender, WebNavigatingEventArgs e)
    {
        // Matches both http and https; other schemes keep loading in the web view.
        if (e.Url.StartsWith("http"))
        {
            // Set before the first await, while the navigation can still be stopped.
            e.Cancel = true;
            try
            {
                await Launcher.Default.OpenAsync(e.Url);
            }
            catch (Exception)
            {
                await Toast.Make(Lib.Resources.AppResources.ErrorOccurred, ToastDuration.Long).Show();
            }
        }
    }
}
