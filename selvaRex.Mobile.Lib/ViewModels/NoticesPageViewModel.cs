/*
 * Notices page: lists the stored notices for the selected child, with a notice count on each child
 * tile. It reloads on notice data changes, and Refresh downloads new notices first.
 */
using Humanizer;
using selvaRex.Mobile.Lib.Resources;

namespace selvaRex.Mobile.Lib.ViewModels;

public partial class NoticesPageViewModel : ChildTilesViewModel
{
    public ObservableCollection<NoticeInfo> Datasource { get; } = [];

    public override async Task OnInitializedAsync()
    {
        Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.Notices);
        Session.DataChanged += DataChanged;
        var counts = await Repositories.Notices.GetCountByStudent(Sub);
        // Counts are loaded before the tiles because LoadChildren calls this subtitle function for
        // each child as it builds the tiles.
        LoadChildren(FeatureEnum.Notices, id => "notice".ToQuantity(counts.FirstOrDefault(x => x.student == id).count));
        await LoadNotices(SelectedChild);
    }

    protected override void OnUnloaded() => Session.DataChanged -= DataChanged;

    async void DataChanged(DataChangedArgs args)
    {
        if (args.Type == Models.MessageType.Notices)
            await LoadNotices(SelectedChild);
    }

    [RelayCommand]
    async Task LoadNotices(Guid? childId)
    {
        SelectChild(childId);
        Datasource.Clear();
        if (childId.HasValue)
            Datasource.AddRange(await Repositories.Notices.GetList(Sub, childId.Value));
        // Also true for a null child, since the list is only filled when an id is given.
        MessageEmptyVisible = Datasource.Count == 0;
    }

    [RelayCommand]
    async Task Refresh()
    {
        try
        {
            await SetLoadingIndicator(AppResources.Loading);
            var result = await Services.DataService.GetNotices(Sub);
            // The downloaded data is stored only for a successful, non-null result, but the list
            // is reloaded in either case.
            if (result?.Ok == true && result.Value != null)
                await Repositories.Notices.Update(Sub, result.Value);
            await LoadNotices(SelectedChild);
            await SetNoneIndicator();
        }
        catch (Exception)
        {
            await SetErrorIndicator(AppResources.ErrorOccurred);
        }
    }

    [RelayCommand]
    Task Show(NoticeInfo notice) => notice == null ? Task.CompletedTask : Shell.Current.ShowPage<ShowNoticePage>(notice.Code);
}
