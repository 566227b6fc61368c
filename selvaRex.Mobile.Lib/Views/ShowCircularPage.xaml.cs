/*
 * Loads the circular page's XAML-declared layout when the page is constructed.
 */
namespace selvaRex.Mobile.Lib.Views;

public partial class ShowCircularPage : ContentPage
{
    public ShowCircularPage()
    {
        InitializeComponent();
    }
}
