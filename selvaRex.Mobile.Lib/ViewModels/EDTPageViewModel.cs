/*
 * Timetable page: reads lessons for the selected child, or for the subscription's own student,
 * from the local repository and groups them into days. It reloads when the session reports
 * timetable data changes, and Refresh downloads new data before reloading.
 */
using Humanizer;
using selvaRex.Mobile.Lib.Resources;

namespace selvaRex.Mobile.Lib.ViewModels;

public partial class EDTPageViewModel : ChildTilesViewModel
{
    public ObservableCollection<DayEDT> Days { get; } = [];

    public override async Task OnInitializedAsync()
    {
        Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.EDT);
        Session.DataChanged += DataChanged;
        // The counts are fetched first because LoadChildren calls the subtitle function while it
        // builds each tile.
        var counts = await Repositories.EDT.GetCountMatieresByStudent(Sub);
        LoadChildren(FeatureEnum.EDT, id => "matière".ToQuantity(counts.FirstOrDefault(x => x.student == id).count));
        await LoadEDT();
    }

    /// <summary>
    /// Removes the handler added in OnInitializedAsync, so a page that has left no longer reloads
    /// on session events.
    /// </summary>
    protected override void OnUnloaded() => Session.DataChanged -= DataChanged;

    async void DataChanged(DataChangedArgs args)
    {
        if (args.Type == Models.MessageType.EDT)
            await LoadEDT();
    }

    [RelayCommand]
    async Task LoadEDT(Guid? childId)
    {
        SelectChild(childId);
        await LoadEDT();
    }

    /// <summary>
    /// Falls back to the subscription's Student when no child tile matches, for example for a
    /// non-parent profile.
    /// </summary>
    public async Task LoadEDT()
    {
        Days.Clear();
        var child = Session.CurrentSubscription.GetChildren().FirstOrDefault(c => c.Id == SelectedChild) ?? Session.CurrentSubscription.Student;
        if (child == null)
            return;
        var list = (await Repositories.EDT.GetList(Sub, child.Id, child.Classe)).ToList();
        // Day 1 is the week's first day, so a lesson with Day 3 is labelled with the weekday name
        // of start plus two days. Lessons inside a day are sorted by start time, and a colour that
        // cannot be parsed becomes SteelBlue.
        var start = DateTime.Today.StartOfWeek();
        foreach (var day in list.Select(a => a.Day).Distinct().Order())
            Days.Add(new DayEDT(new DayModel(day, start.AddDays(day - 1).ToString("dddd")),
                list.Where(a => a.Day == day).OrderBy(a => a.StartTime)
                    .Select(a => new DayAppointment($"{a.StartTime:HH:mm}-{a.EndTime:HH:mm} {a.Matiere} {a.ClassRoom}",
                        new SolidColorBrush(Color.TryParse(a.Color, out var c) ? c : Colors.SteelBlue), Colors.White)).ToList()));
    }

    /// <summary>
    /// Reloads from the local store even when the download fails or returns nothing. Only an
    /// exception shows the error indicator.
    /// </summary>
    [RelayCommand]
    async Task Refresh()
    {
        try
        {
            await SetLoadingIndicator(AppResources.Loading);
            var result = await Services.DataService.GetEDT(Sub);
            if (result?.Ok == true && result.Value != null)
                await Repositories.EDT.Update(Sub, result.Value);
            await LoadEDT();
            await SetNoneIndicator();
        }
        catch (Exception)
        {
            await SetErrorIndicator(AppResources.ErrorOccurred);
        }
    }
}
