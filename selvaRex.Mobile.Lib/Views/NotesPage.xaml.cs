/*
 * Code-behind that reloads notes through the view model when the year, period, exam or child
 * selection changes. It records the last seen selection so repeated events with unchanged values
 * do nothing.
 */
using SelectionChangedEventArgs = Syncfusion.Maui.Inputs.SelectionChangedEventArgs;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.ViewModels;
using Syncfusion.Maui.Inputs;
namespace selvaRex.Mobile.Lib.Views;

public partial class NotesPage : ContentPage
{
    private string lastSelectedYear;
    private NoteParamItem lastSelectedExamen;
    private NoteParamItem lastSelectedPeriode;
    private Guid? lastSelectedStudent;

    public NotesPage()
    {
        InitializeComponent();
        // Group captions show only the group key.
        dg.GroupCaptionTextFormat = "{Key}";
    }
    private NotesPageViewModel viewModel => (NotesPageViewModel)BindingContext;

    private void SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignore selection events until the view model's isInitialized field is true.
        if (!this.viewModel.GetPrivateFieldValue<bool>("isInitialized")) return;

        // Skip when all four values match the previous pass, so duplicate events trigger no
        // reload.
        if (lastSelectedYear == viewModel.SelectedYear && lastSelectedPeriode == viewModel.SelectedPeriode &&
            lastSelectedExamen == viewModel.SelectedExamen && lastSelectedStudent == viewModel.SelectedChild) return;

        lastSelectedYear = viewModel.SelectedYear;
        lastSelectedPeriode = viewModel.SelectedPeriode!;
        lastSelectedExamen = viewModel.SelectedExamen!;
        lastSelectedStudent = viewModel.SelectedChild!;

        // A partial selection is still recorded but loads nothing, so the change that completes it
        // triggers the load.
        if (viewModel.SelectedYear is not null && viewModel.SelectedPeriode is not null && viewModel.SelectedExamen is not null && viewModel.SelectedChild is not null)
            viewModel.LoadSelected();
    }
}
