/*
 * Schoolbag page: shows a per-subject summary of documents for the selected child and opens a
 * subject page when a summary is tapped. It reloads on schoolbag data changes.
 */
using Humanizer;

namespace selvaRex.Mobile.Lib.ViewModels;

public partial class SchoolbagPageViewModel : ChildTilesViewModel
{
    public ObservableCollection<SchoolbagSummary> DataSource { get; } = [];

    public override async Task OnInitializedAsync()
    {
        Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.Schoolbag);
        Session.DataChanged += DataChanged;
        var counts = await Repositories.Schoolbag.GetCountByStudent(Sub);
        LoadChildren(FeatureEnum.Schoolbag, id => "document".ToQuantity(counts.FirstOrDefault(x => x.student == id).count));
        await LoadDataChild(SelectedChild);
    }

    protected override void OnUnloaded() => Session.DataChanged -= DataChanged;

    async void DataChanged(DataChangedArgs args)
    {
        if (args.Type == Models.MessageType.Schoolbag)
            await LoadDataChild(SelectedChild);
    }

    [RelayCommand]
    async Task LoadDataChild(Guid? childId)
    {
        SelectChild(childId);
        DataSource.Clear();
        if (childId.HasValue)
            DataSource.AddRange(await Repositories.Schoolbag.GetSummaries(Sub, childId.Value));
        // The empty message is shown when the child has no summaries or no child is selected.
        MessageEmptyVisible = DataSource.Count == 0;
    }

    [RelayCommand]
    Task ShowMatiere(SchoolbagSummary summary)
    {
        // Falls back to the subscription's own student when no tile is selected, so the subject
        // page always gets a student object, not just an id.
        var student = Session.CurrentSubscription.GetChildren().FirstOrDefault(c => c.Id == SelectedChild) ?? Session.CurrentSubscription.Student;
        return summary == null ? Task.CompletedTask
            : Shell.Current.ShowPage<SchoolbagMatierePage>(QueryParams.Set("Matiere", summary.Matiere).Add("Student", student));
    }
}
