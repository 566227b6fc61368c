/*
 * About page: shows the app version string under a fixed title.
 */
namespace selvaRex.Mobile.Lib.ViewModels;

public partial class InfoPageViewModel : AppViewModelBase
{
    public string AppVersion => AppInfo.Current.VersionString;

    public override async Task OnInitializedAsync()
    {
        Title = Resources.AppResources.About;
        await Task.CompletedTask;
    }
}
