/*
 * Shows the transcripts of the selected child, and for parent profiles a row of child tiles with
 * transcript counts. OnInitializedAsync finds the two named controls, subscribes to session status
 * changes and loads; OnUnloaded unsubscribes. Every change of SelectedChild reaches
 * UpdateSelection through the OnPropertyChanged override. UpdateSelection marks the matching tile
 * and writes Session.CurrentChildId, which is the value LoadTranscripts reads to fetch the list.
 */
using Humanizer;
using Syncfusion.Maui.ListView;
using ItemTappedEventArgs = Syncfusion.Maui.ListView.ItemTappedEventArgs;
namespace selvaRex.Mobile.Lib.ViewModels;

public partial class TranscriptsPageViewModel : AppViewModelBase
{
    [ObservableProperty]
    private bool isParent;

    [ObservableProperty]
    private Guid? selectedChild;

    [ObservableProperty]
    private string selectedChildName;

    public TranscriptsPageViewModel()
    {
        Datasource = new ObservableCollection<TranscriptInfo>();
        Children = new ObservableCollection<TileInfo>();
    }

    public ObservableCollection<TranscriptInfo> Datasource { get; }
    public ObservableCollection<TileInfo> Children { get; }

    private CollectionView childrenCollectionView;
    private SfListView lv;

    public override async Task OnInitializedAsync()
    {
        Title = Session.CurrentSubscription?.GetFeatureTitle(Models.FeatureEnum.Transcripts);
        childrenCollectionView = GetControleValue<CollectionView>("childrenCollectionView");
        lv = GetControleValue<SfListView>("lv");
        Session.StatusChanged += StatusChanged;
        await LoadData();
    }

    /// <summary>
    /// True reloads everything. False empties both lists, so the next load also rebuilds the tiles.
    /// </summary>
    async void StatusChanged(bool status)
    {
        if (status)
            await LoadData();
        else
        {
            Children.Clear();
            Datasource?.Clear();
        }
    }

    protected override void OnUnloaded()
    {
        Session.StatusChanged -= StatusChanged;
    }

    async Task LoadData()
    {
        try
        {
            // Collection and indicator updates must run on the main thread. Called from elsewhere,
            // the method queues itself there and returns at once, so the caller's await ends
            // before the data is loaded.
            if (!MainThread.IsMainThread)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await LoadData();
                });
                return;
            }

            await SetLoadingIndicator(Models.Language.Resources("Waiting")!.ToString());

            Datasource.Clear();
            if (Session.CurrentSubscription != null)
            {
                // Tiles are built only while the list is empty, so later reloads keep the existing
                // tiles and counts.
                if (!Children.Any())
                {
                    IsParent = Session.CurrentSubscription.Profile == Profile.Parent;
                    if (Session.CurrentSubscription.Profile == Profile.Parent)
                    {
                        var counts = await Repositories.Transcripts.GetCountByStudent(Session.CurrentSubscription.Id);
                        foreach (var child in Session.CurrentSubscription.GetChildren())
                        {
                            if (child.Features.Any(x => x.Enum == Models.FeatureEnum.Transcripts))
                            {
                                // counts pairs a child id with a transcript count, and a child
                                // without an entry gets 0. Humanizer turns 3 into "3 bulletins"
                                // and 1 into "1 bulletin".
                                var c = counts.Where(x => x.Item1 == child.Id)?.Select(x => x.Item2)?.SingleOrDefault() ?? 0;
                                Children.Add(new TileInfo(child, "bulletin".ToQuantity(c)));
                            }
                        }
                    }
                }

                // The generated setter raises a change only when the value differs, so
                // UpdateSelection runs only on an actual change.
                SelectedChild = Session.CurrentChildId;
                SelectedChildName = SelectedChild.HasValue ? Children.Where(x => x.Id == SelectedChild.Value)?.SingleOrDefault()?.Title : string.Empty;
                await LoadTranscripts();
            }

            await SetNoneIndicator();
        }
        catch (Exception exp)
        {
            _ = exp.Message;
            Debugger.Break();
            await SetErrorIndicator(Models.Language.Resources("ErrorOccurred")!.ToString());
        }
    }

    async Task LoadTranscripts()
    {
        Datasource.Clear();

        if (Session.CurrentSubscription != null)
        {
            if (Session.CurrentChildId.HasValue)
            {
                Datasource.AddRange(await Repositories.Transcripts.GetList(Session.CurrentSubscription.Id, Session.CurrentChildId.Value));
            }
        }
    }

    void UpdateSelection()
    {
        // Only the tile whose id equals SelectedChild is marked. If none matches,
        // Session.CurrentChildId keeps its old value.
        foreach ((var item, var index) in Children.Select((item, index) => (item, index)))
        {
            var s = object.Equals(item.Id, SelectedChild);
            if (s)
            {
                Session.CurrentChildId = item.Id;
                // On the first run a tile at index 0 is already in view, so scrolling is skipped.
                // Later runs always scroll the selected tile into view.
                if (!start || index != 0)
                    childrenCollectionView.ScrollTo(index, -1, position: ScrollToPosition.MakeVisible);
            }
            item.IsSelected = s;
        }

        start = false;
    }

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (e.PropertyName == nameof(SelectedChild))
        {
            UpdateSelection();
        }
    }

    /// <summary>
    /// Setting SelectedChild first matters: through UpdateSelection it stores the id in
    /// Session.CurrentChildId, which the parameterless overload then reads. A null id clears the
    /// name and returns without touching the list.
    /// </summary>
    [RelayCommand]
    async Task LoadTranscripts(Guid? childId)
    {
        SelectedChild = childId;
        if (!childId.HasValue)
        {
            SelectedChildName = null;
            return;
        }

        try
        {
            SelectedChildName = SelectedChild.HasValue ? Children.Where(x => x.Id == SelectedChild.Value)?.SingleOrDefault()?.Title : string.Empty;
            await SetLoadingIndicator(Models.Language.Resources("Waiting")!.ToString());
            await LoadTranscripts();
            await SetNoneIndicator();
        }
        catch (Exception exp)
        {
            _ = exp.Message;
            Debugger.Break();
            await SetErrorIndicator(Models.Language.Resources("ErrorOccurred")!.ToString());
        }
    }

    /// <summary>
    /// Cleared by the first UpdateSelection and used only to skip that run's scroll.
    /// </summary>
    bool start = true;

    /// <summary>
    /// Clears the unread flag and refreshes the list view's data source so the row redraws as read.
    /// It then opens ShowTranscriptPage with the transcript id. A tap without a data item does
    /// nothing.
    /// </summary>
    [RelayCommand]
    public async Task Show(ItemTappedEventArgs args)
    {
        if (args.DataItem != null)
        {
            var t = args.DataItem as TranscriptInfo;
            if (t.Unread)
            {
                t.Unread = false;
                lv.DataSource.Refresh();
            }

            await Shell.Current.ShowPage<ShowTranscriptPage>(t.Id);
        }
    }
}
