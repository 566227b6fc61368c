/*
 * Lists one student's schoolbag entries for one subject and keeps them current. OnInitializedAsync
 * reads Matiere and Student, so both must be set before it runs; it loads the type and period
 * choices, picks a default period, then fills Datasource through LoadData. Session events trigger
 * either a full reload or a single-item insert, replace or removal, with collection edits done on
 * the main thread. FilterRecords combines the unread flag, period, type and search text, and
 * re-runs when the Filter command calls ApplyFilter.
 */
using ItemTappedEventArgs = Syncfusion.Maui.ListView.ItemTappedEventArgs;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Repositories;
using selvaRex.Mobile.Lib.Services;
using selvaRex.Mobile.Lib.Views;
using Nexsoft.Mobile.Framework.Extensions;
using Syncfusion.Maui.ListView;
using System.Collections.ObjectModel;

namespace selvaRex.Mobile.Lib.ViewModels;

public partial class SchoolbagMatierePageViewModel : AppViewModelBase
{
    public ObservableCollection<SchoolbagInfo> Datasource { get; }

    public ObservableCollection<SchoolbagType> TypesDatasource { get; }

    public ObservableCollection<Periode> PeriodesDatasource { get; }

    [ObservableProperty]
    private Subject matiere;

    [ObservableProperty]
    private StudentUser student;

    [ObservableProperty]
    private bool unraedFilter;

    [ObservableProperty]
    private string searchFilter;

    [ObservableProperty]
    private SchoolbagType selectedType;

    [ObservableProperty]
    private Periode selectedPeriode;
    private SfListView lv;

    public SchoolbagMatierePageViewModel()
    {
        Datasource = [];
        TypesDatasource = [];
        PeriodesDatasource = [];
    }

    public override async Task OnInitializedAsync()
    {
        // Subscription Feature Title
        Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.Schoolbag) + " (" + Matiere.Name + ")";

        // Register Events
        Session.StatusChanged += StatusChanged;
        Session.DataChanged += DataChanged;

        // UI controls
        lv = GetControleValue<SfListView>(nameof(lv));
        // FilterRecords reads the filter properties when it runs, so changing them has no visible
        // effect until ApplyFilter refreshes the filter.
        lv.DataSource.Filter = FilterRecords;

        // Types
        SelectedType = new SchoolbagType
        {
            Code = -1,
            Name = new Language("(Tous les types)")
        };
        // This entry with code -1 stands for "all types"; FilterRecords treats code -1 as no type
        // restriction.
        TypesDatasource.Add(SelectedType);
        TypesDatasource.AddRange(await Repositories.Schoolbag.GetAllTypes());

        // Periodes
        PeriodesDatasource.AddRange(await Repositories.Schoolbag.GetAllPeriodes());
        // The current month picks the default period code: February to August give 2, while
        // January and September to December give 1. For example, March gives 2 and October gives
        // 1.
        var periodeCode = (DateTime.Now.Month < 9) && (DateTime.Now.Month != 1) ? 2 : 1;
        // If no period has that code, the last loaded period is used; if none were loaded,
        // SelectedPeriode is null.
        SelectedPeriode = PeriodesDatasource.SingleOrDefault(x => x.Code == periodeCode) ?? PeriodesDatasource.LastOrDefault();

        await LoadData();
    }

    private async void StatusChanged(bool status)
    {
        await LoadData();
    }

    protected override void OnUnloaded()
    {
        // Detaches the handlers attached in OnInitializedAsync, so an unloaded page no longer
        // reloads on session events.
        Session.StatusChanged -= StatusChanged;
        Session.DataChanged -= DataChanged;
    }

    private async void DataChanged(DataChangedArgs args)
    {
        // Messages for any other subscription, or with no subscription, are ignored.
        if (args.Subscription is not null && args.Subscription == Session.CurrentSubscription?.Id)
        {
            if (args.Batch is not null)
            {
                // During a batch, only the last message reloads the list, for example Index 5 of
                // Count 5, instead of reloading once per message.
                if (args.Batch.Index == args.Batch.Count)
                {
                    await LoadData();
                }
            }
            else if ((args.Type == Models.MessageType.Schoolbag) && (args.Student == Student.Id) && (int.Parse(args.Tag?.ToString() ?? "0") == Matiere.Code))
            {
                // Only schoolbag messages for this student and subject reach here; a missing Tag
                // counts as 0. Any exception in this block, such as a malformed Key, is swallowed
                // and the list stays unchanged.
                try
                {
                    if ((args.Operation == Operation.Add) || (args.Operation == Operation.Update))
                    {
                        Guid id = Guid.Parse(args.Key);
                        // SingleOrDefault throws if two entries share the UId, and the catch below
                        // absorbs that.
                        SchoolbagInfo sb = Datasource.Where(x => x.UId == id).SingleOrDefault();
                        if (sb is null)
                        {
                            // The item is fetched again from the repository; if no SchoolbagInfo
                            // comes back, nothing changes.
                            if (await Repositories.Schoolbag.GetInfo(args.Subscription.Value, id) is SchoolbagInfo nsb)
                            {
                                // The bound collection and list view are modified on the main
                                // thread because this handler may run elsewhere.
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    // New entries go to the top of the list.
                                    Datasource.Insert(0, nsb);
                                    lv.DataSource.Refresh();
                                });
                            }
                        }
                        else
                        {
                            if (await Repositories.Schoolbag.GetInfo(args.Subscription.Value, id) is SchoolbagInfo usb)
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    // The entry is replaced at the same position, so the order of
                                    // the list is kept.
                                    var index = Datasource.IndexOf(sb);
                                    Datasource.RemoveAt(index);
                                    Datasource.Insert(index, usb);
                                    lv.DataSource.Refresh();
                                });
                            }
                        }
                    }
                    else if (args.Operation == Operation.Delete)
                    {
                        Guid id = Guid.Parse(args.Key);
                        SchoolbagInfo sb = Datasource.Where(x => x.UId == id).SingleOrDefault();
                        if (sb is not null)
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                var index = Datasource.IndexOf(sb);
                                Datasource.RemoveAt(index);
                                lv.DataSource.Refresh();
                            });
                        }
                    }
                }
                catch (Exception)
                { }
            }
        }
    }

    /// <summary>
    /// Records that are not SchoolbagInfo are rejected, and when the unread filter is on, read
    /// entries are rejected first. Every remaining branch requires the entry's period to match
    /// SelectedPeriode. The branches then add a type match unless the type code is -1, and a text
    /// match unless the search is empty. Text matches Title or Description, ignoring case in the
    /// current culture; a null Description never matches.
    /// </summary>
    private bool FilterRecords(object record)
    {
        if (record is SchoolbagInfo sb)
        {
            if (UnraedFilter)
            {
                if (!sb.Unread)
                {
                    return false;
                }
            }
            if (string.IsNullOrEmpty(SearchFilter) && (SelectedType.Code == -1))
            {
                return sb.Periode.Code == SelectedPeriode?.Code;
            }
            else if (SelectedType.Code == -1)
            {
                return (sb.Periode.Code == SelectedPeriode?.Code) && (sb.Title.Contains(SearchFilter, StringComparison.CurrentCultureIgnoreCase) || (sb.Description?.Contains(SearchFilter, StringComparison.CurrentCultureIgnoreCase) ?? false));
            }
            else if (string.IsNullOrEmpty(SearchFilter))
            {
                return (sb.Periode.Code == SelectedPeriode?.Code) && (sb.Type.Code == SelectedType.Code);
            }
            else
            {
                return ((sb.Periode.Code == SelectedPeriode?.Code) && (sb.Type.Code == SelectedType.Code)) && (sb.Title.Contains(SearchFilter, StringComparison.CurrentCultureIgnoreCase) || (sb.Description?.Contains(SearchFilter, StringComparison.CurrentCultureIgnoreCase) ?? false));
            }
        }
        return false;
    }

    public void ApplyFilter()
    {
        lv.DataSource.RefreshFilter();
    }

    /// <summary>
    /// The list is cleared before refilling; with no current subscription it stays empty and the
    /// indicator is still reset. Failures show a localized error indicator instead.
    /// </summary>
    private async Task LoadData()
    {
        try
        {
            await SetLoadingIndicator(Language.Resources("Waiting").ToString());

            Datasource.Clear();
            if (Session.CurrentSubscription is not null)
            {
                Datasource.AddRange(await Repositories.Schoolbag.GetList(Session.CurrentSubscription.Id, Student.Id, Matiere.Code));
            }

            await SetNoneIndicator();
        }
        catch (Exception ex)
        {
            _ = ex;
            System.Diagnostics.Debugger.Break();
            await SetErrorIndicator(Language.Resources("ErrorOccurred").ToString());
        }
    }

    [RelayCommand]
    public async Task Show(ItemTappedEventArgs args)
    {
        // Only record items count, not other item kinds of the list view.
        if ((args is not null) && (args.ItemType == ItemType.Record))
        {
            SchoolbagInfo sb = (SchoolbagInfo)args.DataItem;
            if (sb.Unread)
            {
                // The entry is marked read locally and the list is refreshed before navigation, so
                // the unread filter and display reflect it on return.
                sb.Unread = false;
                lv.DataSource.Refresh();
            }
            await Shell.Current.ShowPage<ShowSchoolbagPage>(sb.Id, false);
        }
    }

    [RelayCommand]
    private async Task Filter()
    {
        ApplyFilter();
    }
}
