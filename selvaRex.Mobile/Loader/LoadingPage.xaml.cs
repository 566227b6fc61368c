/*
 * Binds the page to the injected view model, replaces its version text, and starts the busy
 * loading message.
 */
using CommunityToolkit.Maui.Views;

namespace selvaRex.Mobile.Loader;

public partial class LoadingPage : ContentPage
{
	public LoadingPage(LoadingPageViewModel viewModel)
	{		
		InitializeComponent();
		BindingContext = viewModel;
        viewModel.AppVersion = LibLoader.GetAppVersion().ToString();
		viewModel.SetLoadingIndicator("Chargement en cours");
	}
}
