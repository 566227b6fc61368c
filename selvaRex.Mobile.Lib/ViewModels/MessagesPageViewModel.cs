/*
 * Backs a messages page with an inbox list and an outbox list, each held in an observable
 * collection shown by a Syncfusion list view whose filter delegate is set here. OnInitializedAsync
 * looks up named controls, asks the repository which kinds of new correspondence the current
 * subscription allows, subscribes to session events and then loads both lists. Session status
 * changes reload or clear the lists, and data-change notifications either patch single items in
 * place or reload everything when a batch ends. Commands open message pages or a popup that offers
 * a new message, a document request or an appointment, and OnUnloaded removes the session handlers
 * added during initialization.
 */
using ItemTappedEventArgs = Syncfusion.Maui.ListView.ItemTappedEventArgs;
using System.Collections.ObjectModel;

using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Mvvm.Input;
using selvaRex.Mobile.Lib.ViewControls.Common;
using selvaRex.Mobile.Lib.Views;

using Syncfusion.Maui.ListView;
using Syncfusion.Maui.Popup;

using Microsoft.Maui.ApplicationModel;
using CommunityToolkit.Mvvm.ComponentModel;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Services;
using Microsoft.Maui.Controls;

namespace selvaRex.Mobile.Lib.ViewModels;

public partial class MessagesPageViewModel : AppViewModelBase
{
   /// <summary>
   /// A default token, which can never be cancelled; it is passed to both list requests, so those
   /// loads cannot be stopped through it.
   /// </summary>
   private CancellationToken cancellationToken;

    public ObservableCollection<MessageInboxInfo> InboxItems { get; init; }

    public ObservableCollection<MessageOutboxInfo> OutboxItems { get; init; }

   [ObservableProperty] private bool isInboxLazyLoading;

   [ObservableProperty] private bool isOutboxLazyLoading;


   /// <summary>
   /// Index of the shown tab; DataChanged sets 0 for the inbox and 1 for the outbox when it puts a
   /// newly seen message at the top.
   /// </summary>
   [ObservableProperty] private int selectedTab;

   [ObservableProperty] private MessageOutboxInfo selectedOutboxItem;

   [ObservableProperty] private MessageInboxInfo selectedInboxItem;

   [ObservableProperty] private bool messageOutboxEmptyVisible;

   [ObservableProperty] private bool messageInboxEmptyVisible;

   /// <summary>
   /// Both list views are looked up in OnInitializedAsync, so ApplyInboxFilter, ApplyOutboxFilter
   /// and DataChanged depend on initialization having run first.
   /// </summary>
   SfListView lvInbox;
   SfListView lvOutbox;

   /// <summary>
   /// When true, FilterInboxRecords hides read messages; a change takes effect only once
   /// ApplyInboxFilter refreshes the filter.
   /// </summary>
   [ObservableProperty] private bool unraedInboxFilter;

   [ObservableProperty] private string searchOutboxFilter;

   [ObservableProperty] private string searchInboxFilter;


   BindableToolbarItem newMessageBarItem;
   SfPopup popup;

   [ObservableProperty] private bool newMessageIsVisible;

   [ObservableProperty] private bool requestDocumentsIsVisible;

   [ObservableProperty] private bool makeAppointmentsBarIsVisible;

   /// <summary>
   /// The collections are created empty here so bindings have a target before any data is loaded.
   /// </summary>
   public MessagesPageViewModel()
   {
      cancellationToken = new CancellationToken();
      InboxItems = [];
      OutboxItems = [];
   }

   public override async Task OnInitializedAsync()
   {
      popup = GetControleValue<SfPopup>("popup");
      newMessageBarItem = GetControleValue<BindableToolbarItem>("newMessageBarItem");

      // Title stays null when there is no current subscription.
      Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.Messages);
      if (Session.CurrentSubscription is not null)
      {
         // The three checks are awaited one after another; without a subscription all three flags
         // stay false and the toolbar item below is hidden.
         NewMessageIsVisible = await Repositories.Messages.CanSendMessages(Session.CurrentSubscription.Id);
         RequestDocumentsIsVisible = await Repositories.Messages.CanRequestDocuments(Session.CurrentSubscription.Id);
         MakeAppointmentsBarIsVisible = await Repositories.Messages.CanMakeAppointments(Session.CurrentSubscription.Id);
      }
      // The toolbar item shows if at least one kind of correspondence is allowed, since
      // NewCorrespondence either opens the one page or the popup.
      newMessageBarItem.IsVisible = NewMessageIsVisible || RequestDocumentsIsVisible || MakeAppointmentsBarIsVisible;

      // These handlers are removed in OnUnloaded.
      Session.StatusChanged += StatusChanged;
      Session.DataChanged += DataChanged;

      lvInbox = GetControleValue<SfListView>("lvInbox");
      // The filter delegates are set before LoadData so the first items shown are already
      // filtered.
      lvInbox.DataSource.Filter = FilterInboxRecords;

      lvOutbox = GetControleValue<SfListView>("lvOutbox");
      lvOutbox.DataSource.Filter = FilterOutboxRecords;

      await LoadData();

   }

   /// <summary>
   /// A true status reloads both lists; a false status only clears them and leaves the empty-list
   /// flags as they were.
   /// </summary>
   async void StatusChanged(bool status)
   {
      if (status == true)
         await LoadData();
      else
      {
         InboxItems.Clear();
         OutboxItems.Clear();
      }
   }

   public void ApplyInboxFilter() => lvInbox.DataSource.RefreshFilter();

   public void ApplyOutboxFilter() => lvOutbox.DataSource.RefreshFilter();

   /// <summary>
   /// Inbox loads fully before the outbox starts; each load clears its own collection first.
   /// </summary>
   async Task LoadData()
   {
      await LoadInbox();
      await LoadOutbox();
   }

   async void DataChanged(DataChangedArgs args)
   {
      // Events for any other subscription, or when none is current, are ignored.
      if (Session.CurrentSubscription is not null && args.Subscription == Session.CurrentSubscription.Id)
      {
         if (args.Batch is not null)
         {
            // For batched changes nothing is patched; a full reload runs once, when Index equals
            // Count, so a batch with Count 3 reloads only on the event with Index 3.
            if (args.Batch.Index == args.Batch.Count)
            {
               await LoadData();
            }

         }
         else
         {
            if (args.Type == Models.MessageType.Outbox)
            {
               // Guid.Parse throws a FormatException for a key that is not a GUID.
               var uid = Guid.Parse(args.Key);
               var modal = await Repositories.Messages.GetOutbox(Session.CurrentSubscription.Id, uid);

               // A message not yet in the list is fetched, put at the top, made the selection and
               // its tab selected, whatever the operation.
               if (modal is not null && OutboxItems.Any(x => x.Id == uid) == false)
               {
                  SelectedTab = 1;
                  OutboxItems.Insert(0, modal);
                  SelectedOutboxItem = modal;
               }

               if (args.Operation == Operation.Add || args.Operation == Operation.Update)
               {
                  // SingleOrDefault throws if more than one item has this id.
                  var item = OutboxItems.Where(x => x.Id == uid).SingleOrDefault();
                  if (item is null)
                  {
                     var nItem = await Repositories.Messages.GetOutbox(args.Subscription.Value, uid);
                     if (nItem is not null)
                     {
                        // The change is queued on the UI thread, so the collection is updated
                        // after this handler continues, not at this point.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                           OutboxItems.Insert(0, nItem);
                           lvOutbox.RefreshView();
                        });
                     }

                  }
                  else
                  {
                     var uItem = await Repositories.Messages.GetOutbox(args.Subscription.Value, uid);
                     if (uItem is not null)
                     {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                           // The index is looked up inside the queued action so the replacement
                           // lands where the item is at that time; an item at index 2 is removed
                           // and the fresh copy inserted at 2, keeping its place.
                           int index = OutboxItems.IndexOf(item);
                           OutboxItems.RemoveAt(index);
                           OutboxItems.Insert(index, uItem);
                        });
                     }
                  }
               }
               else if (args.Operation == Operation.Delete)
               {
                  // The deleted item is found now and removed by reference later on the UI thread.
                  var item = OutboxItems.Where(x => x.Id == uid).SingleOrDefault();
                  if (item is not null)
                  {
                     MainThread.BeginInvokeOnMainThread(() =>
                     {
                        var index = OutboxItems.IndexOf(item);
                        OutboxItems.RemoveAt(index);
                     });
                  }

               }

            }
            else if (args.Type == Models.MessageType.Inbox)
            {
               // The inbox path mirrors the outbox path above, selecting tab 0 instead of 1.
               var uid = Guid.Parse(args.Key);
               var modal = await Repositories.Messages.GetInbox(args.Subscription.Value, uid);
               if (modal is not null && InboxItems.Any(x => x.Id == uid) == false)
               {
                  SelectedTab = 0;
                  InboxItems.Insert(0, modal);
                  SelectedInboxItem = modal;
               }

               if (args.Operation == Operation.Add || args.Operation == Operation.Update)
               {
                  var item = InboxItems.Where(x => x.Id == uid).SingleOrDefault();
                  if (item is null)
                  {
                     var nItem = await Repositories.Messages.GetInbox(args.Subscription.Value, uid);
                     if (nItem is not null)
                     {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                           InboxItems.Insert(0, nItem);
                        });
                     }
                  }
                  else
                  {
                     var uItem = await Repositories.Messages.GetInbox(args.Subscription.Value, uid);
                     if (uItem is not null)
                     {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                           int index = InboxItems.IndexOf(item);
                           InboxItems.RemoveAt(index);
                           InboxItems.Insert(index, uItem);
                        });
                     }

                  }

               }
               else if (args.Operation == Operation.Delete)
               {
                  var item = InboxItems.Where(x => x.Id == uid).SingleOrDefault();
                  if (item is not null)
                  {
                     MainThread.BeginInvokeOnMainThread(() =>
                     {
                        var index = InboxItems.IndexOf(item);
                        InboxItems.RemoveAt(index);
                        lvInbox.RefreshView();
                     });
                  }
               }
            }
         }
      }
   }

   /// <summary>
   /// Detaching here stops the session from calling into this view model after the page is
   /// unloaded.
   /// </summary>
   protected override void OnUnloaded()
   {
      Session.StatusChanged -= StatusChanged;
      Session.DataChanged -= DataChanged;
   }

   /// <summary>
   /// Anything that is not a MessageInboxInfo is rejected; otherwise the unread filter applies
   /// first, then the search text must appear in the subject or the sender name, ignoring case in
   /// the current culture, e.g. "inv" matches a subject "Invoice". A null sender name counts as no
   /// match.
   /// </summary>
   bool FilterInboxRecords(object record)
   {
      if (record is MessageInboxInfo info)
      {
         if (UnraedInboxFilter && info.Unread == false)
            return false;
         if (string.IsNullOrEmpty(SearchInboxFilter))
            return true;
         else
         {
            if (info.Subject.Contains(SearchInboxFilter, StringComparison.CurrentCultureIgnoreCase)
               || (info.From.Name?.Contains(SearchInboxFilter, StringComparison.CurrentCultureIgnoreCase) ?? false))
               return true;
         }
      }

      return false;
   }

   /// <summary>
   /// Same rules as the inbox filter without the unread check; the search text may match the
   /// subject or the name of any recipient.
   /// </summary>
   bool FilterOutboxRecords(object record)
   {
      if (record is MessageOutboxInfo info)
      {
         if (string.IsNullOrEmpty(SearchOutboxFilter))
            return true;
         else
         {
            if (info.Subject.Contains(SearchOutboxFilter, StringComparison.CurrentCultureIgnoreCase)
               || info.To.Any(x => x.Name.Contains(SearchOutboxFilter, StringComparison.CurrentCultureIgnoreCase)))
               return true;
         }
      }

      return false;
   }

   /// <summary>
   /// The empty flag and list are cleared first; with no subscription the method returns leaving
   /// the list empty and the empty flag false.
   /// </summary>
   async Task LoadInbox()
   {
      MessageInboxEmptyVisible = false;
      InboxItems.Clear();
      if (Session.CurrentSubscription is null)
         return;
      // A single request with the fixed values 0 and 1000, so no further pages are fetched here.
      var req = new VirtualizeRequest<InboxFilterParams>(0, 1000, cancellationToken);
      var resp = await Repositories.Messages.GetInboxList(Session.CurrentSubscription.Id, req);
      if (resp.Items.IsNotNullOrEmpty())
      {
         InboxItems.AddRange(resp.Items);
      }
      // The empty flag is set only after the items are in, so the empty view does not show while
      // loading.
      MessageInboxEmptyVisible = InboxItems.Count == 0;
   }



   async Task LoadOutbox()
   {
      MessageOutboxEmptyVisible = false;
      OutboxItems.Clear();
      if (Session.CurrentSubscription is null)
         return;
      var req = new VirtualizeRequest<OutboxFilterParams>(0, 1000, cancellationToken);
      var resp = await Repositories.Messages.GetOutboxList(Session.CurrentSubscription.Id, req);
      if (resp.Items.IsNotNullOrEmpty())
      {
         OutboxItems.AddRange(resp.Items);
      }
      MessageOutboxEmptyVisible = OutboxItems.Count == 0;
   }

   [RelayCommand]
   async Task ShowInboxMessage(ItemTappedEventArgs args)
   {
      if (args.DataItem is not null)
      {
         var modal = args.DataItem as MessageInboxInfo;
         // The message is marked read locally before opening it, so the list shows it as read
         // without a reload.
         modal.Unread = false;
         await Shell.Current.ShowPage<ShowMessagePage>(modal.Key);
      }
   }

   [RelayCommand]
   async Task ShowOutboxMessage(ItemTappedEventArgs args)
   {
      if (args.DataItem is not null)
      {
         var modal = args.DataItem as MessageOutboxInfo;
         await Shell.Current.ShowPage<ShowOutboxMessagePage>(modal.Key);
      }
   }

   [RelayCommand]
   async Task NewMessage()
   {
      // The popup is closed before navigating so it is not still open when the user returns to
      // this page.
      popup.IsOpen = false;
      await Shell.Current.ShowPage<NewMessagePage>();
   }

   [RelayCommand]
   async Task NewCorrespondence()
   {
      // When a plain message is the only allowed kind, its page opens directly; any other
      // combination shows the popup to choose from.
      if (NewMessageIsVisible == true && RequestDocumentsIsVisible == false && MakeAppointmentsBarIsVisible == false)
      {
         await Shell.Current.ShowPage<NewMessagePage>();
      }
      else
      {
         await popup.ShowAsync();
      }
   }

   [RelayCommand]
   async Task NewRequestDocument()
   {
      popup.IsOpen = false;
      await Shell.Current.ShowPage<NewRequestDocumentPage>();
   }

   [RelayCommand]
   async Task NewMakeAppointement()
   {
      popup.IsOpen = false;
      await Shell.Current.ShowPage<NewMakeAppointmentPage>();
   }

   /// <summary>
   /// Returns false for a null message or when the repository call throws; otherwise returns
   /// whether Remove found the message. The repository delete runs first, so a failed delete leaves
   /// the list unchanged.
   /// </summary>
   [RelayCommand]
   public async Task<bool> DeleteOutboxMessage(MessageOutboxInfo message)
   {
      if (message is null)
         return false;
      try
      {
         await Repositories.Messages.DeleteOutbox(Session.CurrentSubscription.Id, message.Id);
         return OutboxItems.Remove(message);
      }
      catch (Exception)
      {
         return false;
      }
   }

}
