/*
 * Code-behind page whose constructor only builds its XAML-defined layout.
 */
using selvaRex.Mobile.Lib.ViewModels;


namespace selvaRex.Mobile.Lib.Views;
public partial class NewAccountPage : ContentPage
{
	public NewAccountPage()
	{
		// Named XAML elements stay unset until this call runs.
		InitializeComponent();
	}
}
