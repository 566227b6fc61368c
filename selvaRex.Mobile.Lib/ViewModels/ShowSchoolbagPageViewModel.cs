/*
 * Loads one schoolbag item for display and opens its attachments. Links go to the system launcher,
 * and files open in the app's viewer.
 */
namespace selvaRex.Mobile.Lib.ViewModels;

public partial class ShowSchoolbagPageViewModel : AppViewModelBase
{
    [ObservableProperty] private SchoolbagModel model;

    // Set by ShowPage: Param (the item id, from the list) or UId and StudentId (from a notification).
    public Guid? UId { get; set; }
    public Guid? StudentId { get; set; }

    public override async Task OnInitializedAsync()
    {
        Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.Schoolbag);
        // A Guid Param looks the item up by its own id. Any other Param uses the subscription,
        // StudentId and UId given by the caller.
        Model = Param is Guid id
            ? await Repositories.Schoolbag.Get(id)
            : await Repositories.Schoolbag.Get(Session.CurrentSubscription.Id, StudentId.GetValueOrDefault(), UId.GetValueOrDefault());
    }

    [RelayCommand]
    async Task OpenAttachment(SchoolbagDocumentInfo doc)
    {
        if (doc == null)
            return;
        // Link attachments open outside the app. Others are pushed as a file viewer page for the
        // stored path.
        if (doc.IsLink)
            await Launcher.Default.OpenAsync(doc.Link);
        else
            await Shell.Current.Navigation.PushAsync(new FileViewerPage(doc.Path, doc.Name, doc.ContentType));
    }
}
