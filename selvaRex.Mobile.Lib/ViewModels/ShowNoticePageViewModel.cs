/*
 * Loads one notice, using a numeric id taken from the page parameter, and shows it under the
 * subscription's title for the notices feature. If the loaded notice is flagged unread, the
 * subscription's unread notice count is fetched again. The notice text can be shared.
 */
namespace selvaRex.Mobile.Lib.ViewModels
{
    public partial class ShowNoticePageViewModel : AppViewModelBase
    {
        [ObservableProperty] private NoticeInfo? model = null;
        public override async Task OnInitializedAsync()
        {
            Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.Notices);

            // The id is the last dot-separated segment of the parameter's text. For example,
            // "notice.42" yields 42. If parsing fails, Model stays null and nothing is loaded.
            if (int.TryParse(Param.ToString().Split('.')[^1], out var id))
            {
                Model = await Repositories.Notices.Get(id);
                if (Model != null && Model.Unread)
                {
                    Session.CurrentSubscription.UpdateUnread(FeatureEnum.Notices, await Repositories.Notices.UnreadCount(Session.CurrentSubscription.Id));
                }
            }
        }
                
        [RelayCommand]
        private async Task ShareDocument()
        {
            // Sharing needs a loaded notice with non-empty content. The category name is used as
            // the share title.
            if (Model is not null && Model.Content.IsNotNullOrEmpty())
            {
                await Share.Default.RequestAsync(new ShareTextRequest(Model.Content, Model.Category.Name.ToString()));                
            }
        }
    }
}
