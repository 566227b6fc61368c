/*
 * Builds a MAUI content page whose layout comes from XAML.
 */
namespace selvaRex.Mobile.Lib.Views;

public partial class PublicPage : ContentPage
{
	public PublicPage()
	{
		// Creates the controls declared in the page's XAML.
		this.InitializeComponent();
	}
}
