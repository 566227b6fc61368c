/*
 * Shell page that builds its view model from the service container and MenuContainer, forwards
 * appearing and disappearing to it, and opens the page type carried by a tapped item.
 */
using CommunityToolkit.Maui.Behaviors;

using Nexsoft.Mobile.Framework.UI;

using Syncfusion.Maui.Core;

using selvaRex.Mobile.Lib.ViewModels;

namespace selvaRex.Mobile.Lib.Views;

public partial class AppShell : Microsoft.Maui.Controls.Shell
{
    readonly AppShellViewModel viewModel;
    public AppShell(IServiceContainer sp)
    {
        InitializeComponent();
        BindingContext = viewModel = new AppShellViewModel(sp, MenuContainer);
    }

    protected override async void OnAppearing()
    {
        await viewModel.OnInitializedAsync();
    }

    protected override void OnDisappearing()
    {
        viewModel.OnUnloaded();
    }

    private async void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        Shell.Current.FlyoutIsPresented = false;

        // A parameter that is not a Type yields null, so the tap only closes the flyout.
        var page = e.Parameter as Type;
        if (page != null)
        {
            await Shell.Current.ShowPage(page, false);
        }
    }
}
