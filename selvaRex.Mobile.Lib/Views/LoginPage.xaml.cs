/*
 * Cancels every navigation the web view attempts and passes the target URL to
 * LauncherHelper.Launch on a thread-pool task instead.
 */
using selvaRex.Mobile.Lib.Helpers;
using Syncfusion.Maui.DataForm;

namespace selvaRex.Mobile.Lib.Views;

public partial class LoginPage
{
    public LoginPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
    }

    private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
    {
        e.Cancel = true;
        Task.Run(() => { LauncherHelper.Launch(e.Url); });
    }
}
