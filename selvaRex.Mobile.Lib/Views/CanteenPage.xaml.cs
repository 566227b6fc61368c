/*
 * Code-behind that only builds the canteen page's layout.
 */
namespace selvaRex.Mobile.Lib.Views;

public partial class CanteenPage : ContentPage
{
    public CanteenPage()
    {
        InitializeComponent();
    }
}
