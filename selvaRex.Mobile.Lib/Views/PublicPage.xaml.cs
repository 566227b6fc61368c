/*
 * Creates the public page, takes its view model from the service container and sets it as
 * BindingContext. It then pushes the page into the view model, and for AppViewModelBase view
 * models also the session, service and repository factories, into private properties by name. Each
 * appearance awaits the view model's initialization, and each navigation to the page moves on to
 * MainPage when the view model reports it is authenticated.
 */
using selvaRex.Mobile.Lib.Repositories;
using selvaRex.Mobile.Lib.Services;
using selvaRex.Mobile.Lib.ViewModels;

namespace selvaRex.Mobile.Lib.Views;


public partial class PublicPage : ContentPage
{
    public PublicPage()
    {
        InitializeComponent();

        var vm = LibImpl.ServiceContainer.GetService<PublicPageViewModel>();

        BindingContext = vm;

        vm.SetPrivatePropertyValue("Page", this);

        if (vm is AppViewModelBase viewModel)
        {
            viewModel.SetPrivatePropertyValue("Session", LibImpl.ServiceContainer.GetService<Session>());
            viewModel.SetPrivatePropertyValue("Services", LibImpl.ServiceContainer.GetService<ServicesFactory>());
            viewModel.SetPrivatePropertyValue("Repositories", LibImpl.ServiceContainer.GetService<RepositoriesFactory>());
        }

    }

    protected override async void OnAppearing()
    {
        await viewModel.OnInitializedAsync();

        base.OnAppearing();

    }

    private static object LoadSubscriptionTemplate()
    {
        var ship = new ViewControls.Common.Ship();
        ship.SetBinding(ViewControls.Common.Ship.TitleProperty, "Name");
        ship.SetBinding(ViewControls.Common.Ship.KeyProperty, "Id");
        ship.SetBinding(ViewControls.Common.Ship.CommandProperty, new Binding("OpenSubscriptionCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PublicPageViewModel))));
        return ship;
    }

    /// <summary>
    /// This yields null when BindingContext is not a PublicPageViewModel; the ! only quiets the
    /// nullable warning.
    /// </summary>
    private PublicPageViewModel viewModel => (BindingContext as PublicPageViewModel)!;

    /// <summary>
    /// Returning true consumes the hardware back button, so pressing it does not leave this page.
    /// </summary>
    protected override bool OnBackButtonPressed() => true;

	protected override async void OnNavigatedTo(NavigatedToEventArgs args)
	{
		base.OnNavigatedTo(args);
		if(viewModel.Authenticated())
		{
		  await Shell.Current.ShowPage<MainPage>(false);
		}
	}
}
