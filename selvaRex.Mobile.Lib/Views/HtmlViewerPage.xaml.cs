/*
 * Handles navigation for two web views: the remote one sets the view model's busy flag while
 * loading and retargets links to itself, and the local one sends http links to the system
 * launcher. BindingContext must be a ViewModelBase.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using selvaRex.Mobile.Lib.Resources;
using Nexsoft.Mobile.Framework.MVVM;

namespace selvaRex.Mobile.Lib.Views;

public partial class HtmlViewerPage : ContentPage
{
    public HtmlViewerPage()
    {
        InitializeComponent();
    }

    private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
    {
        // Sets every anchor's target to _self so links stay in this view; the script is not
        // awaited.
        remoteWebView.EvaluateJavaScriptAsync(@"(function() {
            var links = document.getElementsByTagName('a');
            for (var i = 0; i < links.length; i++)
            {
                links[i].setAttribute('target', '_self');
            }
        })()");
        ((ViewModelBase)BindingContext).IsBusy = false;
    }

    private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
    {
        ((ViewModelBase)BindingContext).IsBusy = true;
    }

    private async void LocalWebView_Navigating(object sender, WebNavigatingEventArgs e)
    {
        // This check also matches https.
        if (e.Url.StartsWith("http"))
        {
            // This is set before the await, because the handler returns to the event raiser at its
            // first await.
            e.Cancel = true;
            try
            {
                await Launcher.Default.OpenAsync(e.Url);
            }
            catch (Exception)
            {
                await Toast.Make(AppResources.ErrorOccurred, ToastDuration.Long).Show(default);
            }
        }
    }
}
