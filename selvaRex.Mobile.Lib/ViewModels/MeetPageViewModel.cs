/*
 * Sets the page title to the current subscription's Meet feature title, or null without a
 * subscription.
 */
using selvaRex.Mobile.Lib.Models;

namespace selvaRex.Mobile.Lib.ViewModels
{
    public partial class MeetPageViewModel : AppViewModelBase
    {
        public override async Task OnInitializedAsync()
        {
            Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.Meet);
        }
    }
}
