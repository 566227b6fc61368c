/*
 * Wires the inbox and outbox lists of the messages page. The outbox gets the code-built row
 * template and a red delete panel as its end swipe template, and both lists share one footer
 * template. Swiping an outbox row stores its item, and tapping the swipe panel asks the view model
 * to delete that item, showing a toast only on success. Search and switch changes re-run the view
 * model's filters.
 */
using CommunityToolkit.Maui.Alerts;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.ViewControls.Common;
using selvaRex.Mobile.Lib.ViewModels;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.Popup;

namespace selvaRex.Mobile.Lib.Views;

public partial class MessagesPage : ContentPage
{
    /// <summary>
    /// Set by lvOutbox_Swiping before the panel can be tapped; null when the swiped item is not a
    /// MessageOutboxInfo.
    /// </summary>
    private MessageOutboxInfo currentOutboxMessage;

    public MessagesPage()
    {
        InitializeComponent();
        lvOutbox.ItemTemplate = new DataTemplate(new OutboxItemTemplate().LoadDataTemplate);
        lvOutbox.EndSwipeTemplate = CreateSwipeTemplate();
        lvInbox.FooterTemplate = lvOutbox.FooterTemplate = new DataTemplate(new RowTemplate().LoadDataTemplate);
    }

    private MessagesPageViewModel viewModel => BindingContext as MessagesPageViewModel;

    private async void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if(await viewModel.DeleteOutboxMessage(currentOutboxMessage))
            await Toast.Make("Message supprimé", CommunityToolkit.Maui.Core.ToastDuration.Long, 14).Show();
    }

    private void lvOutbox_Swiping(object sender, SwipingEventArgs e)
    {
		currentOutboxMessage = e.DataItem as MessageOutboxInfo;
    }

    private void SearchBar_Inbox_TextChanged(object sender, TextChangedEventArgs e) => viewModel.ApplyInboxFilter();
    private void SearchBar_Outbox_TextChanged(object sender, TextChangedEventArgs e) => viewModel.ApplyOutboxFilter();

    private void Switch_Inbox_Toggled(object sender, Syncfusion.Maui.Buttons.SwitchStateChangedEventArgs e) => viewModel.ApplyInboxFilter();
}
