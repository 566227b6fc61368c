/*
 * Keeps an observable list of links for the current subscription in step with session
 * notifications. Initialisation resolves the list control, subscribes to the session's data and
 * status events and loads the full list; unloading removes both handlers. Link changes either
 * patch a single entry by its numeric key or fall back to a full reload. Batched changes show a
 * loading indicator until the last item of the batch arrives. Opening a link goes through the
 * platform launcher, with a toast if it fails.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Resources;
using selvaRex.Mobile.Lib.Services;
using Nexsoft.Mobile.Framework.Extensions;
using Syncfusion.Maui.ListView;
using System.Collections.ObjectModel;

namespace selvaRex.Mobile.Lib.ViewModels
{
    public partial class LinksPageViewModel : AppViewModelBase
    {
        public ObservableCollection<LinkModel> Datasource { get; init; }

        public ObservableCollection<LinkCategory> Categories { get; init; }

        [ObservableProperty]
        private LinkCategory selectedCategory;

        private SfListView listView;

        public LinksPageViewModel()
        {
            Datasource = [];
            Categories = [];
        }

        public override async Task OnInitializedAsync()
        {
            Title = AppResources.Links;

            listView = GetControleValue<SfListView>(nameof(listView));

            // Both handlers must be removed in OnUnloaded. Otherwise the session keeps this view
            // model reachable and it keeps reloading after the page is gone.
            Session.DataChanged += DataChanged;
            Session.StatusChanged += StatusChanged;

            await LoadData();
        }

        protected override void OnUnloaded()
        {
            Session.DataChanged -= DataChanged;
            Session.StatusChanged -= StatusChanged;
        }

        /// <summary>
        /// Only a true status triggers a reload; a false status leaves the current list as it is.
        /// </summary>
        private async void StatusChanged(bool status)
        {
            if (status)
                await LoadData();
        }

        private async void DataChanged(DataChangedArgs args)
        {
            if (args.Type == Models.MessageType.Links)
            {
                try
                {
                    if (args.Batch != null)
                    {
                        // Index equal to Count (for example item 5 of 5) marks the final batch
                        // item: the list is reloaded once and the indicator cleared. Earlier items
                        // only show the loading indicator.
                        if (args.Batch.Index == args.Batch.Count)
                        {
                            await LoadData();

                            await SetNoneIndicator();

                            return;
                        }

                        // Once an earlier batch item has shown the indicator, later items skip
                        // setting it again.
                        if (!IsNotBusy)
                            return;

                        await SetLoadingIndicator(AppResources.Loading).ConfigureAwait(false);
                    }
                    else
                    {
                        // A single change arriving while a batch indicator is shown clears the
                        // indicator before it is applied.
                        if (IsBusy)
                            await SetNoneIndicator();

                        if (args.Operation == Operation.Add || args.Operation == Operation.Update)
                        {
                            // A non-numeric key throws here. A duplicate code makes
                            // SingleOrDefault throw. Either way the catch below recovers with a
                            // full reload.
                            int code = int.Parse(args.Key);
                            var current = Datasource.Where(x => x.Code == code).SingleOrDefault();

                            if (current == null)
                            {
                                // A new link is inserted at the top only when the notification has
                                // no subscription or names the current one, so links from other
                                // subscriptions stay out of the list.
                                if (args.Subscription == null || (args.Subscription == Session.CurrentSubscription.Id))
                                {
                                    var obj = await Repositories.Links.GetInfo(args.Subscription, code);

                                    if (obj != null)
                                        Datasource.Insert(0, obj);
                                }
                            }
                            else
                            {
                                // The fresh copy replaces the old entry at the same index to keep
                                // its position; if it can't be fetched, the old entry stays.
                                var obj = await Repositories.Links.GetInfo(args.Subscription, code);
                                if (obj != null)
                                {
                                    var index = Datasource.IndexOf(current);
                                    Datasource.RemoveAt(index);
                                    Datasource.Insert(index, obj);
                                }
                            }

                            return;
                        }

                        if (args.Operation == Operation.Delete)
                        {
                            int code = int.Parse(args.Key);
                            var current = Datasource.Where(x => x.Code == code).SingleOrDefault();

                            // Deleting a code that isn't in the list does nothing.
                            if (current != null)
                            {
                                var index = Datasource.IndexOf(current);
                                Datasource.RemoveAt(index);
                            }

                            return;
                        }

                        // Any other operation falls back to rebuilding the whole list.
                        await LoadData();
                    }
                }
                catch (Exception err)
                {
                    // The exception itself is discarded; recovery is always a full reload.
                    _ = err;

                    System.Diagnostics.Debugger.Break();
                    await LoadData();
                }
            }
        }

        /// <summary>
        /// Clears and refills from the repository for the current subscription, so observers see an
        /// empty list briefly before the new items arrive.
        /// </summary>
        private async Task LoadData()
        {
            Datasource.Clear();
            Datasource.AddRange(await Repositories.Links.GetList(Session.CurrentSubscription.Id));
        }

        [RelayCommand]
        private async Task NavigateToUrl(string url)
        {
            // A null or empty URL is ignored; a launcher failure is reported as a short toast with
            // text size 14.
            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    await Launcher.Default.OpenAsync(url);
                }
                catch (Exception) 
                {
                    await Toast.Make(AppResources.ErrorOccurred, ToastDuration.Short, 14).Show();
                }
            }
        }
    }
}
