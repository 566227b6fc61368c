/*
 * Drives a page that shows news items and saved subscriptions while no subscription is logged in.
 * OnInitializedAsync looks up the popup and list view controls and loads the subscriptions and the
 * first page of news. It then subscribes to Session.DataChanged and to the list's scroll changes.
 * Scrolling to the last row calls LoadMoreItems, which appends the next page through AddItems one
 * run at a time, while DataChanged inserts, replaces or removes single news items or reloads from
 * the start. Opening a subscription either logs in directly or, for a protected one, refreshes its
 * password and shows the password popup, whose connect command is gated by CheckSetPassword.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Services;
using selvaRex.Mobile.Lib.Views;
using Microsoft.Maui.Networking;
using Nexsoft.Mobile.Framework.Extensions;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.ListView.Helpers;
using Syncfusion.Maui.Popup;
using AppResources = selvaRex.Mobile.Lib.Resources.AppResources;

namespace selvaRex.Mobile.Lib.ViewModels
{
    public partial class PublicPageViewModel : AppViewModelBase
    {
        /// <summary>
        /// Assigned a new default token in OnInitializedAsync and passed with every news list
        /// request made by AddItems.
        /// </summary>
        CancellationToken cancellationToken;
        private readonly IAppSettings appSettings;
        private readonly IConnectivity connectivity;

        [ObservableProperty]
        bool hasAnySubscriptions;

        [ObservableProperty]
        int totalItems;

        /// <summary>
        /// These controls are looked up by name in OnInitializedAsync and stay null until it has
        /// run.
        /// </summary>
        SfPopup pwdPopup;

        [ObservableProperty]
        string password;

        SfListView listView;
        VisualContainer visualContainer;
        /// <summary>
        /// Set once reaching the end of the list has triggered a load, and cleared when the last
        /// row is no longer visible, so one arrival at the bottom requests only one page.
        /// </summary>
        bool isFooterLoaded;

        [ObservableProperty]
        SubscriptionInfo selectedSubscription;

        /// <summary>
        /// Size of the first page and of each page appended on scroll.
        /// </summary>
        public int PageSize => 10;

        public ObservableCollection<NewsInfo> News { get; init; }
        public Command<object> LoadMoreItemsCommand { get; init; }

        public ObservableCollection<SubscriptionInfo> Subscriptions { get; init; }
        /// <summary>
        /// Lets only one LoadMoreItems run at a time; a second scroll trigger waits until the
        /// running page has been appended.
        /// </summary>
        readonly SemaphoreSlim loadingSemaphore = new SemaphoreSlim(1);

        public PublicPageViewModel(IAppSettings appSettings, IConnectivity connectivity)
        {
            this.appSettings = appSettings;
            this.connectivity = connectivity;

            News = [];
            Subscriptions = [];
        }

        /// <summary>
        /// True once the session has a current subscription.
        /// </summary>
        public bool Authenticated()
        {
            return Session.CurrentSubscription != null;
        }

        #region Initialized
        public bool IsInitialized { get; private set; }
        public override async Task OnInitializedAsync()
        {
            // The flag is set before the first await, so a second call made during loading returns
            // at once, and a failed initialization is not retried.
            if (IsInitialized) return;
            IsInitialized = true;

            try
            {
                pwdPopup = GetControleValue<SfPopup>("pwdPopup");
                listView = GetControleValue<SfListView>("listView");
                visualContainer = SfListViewHelper.GetVisualContainer(listView);
                visualContainer.ScrollRows.Changed += ScrollRows_Changed;

                cancellationToken = new CancellationToken();

                await SetLoadingIndicator(AppResources.Loading);


                Subscriptions.AddRange(await Repositories.Subscriptions.GetSubscriptionsAsync());
                HasAnySubscriptions = Subscriptions.Any();

                // Index 0 makes AddItems clear News first, so this loads the initial page of 10
                // items.
                await AddItems(0, PageSize);

                // Subscribed last, so change events arrive only after the first page is in place;
                // an exception earlier skips the subscription, and the finally still clears the
                // indicator.
                Session.DataChanged += DataChanged;
            }
            catch
            {
                return;
            }
            finally
            {
                await SetNoneIndicator();
            }
        }

        /// <summary>
        /// Only events that carry no subscription are handled; any other event is ignored.
        /// </summary>
        async void DataChanged(DataChangedArgs args)
        {
            if (args.Type == Models.MessageType.UpdateSettings && args.Subscription == null)
            {
                if (IsBusy)
                    await SetNoneIndicator();
            }
            else if (args.Type == Models.MessageType.News && args.Subscription == null)
            {
                try
                {
                    if (args.Batch != null)
                    {
                        // Batched events show the loading indicator while batches arrive, and the
                        // batch whose Index equals Count reloads the first page. For example, with
                        // Count 3, Index 1 only sets the indicator if nothing is busy, and Index 3
                        // reloads.
                        if (args.Batch.Index == args.Batch.Count)
                        {
                            await AddItems(0, PageSize);
                            await SetNoneIndicator();
                        }
                        else if (IsNotBusy)
                        {
                            await SetLoadingIndicator(AppResources.Loading).ConfigureAwait(continueOnCapturedContext: false);
                        }
                    }
                    else
                    {
                        if (IsBusy)
                            await SetNoneIndicator();

                        if (args.Operation == Operation.Add || args.Operation == Operation.Update)
                        {
                            // Key holds the news item's Guid as text; a malformed key makes
                            // Guid.Parse throw, which lands in the catch below and reloads the
                            // first page.
                            var uid = Guid.Parse(args.Key);
                            var n = News.Where(x => x.UId == uid).FirstOrDefault();
                            if (n == null)
                            {
                                // A new item goes to the top of the list; if the repository
                                // returns no NewsInfo, nothing is added.
                                if (await Repositories.News.GetInfo(args.Subscription, uid) is NewsInfo i)
                                    News.Insert(0, i);
                            }
                            else
                            {
                                if (await Repositories.News.GetInfo(args.Subscription, uid) is NewsInfo i)
                                {
                                    // Replaced at the same index so the updated item keeps its
                                    // position in the list.
                                    var index = News.IndexOf(n);
                                    News.RemoveAt(index);
                                    News.Insert(index, i);
                                }
                            }
                        }
                        else if (args.Operation == Operation.Delete)
                        {
                            var uid = Guid.Parse(args.Key);
                            // Copied to a list first so the removals don't change the sequence
                            // being enumerated; every entry with that UId is removed.
                            if (News.Where(x => x.UId == uid).ToList() is var items)
                            {
                                foreach (var i in items)
                                {
                                    var index = News.IndexOf(i);
                                    News.RemoveAt(index);
                                }
                            }
                        }
                        else
                        {
                            // Any other operation rebuilds the list from the first page.
                            await AddItems(0, PageSize);
                        }
                    }
                }
                catch (Exception)
                {
                    Debugger.Break();
                    // On any failure the list is rebuilt from the first page.
                    await AddItems(0, PageSize);
                }
                finally
                {
                    await SetNoneIndicator();
                }
            }

        }

        /// <summary>
        /// A non-sticky header or footer scrolls with the items, so each counts as one row.
        /// Example: 20 display items plus a non-sticky header and footer give 22 rows, so a last
        /// visible line index of 21 means the end is reached and LoadMoreItems is called.
        /// </summary>
        private void ScrollRows_Changed(object sender, Syncfusion.Maui.GridCommon.ScrollAxis.ScrollChangedEventArgs e)
        {
            int lastBodyVisibleLineIndex = visualContainer.ScrollRows.LastBodyVisibleLineIndex;
            int headerCount = (listView.HeaderTemplate is not null && listView.IsStickyHeader is false) ? 1 : 0;
            int footerCount = (listView.FooterTemplate is not null && listView.IsStickyFooter is false) ? 1 : 0;
            int totalItemsCount = listView.DataSource.DisplayItems.Count + headerCount + footerCount;
            if (totalItemsCount is > 0 && lastBodyVisibleLineIndex == totalItemsCount - 1)
            {
                if (!isFooterLoaded)
                {
                    LoadMoreItems();
                    isFooterLoaded = true;
                }
            }
            else
            {
                isFooterLoaded = false;
            }
        }

        /// <summary>
        /// Detaches both handlers; errors while detaching are swallowed so that unloading never
        /// throws.
        /// </summary>
        protected override void OnUnloaded()
        {
            try
            {
                if (Session != null)
                {
                    Session.DataChanged -= DataChanged;
                }

                if(visualContainer?.ScrollRows != null)                
                    visualContainer.ScrollRows.Changed -= ScrollRows_Changed;
                
            }
            catch (Exception)
            {
               
            }
        }

        #endregion

        #region Loading

        /// <summary>
        /// Started without awaiting from ScrollRows_Changed; the catch keeps exceptions from
        /// escaping this async void method.
        /// </summary>
        public async void LoadMoreItems()
        {
            await loadingSemaphore.WaitAsync();
            try
            {
                var nextItems = News.Count;

                // count is the number of items still on the server, capped at PageSize. Example:
                // 25 loaded of TotalItems 30 gives 5, and 30 of 30 gives 0, so nothing is loaded.
                // Only whether it is positive is used; the request itself asks for PageSize items.
                var count = nextItems + PageSize >= TotalItems ? TotalItems - nextItems : PageSize;
                if (count > 0)
                {
                    IsBusy = true;

                    await AddItems(nextItems, PageSize);
                }
            }
            catch {
                return;
            }
            finally
            {
                // IsBusy is reset and the semaphore released on every path, including when no
                // items remain.
                IsBusy = false;
                loadingSemaphore.Release();
            }
        }

        /// <summary>
        /// Index 0 means a reload, so News is cleared before fetching. TotalItems is refreshed from
        /// each response, and LoadMoreItems uses it to decide whether more pages remain.
        /// </summary>
        async Task AddItems(int index, int count)
        {
            if (index == 0)
                News.Clear();

            var result = await Repositories.News.GetList(null, new VirtualizeRequest<NewsFilterParams>(index, count, cancellationToken));
            TotalItems = result.TotalSize;
            if (result.Items.IsNotNullOrEmpty())
                News.AddRange(result.Items);
        }
        #endregion


        [RelayCommand]
        async Task ShowNews(Guid id)
        {
            await Shell.Current.ShowPage<ShowNewsPage>(id);
        }

        [RelayCommand]
        async Task AddNewAccount()
        {
             await Shell.Current.ShowPage<LoginPage>();
        }

        [RelayCommand]
        async Task OpenSubscription(Guid id)
        {
            // Kept in SelectedSubscription because the popup's SubConnect and SubConnectCancel
            // commands act on it later; an unknown id leaves it null and does nothing.
            SelectedSubscription = Subscriptions.FirstOrDefault(x => x.Id == id);
            if (SelectedSubscription == null) return;

            // IsRunning stays true until LogIn finishes or the popup is cancelled.
            SelectedSubscription.IsRunning = true;
            if (SelectedSubscription.Protected)
            {
                // Refreshes the stored password before the popup opens, so CheckSetPassword
                // compares against the latest value; the previous message and the entered password
                // are cleared.
                await GetselvaRexPassword();
                Message = null;
                Password = null;

                await pwdPopup.ShowAsync();
            }
            else
            {
                await LogIn(id);
            }
        }

        async Task LogIn(Guid sub)
        {           
            // On success, both bound collections are cleared on the UI dispatcher before MainPage
            // is shown. IsRunning is reset whether or not the login succeeded.
            var result = await Session.LogIn(sub, true);
            if (result)
            {
                await Application.Current.Dispatcher.DispatchAsync(() => {
                    News.Clear();
                    Subscriptions.Clear();
                });

                await Shell.Current.ShowPage<MainPage>(true);
            }

            if (this.SelectedSubscription != null)
                this.SelectedSubscription.IsRunning = false;
        }

        /// <summary>
        /// Only fetches with internet access. A returned value that differs from the stored one is
        /// saved with Protected set to true and copied onto the selection; any failure is swallowed
        /// and the existing password stays in use.
        /// </summary>
        async Task GetselvaRexPassword()
        {
            try
            {
                var isConnected = connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet;
                if (isConnected)
                {
                    var result = await Services.Subscription.GetPWD();
                    if (result.Ok && result.Value != null && SelectedSubscription.Password != result.Value)
                    {
                        await Repositories.Subscriptions.UpdateProtectedAsync(SelectedSubscription.Id, true, result.Value);
                        SelectedSubscription.Password = result.Value;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Serves as SubConnect's CanExecute: the entered password is hashed and compared with
        /// SelectedSubscription.Password. An empty password or a mismatch sets Message and blocks
        /// the command.
        /// </summary>
        bool CheckSetPassword()
        {
           if (SelectedSubscription == null) return false;

            if (string.IsNullOrEmpty(Password))
            {
                Message = "Mot de passe requis!";
               
                return false;
            }

            var value = Password.HashPassword();
            if (value != SelectedSubscription.Password)
            {
                Message = "Mot de passe incorrect!";                
                return false;
            }

            return true;
        }

        /// <summary>
        /// Logs in with the selected subscription once the password check has passed.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CheckSetPassword))]
        async Task SubConnect()
        {
            await LogIn(SelectedSubscription.Id);           
        }

        [RelayCommand]
        void SubConnectCancel()
        {
            if (this.SelectedSubscription != null)
                this.SelectedSubscription.IsRunning = false;
        }

        [RelayCommand]
        async Task OpenInfoPage()
        {
            await Shell.Current.ShowPage<InfoPage>();
        }
    }
}
