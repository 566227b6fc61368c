/*
 * Builds the page's controls and binds them to a new view model.
 */
using selvaRex.Mobile.Lib.ViewModels;

namespace selvaRex.Mobile.Lib.Views;

public partial class TeachersPage : ContentPage
{
    public TeachersPage()
    {
        InitializeComponent();
        // Each page instance gets its own view model, not a shared one.
        BindingContext = new TeachersPageViewModel();
    }
}
