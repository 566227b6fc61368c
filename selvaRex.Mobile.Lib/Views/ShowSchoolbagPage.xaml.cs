/*
 * Loads the schoolbag page's XAML-declared layout when the page is constructed.
 */
namespace selvaRex.Mobile.Lib.Views;

public partial class ShowSchoolbagPage : ContentPage
{
    public ShowSchoolbagPage()
    {
        InitializeComponent();
    }
}
