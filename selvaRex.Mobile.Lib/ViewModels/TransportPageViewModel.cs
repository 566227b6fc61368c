/*
 * Sets the title from the subscription's transport feature title, or null when there is no
 * subscription.
 */
using selvaRex.Mobile.Lib.Models;

namespace selvaRex.Mobile.Lib.ViewModels;

public class TransportPageViewModel : AppViewModelBase
{
    public override async Task OnInitializedAsync()
    {
        Title = Session.CurrentSubscription?.GetFeatureTitle(Models.FeatureEnum.Transport);
    }
}
