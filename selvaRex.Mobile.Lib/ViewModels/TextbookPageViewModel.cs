/*
 * Shows textbook entries for the selected child in two lists: weekly daily summaries, and
 * per-subject entries. The calendar sets the week through FilterDailyLoad, and a textbook change
 * event reloads the daily list. The per-subject list uses the selected subject and the unread and
 * not-done filters. Both loads write MessageEmptyVisible, so whichever runs last decides whether
 * the empty message shows.
 */
using ItemTappedEventArgs = Syncfusion.Maui.ListView.ItemTappedEventArgs;
using Syncfusion.Maui.ListView;

namespace selvaRex.Mobile.Lib.ViewModels;

public partial class TextbookPageViewModel : ChildTilesViewModel
{
    [ObservableProperty] private DateTime selectedDate = DateTime.Today;
    [ObservableProperty] private int selectedView;
    [ObservableProperty] private Subject selectedMatiere;
    [ObservableProperty] private bool unraedFilter;
    /// <summary>
    /// Set only by FiltreNonParafe. It is a plain field, so changing it raises no property change;
    /// FilterDatasource must be re-run to apply it.
    /// </summary>
    private bool notDoneFilter;
    /// <summary>
    /// Both ends stay default(DateTime) until FilterDailyLoad supplies a range, so the first
    /// LoadDaily during initialization queries that default range.
    /// </summary>
    private (DateTime start, DateTime end) week;

    public Color AccentColor => Helpers.Styles.StatusBarColorBrush.Color;
    public Color PrimaryLightColor => Colors.White;
    public ObservableCollection<TextbookDailySummary> DataSource { get; } = [];
    public ObservableCollection<Subject> MatieresDatasource { get; } = [];
    public ObservableCollection<TextbookMatiere> MTBDatasource { get; } = [];
    public ObservableCollection<ScheduleSubject> MyTimetable { get; } = [];

    public override async Task OnInitializedAsync()
    {
        Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.Textbook);
        // Paired with the unsubscribe in OnUnloaded; without it the session would keep calling
        // into this page after it unloads.
        Session.DataChanged += DataChanged;
        LoadChildren(FeatureEnum.Textbook);
        MatieresDatasource.AddRange(await Repositories.Textbook.GetAllMatieres());
        await LoadDaily();
    }

    protected override void OnUnloaded() => Session.DataChanged -= DataChanged;

    async void DataChanged(DataChangedArgs args)
    {
        if (args.Type == Models.MessageType.Textbook)
            await LoadDaily();
    }

    // The daily view lists the calendar's visible week.
    async Task LoadDaily()
    {
        // Clearing comes first, so with no selected child the list ends empty and the empty
        // message shows.
        DataSource.Clear();
        if (SelectedChild.HasValue)
            DataSource.AddRange(await Repositories.Textbook.GetWeeklySummary(Sub, SelectedChild.Value, week.start, week.end));
        MessageEmptyVisible = DataSource.Count == 0;
    }

    [RelayCommand]
    async Task SelectChild(TileInfo tile)
    {
        SelectChild(tile?.Id);
        await LoadDaily();
        // This runs after LoadDaily, so the empty-message flag ends up reflecting the per-subject
        // list.
        await FilterDatasource();
    }

    [RelayCommand]
    Task FilterDailyLoad((DateTime start, DateTime end) range)
    {
        week = range;
        return LoadDaily();
    }

    [RelayCommand]
    async Task FiltreNonParafe(object isOn)
    {
        // Only a boxed true turns the filter on; null, false or any non-bool value turns it off.
        notDoneFilter = isOn is true;
        await FilterDatasource();
    }

    [RelayCommand]
    async Task FilterDatasource()
    {
        MTBDatasource.Clear();
        // Example: with UnraedFilter on and notDoneFilter off, every unread entry is kept, done or
        // not. With both filters on, only unread entries that are not done remain.
        if (SelectedChild.HasValue && SelectedMatiere != null)
            MTBDatasource.AddRange((await Repositories.Textbook.GetAllTBByMatiere(Sub, SelectedChild.Value, SelectedMatiere.Code))
                .Where(x => (!UnraedFilter || x.Unread) && (!notDoneFilter || !x.Done)));
        MessageEmptyVisible = MTBDatasource.Count == 0;
    }

    [RelayCommand]
    Task ShowDetail(object item)
    {
        // Accepts either the entry itself or a Syncfusion tap event that carries it; anything else
        // does nothing.
        var tb = item as TextbookMatiere ?? (item as ItemTappedEventArgs)?.DataItem as TextbookMatiere;
        return tb == null ? Task.CompletedTask : Shell.Current.ShowPage<ShowTextbookPage>(tb.Id);
    }
}
