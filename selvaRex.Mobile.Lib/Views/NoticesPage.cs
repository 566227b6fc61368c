/*
 * Shows notices from NoticesPageViewModel, set as binding context in the constructor; rows send
 * taps to its show command, and OnAppearing starts a refresh when needed.
 */
using selvaRex.Mobile.Lib.ViewModels;
using selvaRex.Mobile.Lib.Resources;

namespace selvaRex.Mobile.Lib.Views;

public partial class NoticesPage : ContentPage
{
    public NoticesPage(NoticesPageViewModel viewModel)
    {
        InitializeComponent();

        _viewModel = viewModel;
        BindingContext = _viewModel;
    }

    /// <summary>
    /// Each row shows HTML content cut to three lines above a small date, and the whole row takes
    /// the tap.
    /// </summary>
    private object LoadNoticeItemTemplate()
    {
        var tap = new TapGestureRecognizer();
        // The row's context is the notice, so the command is found on the nearest ancestor context
        // of type NoticesPageViewModel.
        tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(NoticesPageViewModel.ShowCommand), source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NoticesPageViewModel))));
        // "." passes the notice itself as the parameter.
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
        var content = new Label { TextType = TextType.Html, MaxLines = 3, LineBreakMode = LineBreakMode.TailTruncation };
        content.SetBinding(Label.TextProperty, "Content");
        var date = new Label { FontSize = 10 };
        date.SetBinding(Label.TextProperty, new Binding("Date", stringFormat: "{0:dd/MM/yyyy}"));
        return new VerticalStackLayout { Padding = new Thickness(5), Children = { content, date }, GestureRecognizers = { tap } };
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // A page that reappears while busy restarts the refresh, if the command allows.
        if (_viewModel.IsBusy)
        {
            if (_viewModel is null || !_viewModel.RefreshCommand.CanExecute(null))
            {
                return;
            }

            _viewModel.RefreshCommand.Execute(null);

            return;
        }

        // Only an empty list starts a first load.
        if (_viewModel.Datasource.Count == 0 && !_viewModel.IsBusy)
        {
            _viewModel.IsBusy = true;
            _viewModel.LoadingText = AppResources.Loading;

            if (_viewModel is null || !_viewModel.RefreshCommand.CanExecute(null))
            {
                return;
            }

            _viewModel.RefreshCommand.Execute(null);
        }
    }
}
