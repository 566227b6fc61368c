/*
 * Shows the news list in a Syncfusion SfListView and loads it page by page: reaching the last row
 * while scrolling fetches the next page. A one-slot semaphore makes full reloads and page loads
 * run one at a time, and each fetch also refreshes the server's total count. Session events keep
 * the list current, either by patching single items or by reloading the first page.
 * OnInitializedAsync must run before scrolling, because it finds the list control and attaches the
 * scroll handler; OnUnloaded detaches the handlers.
 */
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Resources;
using selvaRex.Mobile.Lib.Views;
using Nexsoft.Mobile.Framework.Extensions;
using selvaRex.Mobile.Lib.Services;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.ListView.Helpers;
using System.Collections.ObjectModel;
using Syncfusion.Maui.GridCommon.ScrollAxis;
using static Syncfusion.Maui.ListView.SfListView;
using static selvaRex.Mobile.Lib.Resources.AppResources;


namespace selvaRex.Mobile.Lib.ViewModels
{
    public partial class NewsPageViewModel : AppViewModelBase
    {
        /// <summary>
        /// Total count reported by the server on the last fetch; LoadMoreItems uses it to stop once
        /// everything is loaded.
        /// </summary>
        [ObservableProperty]
        int totalItems;
        /// <summary>
        /// Initial count 1, so at most one AddItems call runs at a time across ReloadItems and
        /// LoadMoreItems.
        /// </summary>
        private readonly SemaphoreSlim loadingSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Latch so that staying on the last row triggers one load; it is cleared once the last row
        /// scrolls out of view.
        /// </summary>
        private bool isFooterLoaded;
        private SfListView listView;
        private VisualContainer visualContainer;

        public int PageSize => 10;

        public ObservableCollection<NewsInfo> News { get; init; }

        public Command<object> LoadMoreItemsCommand { get; init; }

        public NewsPageViewModel()
        {
            News =[];
           
        }

        public async override Task OnInitializedAsync()
        {
            Title = AppResources.News;
            // The control named "listView" is looked up on the page; its visual container exposes
            // the scroll rows watched below.
            listView = GetControleValue<SfListView>("listView");
            visualContainer = SfListViewHelper.GetVisualContainer(listView);
            visualContainer.ScrollRows.Changed += ScrollRows_Changed;


            // The loading indicator covers the first page load, and session events are subscribed
            // only after that load.
            await SetLoadingIndicator(Loading);
            await ReloadItems();
            await SetNoneIndicator();


            Session.DataChanged += DataChanged;
            Session.StatusChanged += StatusChanged;
        }

        /// <summary>
        /// Handles only News events. During a batch, single-item events are ignored: the last
        /// event, where Index equals Count, reloads the first page, and earlier ones only show the
        /// loading indicator.
        /// </summary>
        private async void DataChanged(DataChangedArgs args)
        {

            if (args.Type == Models.MessageType.News)
            {
                try
                {
                    if (args.Batch != null)
                    {
                        if (args.Batch.Index == args.Batch.Count)
                        {
                            await ReloadItems();
                            await SetNoneIndicator();

                            return;
                        }
                        if (IsNotBusy)
                            await SetLoadingIndicator(AppResources.Loading).ConfigureAwait(false);

                        return;

                    }

                    // A single change arriving while busy first resets the indicator.
                    if (IsBusy)
                        await SetNoneIndicator();


                    if (args.Operation == Operation.Add || args.Operation == Operation.Update)
                    {
                        // A key that is not a Guid throws here, and the catch below falls back to
                        // a full reload.
                        var uid = Guid.Parse(args.Key);

                        // SingleOrDefault throws if two items share the UId, which also ends in a
                        // full reload.
                        var n = News.Where(x => x.UId == uid).SingleOrDefault();
                        if (n == null)
                        {
                            // Unknown items are added only for the current subscription or when no
                            // subscription is given, and new ones go to the top.
                            if (args.Subscription == null || args.Subscription == Session.CurrentSubscription.Id)
                            {
                                var news = await Repositories.News.GetInfo(args.Subscription, uid);
                                if (news != null)
                                {
                                    News.Insert(0, news);
                                    return;
                                }
                            }

                        }
                        else
                        {
                            var news = await Repositories.News.GetInfo(args.Subscription, uid);
                            if (news != null)
                            {
                                // The updated item replaces the old one at the same index, so its
                                // position in the list is kept.
                                var index = News.IndexOf(n);
                                News.RemoveAt(index);
                                News.Insert(index, news); 
                                return;
                            }
                        }
                    }
                    else if (args.Operation == Operation.Delete)
                    {
                        var uid = Guid.Parse(args.Key);
                        var n = News.Where(x => x.UId == uid).SingleOrDefault();
                        if (n != null)
                        {
                            var index = News.IndexOf(n);
                            News.RemoveAt(index);
                            return;
                        }
                    }
                    else
                        await ReloadItems();

                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debugger.Break();
                    await ReloadItems();
                }
            }
        }

        /// <summary>
        /// The row count includes header and footer rows only when they scroll with the list; with
        /// 10 items and non-sticky header and footer it is 12, so the load fires when row index 11
        /// becomes the last visible row.
        /// </summary>
        private void ScrollRows_Changed(object sender, ScrollChangedEventArgs e)
        {
            var lastVisibleRowIndex = visualContainer.ScrollRows.LastBodyVisibleLineIndex;
            var headerLineCount = listView.HeaderTemplate == null || listView.IsStickyHeader ? 0 : 1;
            var footerLineCount = listView.FooterTemplate == null || listView.IsStickyFooter ? 0 : 1;
            var rowCount = listView.DataSource.DisplayItems.Count + headerLineCount + footerLineCount;
            if (rowCount > 0 && lastVisibleRowIndex == rowCount -1 )
            {
                if (!isFooterLoaded)
                {
                    LoadMoreItems();
                    isFooterLoaded = true;
                }
            }
            else
                isFooterLoaded = false;
        }

        protected override void OnUnloaded()
        {            
            Session.DataChanged-= DataChanged;
            Session.StatusChanged -= StatusChanged;
            visualContainer.ScrollRows.Changed -= ScrollRows_Changed;
        }

        private async void StatusChanged(bool status)
        {
            if (status)
                await ReloadItems();

        }

        /// <summary>
        /// With TotalItems 25 and 20 items loaded, count is 5 and a page is requested from index
        /// 20; at 25 items count is 0 and nothing is fetched.
        /// </summary>
        public async void LoadMoreItems()
        {
            await loadingSemaphore.WaitAsync();

            try
            {
                var index = News.Count;
                var count = index + PageSize >= TotalItems ? TotalItems - index : PageSize;
                if (count > 0)
                {
                    IsBusy = true;
                    await AddItems(index, PageSize);
                }
                    
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
                // Clearing the latch lets the next scroll to the end try again after a failure.
                isFooterLoaded = false;
            }
            finally
            {
                IsBusy = false;
                loadingSemaphore.Release();
            }
        }

        private async Task ReloadItems()
        {
            await loadingSemaphore.WaitAsync();
            try
            {
                await AddItems(0, PageSize);
            }
            finally
            {
                loadingSemaphore.Release();
            }
        }
        async Task AddItems(int index, int count)
        {
            // A fetch from index 0 clears the list first, so a reload replaces the items instead
            // of appending to them.
            if (index == 0) News.Clear();

            VirtualizeResponse<NewsInfo> response = await Repositories.News.GetList(Session.CurrentSubscription.Id, new VirtualizeRequest<NewsFilterParams>(index, count));
            TotalItems = response.TotalSize;


            if (response.Items.IsNotNullOrEmpty())
                News.AddRange(response.Items);
        }

        [RelayCommand]
        async Task ShowNews(Guid id)
        {
            await Shell.Current.ShowPage<ShowNewsPage>(id);
        }
    }
}
