/*
 * Photo album page view model: it only sets the title from the subscription's feature settings.
 */
namespace selvaRex.Mobile.Lib.ViewModels;

public partial class GalleryPageViewModel : AppViewModelBase
{
    public override async Task OnInitializedAsync()
    {
        Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.PhotoAlbum);
        await Task.CompletedTask;
    }
}
