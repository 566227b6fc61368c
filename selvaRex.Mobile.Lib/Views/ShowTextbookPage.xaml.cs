/*
 * Loads the textbook page's XAML-declared layout when the page is constructed.
 */
namespace selvaRex.Mobile.Lib.Views;

public partial class ShowTextbookPage : ContentPage
{
    public ShowTextbookPage()
    {
        InitializeComponent();
    }
}
