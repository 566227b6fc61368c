using selvaRex.Mobile.Lib.ViewModels;
using selvaRex.Mobile.Resources.Strings;

namespace selvaRex.Mobile.Lib.Views;

public partial class NoticesPage : ContentPage
{
    public NoticesPage(NoticesPageViewModel viewModel)
    {
        InitializeComponent();

        _viewModel = viewModel;
        BindingContext = _viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        if (_viewModel.IsBusy)
        {
            if (_viewModel is null || !_viewModel.RefreshCommand.CanExecute(null))
            {
                return;
            }

            _viewModel.RefreshCommand.Execute(null);

            return;
        }

        if (_viewModel.Datasource.Count == 0 && !_viewModel.IsBusy)
        {
            _viewModel.IsBusy = true;
            _viewModel.LoadingText = Labels.Page_LoadingText;

            if (_viewModel is null || !_viewModel.RefreshCommand.CanExecute(null))
            {
                return;
            }

            _viewModel.RefreshCommand.Execute(null);
        }
    }
}
