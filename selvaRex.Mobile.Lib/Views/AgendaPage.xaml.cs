/*
 * Code-behind that only builds the agenda page's layout.
 */
namespace selvaRex.Mobile.Lib.Views;

public partial class AgendaPage : ContentPage
{
    public AgendaPage()
    {
        InitializeComponent();
    }
}
