/*
 * Sets the page title from the current subscription's Canteen feature title, or null without a
 * subscription.
 */
namespace selvaRex.Mobile.Lib.ViewModels;

public class CanteenPageViewModel : AppViewModelBase
{
    public CanteenPageViewModel()
    {
    }

    public override void OnInitialized()
    {
        Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.Canteen);
    }
}
