/*
 * Code-behind that only builds the circulars page's layout.
 */
namespace selvaRex.Mobile.Lib.Views;

public partial class CircularsPage : ContentPage
{
    public CircularsPage()
    {
        InitializeComponent();
    }
}
