/*
 * Page code-behind that only loads its XAML layout.
 */
using selvaRex.Mobile.Lib.ViewModels;

namespace selvaRex.Mobile.Lib.Views;

public partial class TransportPage : ContentPage
{
	public TransportPage()
	{
		InitializeComponent();
    }
}
