/*
 * Info page whose web view never navigates in place: each requested URL goes to LauncherHelper,
 * and a tap opens a fixed address through the system launcher.
 */
using selvaRex.Mobile.Lib.Helpers;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace selvaRex.Mobile.Lib.Views;

public partial class InfoPage : ContentPage
{
    public InfoPage()
    {
        this.InitializeComponent();
    }

    private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
    {
        // Cancelling keeps the web view on its current content.
        e.Cancel = true;
        LauncherHelper.Launch(e.Url);
    }

    private async void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        await Launcher.Default.OpenAsync("https://vendor.example");
    }
}
