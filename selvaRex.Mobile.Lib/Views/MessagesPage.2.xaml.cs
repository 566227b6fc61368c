/*
 * Registers MessagesPageViewModel and queues the first message load on the UI dispatcher. The load
 * casts BindingContext to that view model, so it relies on the registration having set it. A
 * failure is logged and reported to the user in a French alert. Each size change redoes the list
 * layout and picks the item size from the screen orientation.
 */
using selvaRex.Mobile.Lib.ViewModels;


namespace selvaRex.Mobile.Lib.Views;

public partial class MessagesPage : ContentPage
{
    public MessagesPage()
    {
        InitializeComponent();
        this.RegisterViewModel<MessagesPageViewModel>();
        LoadMessagesAction();
    }

    private void LoadMessagesAction()
    {
        Dispatcher.DispatchAsync(async () =>
        {
            try
            {
                await ((MessagesPageViewModel)BindingContext).InitMessages();
            }
            catch (Exception ex)
            {
                Debug.SendError($"LoadMessagesAction : {ex}");
                await DisplayAlert("Erreur", $"Impossible de charger les messages : {ex.Message}", "OK");
            }

        });


    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        LstMessages?.PerformLayout();
        // Landscape gives 300 and any other orientation 400; both steps are skipped while the list
        // does not exist yet.
        if (LstMessages != null)
            LstMessages.ItemSize = DXApp.ScreenOrientation == DeviceOrientation.Landscape ? 300 : 400;

    }
}
