/*
 * Sends links starting with "http" (so https too) from the WebView to the platform's default URI
 * handler instead of the page, showing a toast if that fails.
 */
using CommunityToolkit.Maui.Alerts;
using selvaRex.Mobile.Lib.Resources;
using selvaRex.Mobile.Lib.ViewModels;

namespace selvaRex.Mobile.Lib.Views;

public partial class ShowNewsPage : ContentPage
{
    public ShowNewsPage()
    {
        InitializeComponent();

    }
    private async void WebView_Navigating(object sender, WebNavigatingEventArgs e)
    {
        // If it's a link (http)
        if (e.Url.StartsWith("http"))
        {
            // Set before the first await, because the navigation decision is read once the handler
            // yields.
            e.Cancel = true;
            try
            {
                await Launcher.OpenAsync(new Uri(e.Url));
            }
            catch (Exception)
            {
                // Catches a malformed URL from the Uri constructor as well as a failed launch; 14
                // is the text size.
                await Toast.Make(AppResources.ErrorOccurred, CommunityToolkit.Maui.Core.ToastDuration.Long, 14).Show();
            }
        }
    }
}
