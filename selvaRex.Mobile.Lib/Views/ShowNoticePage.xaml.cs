/*
 * A MAUI page whose controls are loaded from its paired XAML markup.
 */
using selvaRex.Mobile.Lib.ViewModels;

namespace selvaRex.Mobile.Lib.Views;

public partial class ShowNoticePage : ContentPage
{
	public ShowNoticePage(ShowNoticePageViewModel viewModel)
	{
		InitializeComponent();
    }
}
