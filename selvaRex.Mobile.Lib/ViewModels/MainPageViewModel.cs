/*
 * Shows the current subscription and opens the app's features. On initialisation and on every
 * session status change, CurrentSubscription is copied from the session; the status handler is
 * removed on unload. Logging out ends the session and shows the public page. A feature either
 * resolves to a link opened outside the app or maps to a page shown in the shell.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Resources;
using selvaRex.Mobile.Lib.Views;

namespace selvaRex.Mobile.Lib.ViewModels
{
    public partial class MainPageViewModel : AppViewModelBase
    {
        [ObservableProperty]
        private Subscription currentSubscription;

        [ObservableProperty]
        private bool isDownloadProgress;

        [ObservableProperty]
        private string downloadInfo;

        [ObservableProperty]
        private int downloadProgressValue;

        public MainPageViewModel()
        {
        }

        public override async Task OnInitializedAsync()
        {
            CurrentSubscription = Session.CurrentSubscription;

            Session.StatusChanged += StatusChanged;

        }

        /// <summary>
        /// The subscription is refreshed regardless of the status value, so a logout also shows the
        /// session's new state.
        /// </summary>
        private void StatusChanged(bool status)
        {
            CurrentSubscription = Session.CurrentSubscription;
        }

        protected override void OnUnloaded()
        {
            Session.StatusChanged -= StatusChanged;
        }

        [RelayCommand]
        private async Task LogOut()
        {
            Session.Logout();
            await Shell.Current.ShowPage<PublicPage>(true);
        }

        [RelayCommand]
        private async Task OpenFeature(FeatureEnum feature)
        {
            if (feature.IsLink())
            {
                var link = await feature.GetLink(Repositories.Params);

                // Only links starting with "http" (which includes https) are launched; anything
                // else is silently ignored.
                if (!string.IsNullOrEmpty(link) && link.StartsWith("http"))
                {
                    try
                    {
                        await Launcher.Default.OpenAsync(link);
                    }
                    catch (Exception) 
                    {
                        await Toast.Make(AppResources.ErrorOccurred, ToastDuration.Short, 14).Show();
                    }
                }
            }
            else
            {
                var page = feature.Page();
                // A feature with no mapped page does nothing.
                if (page != null)
                    await Shell.Current.ShowPage(page.PageType, false);
            }
        }
    }
}
