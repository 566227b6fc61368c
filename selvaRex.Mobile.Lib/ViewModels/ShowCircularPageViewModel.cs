/*
 * Loads one circular for the current subscription, using the page parameter as its integer id, and
 * refreshes the subscription's unread circular count once the item is found. Initialization sets
 * the title and then loads, Refresh reruns the same load, and the indicator calls report loading,
 * not found, offline or done.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Resources;
using Nexsoft.Mobile.Framework.Exceptions;
using System.Diagnostics.CodeAnalysis;

namespace selvaRex.Mobile.Lib.ViewModels
{
    public partial class ShowCircularPageViewModel : AppViewModelBase
    {
        public override async Task OnInitializedAsync()
        {
            Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.Circulars);
            await Load();
        }

        private async Task Load()
        {
            // Nothing loads and no indicator changes when there is no subscription or the
            // parameter does not parse as an integer, such as a Guid string.
            if (Session.CurrentSubscription != null && int.TryParse(Param.ToString(), out int subId))
            {
                try
                {
                    await SetLoadingIndicator();
                    Model = await Repositories.Circular.Get(Session.CurrentSubscription.Id, subId);
                    if (Model == null)
                    {
                        await SetErrorIndicator("Élément actuellement indisponible");
                    }
                    else
                    {
                        // The unread count is read only after Get has returned an item, never when
                        // the circular is missing.
                        Session.CurrentSubscription.UpdateUnread(FeatureEnum.Circulars, await Repositories.Circular.UnreadsCount(Session.CurrentSubscription.Id));
                        await SetNoneIndicator();
                    }
                }
                catch (InternetConnectionException)
                {
                    await SetInternetNotAvailableIndicators();
                }
                catch (Exception)
                {
                    // Any other failure clears the indicator instead of showing an error.
                    await SetNoneIndicator();
                }
            }
        }

        [ObservableProperty]
        private CircularModel model;

        [RelayCommand]
        private async Task ShareDocument()
        {

        }

        [RelayCommand]
        private async Task Refresh()
        {
            await Load();
        }
    }
}
