/*
 * Page code-behind that only loads its XAML layout.
 */
namespace selvaRex.Mobile.Lib.Views;

public partial class UpdateEventPage : ContentPage
{
	public UpdateEventPage()
	{
		InitializeComponent();
	}
}
