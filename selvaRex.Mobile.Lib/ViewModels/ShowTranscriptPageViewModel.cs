/*
 * Shows one transcript, loaded by the Guid held in Param. On success it refreshes the
 * subscription's unread count for transcripts; on a null result it shows a localized error
 * instead.
 */
namespace selvaRex.Mobile.Lib.ViewModels;

public partial class ShowTranscriptPageViewModel : AppViewModelBase
{
    [ObservableProperty] private TranscriptModel model;

    public override async Task OnInitializedAsync()
    {
        Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.Transcripts);
        await Refresh();
    }

    [RelayCommand]
    async Task Refresh()
    {
        // Any Param that is not a Guid returns before any indicator is set, so the page is left as
        // it was.
        if (Param is not Guid id)
            return;
        await SetLoadingIndicator();
        Model = await Repositories.Transcripts.Get(id);
        if (Model == null)
            await SetErrorIndicator(Models.Language.Resources("ErrorOccurred")!.ToString());
        else
        {
            // This runs only after a non-null load, and the count is fetched after the Get call,
            // so the badge reflects the state after this load.
            Session.CurrentSubscription.UpdateUnread(FeatureEnum.Transcripts, await Repositories.Transcripts.UnreadCount(Session.CurrentSubscription.Id));
            await SetNoneIndicator();
        }
    }
}
