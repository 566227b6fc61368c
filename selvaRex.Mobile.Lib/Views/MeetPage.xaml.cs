/*
 * Code-behind that only loads the page's XAML-defined layout through InitializeComponent.
 */
namespace selvaRex.Mobile.Lib.Views;

public partial class MeetPage : ContentPage
{
    public MeetPage()
    {
        InitializeComponent();
    }
}
