using ItemTappedEventArgs = Syncfusion.Maui.ListView.ItemTappedEventArgs;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Services;
using selvaRex.Mobile.Lib.Views;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Nexsoft.Mobile.Framework.Extensions;
using Syncfusion.Maui.ListView;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace selvaRex.Mobile.Lib.ViewModels
{
    public partial class CircularsPageViewModel : AppViewModelBase
    {
        #region Initial
        [ObservableProperty]
        private bool unraedFilter;

        [ObservableProperty]
        private string searchFilter;

        [ObservableProperty]
        private bool messageEmptyVisible;

        public CircularsPageViewModel()
        {
            Datasource = new ObservableCollection<CircularInfo>();
        }

        private SfListView lv;

        public ObservableCollection<CircularInfo> Datasource { get; }

        public override async Task OnInitializedAsync()
        {
            Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.Circulars);

            Session.StatusChanged += new Session.SessionStatusChangedEventHandler(StatusChanged);
            Session.DataChanged += DataChanged;

            lv = GetControleValue<SfListView>("lv");
            lv.DataSource.Filter = FilterRecords;

            await LoadData();
        }

        private bool FilterRecords(object record)
        {
            if (record is CircularInfo rec)
            {
                if (UnraedFilter)
                {
                    if (!rec.Unread)
                    {
                        return false;
                    }
                }

                if (string.IsNullOrEmpty(SearchFilter))
                {
                    return true;
                }
                else if (rec.Title.Contains(SearchFilter, StringComparison.CurrentCultureIgnoreCase) ||
                        (rec.Description?.Contains(SearchFilter, StringComparison.CurrentCultureIgnoreCase) ?? false))
                {
                    return true;
                }
            }

            return false;
        }
        private async void StatusChanged(bool status)
        {
            await LoadData();
        }

        protected override void OnUnloaded()
        {
            Session.StatusChanged -= StatusChanged;
            Session.DataChanged -= DataChanged;
        }

        private async void DataChanged(DataChangedArgs args)
        {
            if (args.Subscription != null && args.Subscription == Session.CurrentSubscription?.Id)
            {
                if (args.Batch != null)
                {
                    if (args.Batch.Index == args.Batch.Count)
                    {
                        await LoadData();
                    }
                    return;
                }

                if (args.Type == Models.MessageType.Circulars)
                {
                    try
                    {
                        if (args.Operation == Operation.Add || args.Operation == Operation.Update)
                        {
                            var code = int.Parse(args.Key);
                            var cir = Datasource.Where(x => x.Code == code).SingleOrDefault();
                            if (cir == null)
                            {
                                var ncir = await Repositories.Circular.GetInfo(args.Subscription, code);
                                if (ncir != null)
                                {
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        Datasource.Insert(0, ncir);
                                        lv.RefreshView();
                                    });
                                }
                            }
                            else
                            {
                                var ucir = await Repositories.Circular.GetInfo(args.Subscription, code);
                                if (ucir != null)
                                {
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        var idx = Datasource.IndexOf(cir);
                                        Datasource.RemoveAt(idx);
                                        Datasource.Insert(idx, ucir);
                                        lv.RefreshView();
                                    });
                                }
                            }
                        }
                        else if (args.Operation == Operation.Delete)
                        {
                            var code = int.Parse(args.Key);
                            var cir = Datasource.Where(x => x.Code == code).SingleOrDefault();
                            if (cir != null)
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    var idx = Datasource.IndexOf(cir);
                                    Datasource.RemoveAt(idx);
                                    lv.RefreshView();
                                });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
#if DEBUG
                        Debugger.Break();
#endif
                        await LoadData();
                    }
                }
            }
        }

        public void ApplyFilter()
        {
            lv.DataSource.RefreshFilter();
        }

        #endregion

        private async Task LoadData()
        {
            try
            {
                MessageEmptyVisible = false;
                
                await SetLoadingIndicator(Language.Resources("Waiting").ToString());

                Datasource.Clear();

                if (Session.CurrentSubscription is not null)
                {
                    Datasource.AddRange(await Repositories.Circular.GetList(Session.CurrentSubscription.Id));
                }

                await SetNoneIndicator();
            }
            catch (Exception ex)
            {
#if DEBUG
                Debugger.Break();
#endif
                await SetErrorIndicator(Language.Resources("ErrorOccurred").ToString());
            }
            finally
            {
                MessageEmptyVisible = Datasource?.Count == 0;
            }
        }

        #region Commands


        [RelayCommand]
        public async Task Show(ItemTappedEventArgs args)
        {
            if (args.DataItem is not null)
            {
                var dto = args.DataItem as CircularInfo;
                if (dto.Unread)
                {
                    dto.Unread = false;
                    lv.DataSource.Refresh();
                }

                await Shell.Current.ShowPage<ShowCircularPage>(dto.Code, false);
            }
        }

        [RelayCommand]
        private async Task Filter()
        {
            ApplyFilter();
        }

        #endregion
    }
}
