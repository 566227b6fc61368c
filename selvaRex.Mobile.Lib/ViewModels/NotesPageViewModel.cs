/*
 * Grades page. Choosing a child loads that child's years, then the periods of the chosen year,
 * then the exams of the chosen period, then the grade list. At each level the last item is
 * selected, and the next level is loaded from that choice. Session data-change events and Refresh
 * both restart this cascade from the selected child.
 */
using selvaRex.Mobile.Lib.Resources;

namespace selvaRex.Mobile.Lib.ViewModels;

public partial class NotesPageViewModel : ChildTilesViewModel
{
    [ObservableProperty] private string selectedYear;
    [ObservableProperty] private NoteParamItem selectedPeriode;
    [ObservableProperty] private NoteParamItem selectedExamen;

    public ObservableCollection<string> Years { get; } = [];
    public ObservableCollection<NoteParamItem> Periodes { get; } = [];
    public ObservableCollection<NoteParamItem> Examens { get; } = [];
    public ObservableCollection<NoteControle> NoteControles { get; } = [];

    public override async Task OnInitializedAsync()
    {
        Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.Notes);
        Session.DataChanged += DataChanged;
        LoadChildren(FeatureEnum.Notes);
        await LoadNotes(SelectedChild);
    }

    protected override void OnUnloaded() => Session.DataChanged -= DataChanged;

    async void DataChanged(DataChangedArgs args)
    {
        if (args.Type == Models.MessageType.Notes)
            await LoadNotes(SelectedChild);
    }

    [RelayCommand]
    async Task LoadNotes(Guid? childId)
    {
        SelectChild(childId);
        Years.Clear();
        if (childId.HasValue)
            Years.AddRange(await Repositories.Notes.GetYears(Sub, childId.Value));
        // LastOrDefault picks the last year the repository returns, and null when there are none,
        // which stops the levels below.
        SelectedYear = Years.LastOrDefault();
        await LoadPeriodes();
    }

    async Task LoadPeriodes()
    {
        Periodes.Clear();
        if (SelectedChild.HasValue && SelectedYear != null)
            Periodes.AddRange(await Repositories.Notes.GetPeriodes(Sub, SelectedChild.Value, SelectedYear));
        SelectedPeriode = Periodes.LastOrDefault();
        await LoadExamens();
    }

    async Task LoadExamens()
    {
        Examens.Clear();
        // Each level checks all of the choices above it, so a missing period or year leaves this
        // list and the grade list empty.
        if (SelectedChild.HasValue && SelectedYear != null && SelectedPeriode != null)
            Examens.AddRange(await Repositories.Notes.GetExamens(Sub, SelectedChild.Value, SelectedYear, SelectedPeriode.Code));
        SelectedExamen = Examens.LastOrDefault();
        LoadSelected();
    }

    /// <summary>
    /// The whole chain of selections must be set. Otherwise the list stays empty and
    /// MessageEmptyVisible becomes true.
    /// </summary>
    public async void LoadSelected()
    {
        NoteControles.Clear();
        if (SelectedChild.HasValue && SelectedYear != null && SelectedPeriode != null && SelectedExamen != null)
            NoteControles.AddRange(await Repositories.Notes.GetList(Sub, SelectedChild.Value, SelectedYear, SelectedPeriode.Code, SelectedExamen.Code));
        MessageEmptyVisible = NoteControles.Count == 0;
    }

    [RelayCommand]
    async Task Refresh()
    {
        try
        {
            await SetLoadingIndicator(AppResources.Loading);
            var result = await Services.DataService.GetNotes(Sub);
            // The result is keyed by student, and each student's grades are saved in a separate
            // update call before the reload.
            if (result?.Ok == true && result.Value != null)
                foreach (var student in result.Value)
                    await Repositories.Notes.Update(Sub, student.Key, student.Value, null);
            await LoadNotes(SelectedChild);
            await SetNoneIndicator();
        }
        catch (Exception)
        {
            await SetErrorIndicator(AppResources.ErrorOccurred);
        }
    }
}
