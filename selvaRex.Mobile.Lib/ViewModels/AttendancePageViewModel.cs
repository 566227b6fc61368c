/*
 * Shows a parent's children as selectable tiles with absence and late counts, and lists the
 * attendance records of the child held in Session.CurrentChildId. LoadData builds the tiles while
 * Children is empty, then hands off to LoadAttendances for the record list. Setting SelectedChild
 * runs UpdateSelection through OnPropertyChanged, which writes the choice back to the session and
 * scrolls the tile strip. Session status changes either reload or clear both collections, and
 * Refresh stores fresh counts from the data service before rebuilding.
 */
using Microsoft.Maui.Controls;
using Humanizer;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Net.Http;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Repositories;
using selvaRex.Mobile.Lib.Services;
using Nexsoft.Mobile.Framework.Extensions;

namespace selvaRex.Mobile.Lib.ViewModels;

public partial class AttendancePageViewModel : AppViewModelBase
{
    /// <summary>
    /// Read only by Refresh, which skips the fetch unless network access is Internet.
    /// </summary>
    private readonly IConnectivity connectivity;

    [ObservableProperty]
    private bool isParent;
    [ObservableProperty]
    private Guid? selectedChild;
   
    [ObservableProperty]
    private string selectedChildName;

    /// <summary>
    /// Looked up by name before LoadData runs, because LoadData sets SelectedChild and
    /// UpdateSelection may call ScrollTo on this view.
    /// </summary>
    private CollectionView childrenCollectionView;
    [ObservableProperty]
    private bool messageEmptyVisible;

    public AttendancePageViewModel(IConnectivity connectivity)
    {
        Datasource = new();
        Children = new();
        this.connectivity = connectivity;
    }
    public bool TeacherVisible { get; set; }

    public ObservableCollection<AttendanceInfo> Datasource { get; }
    public ObservableCollection<TileInfo> Children { get; }
    

    public override async Task OnInitializedAsync()
    {
        Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.Attendance);
        // Falls back to true when the setting has no stored value.
        TeacherVisible = ClientSettings.GetValue(ClientSettings.ShowTeacherName, true);
        childrenCollectionView = GetControleValue<CollectionView>("childrenCollectionView");
        // Removed again in OnUnloaded so the session does not keep calling into an unloaded page.
        Session.StatusChanged += StatusChanged;
        await LoadData();
    }

    /// <summary>
    /// A true status reloads everything, and a false one empties the tiles and the list. LoadData
    /// catches its own exceptions, so this async void handler does not rethrow them.
    /// </summary>
    private async void StatusChanged(bool status)
    {
        if (status)
        {
            await LoadData();
        }
        else
        {
            Children.Clear();
            Datasource.Clear();
        }
    }

    protected override void OnUnloaded()
    {
        Session.StatusChanged -= StatusChanged;
    }
    
    /// <summary>
    /// Keeps the first UpdateSelection pass from scrolling to a tile at index 0, and is cleared at
    /// the end of every pass.
    /// </summary>
    private bool start = true;
    private async Task LoadData()
    {
        try
        {
            // Both collections are bound to the UI, so the work is re-queued on the main thread.
            // The early return lets the caller's await finish before the reload does.
            if (!MainThread.IsMainThread)
            {
                MainThread.BeginInvokeOnMainThread(async () => await LoadData());
                return;
            }
            await SetLoadingIndicator(Language.Resources("Waiting").ToString());
            
            Datasource.Clear();

            if (Session.CurrentSubscription != null)
            {
                // Tiles and IsParent are built only when Children is empty, so Refresh and a false
                // status clear it to force a rebuild.
                if (!Children.Any())
                {
                    IsParent = Session.CurrentSubscription.Profile == Profile.Parent;

                    if (Session.CurrentSubscription.Profile == Profile.Parent)
                    {
                        var absences = await Repositories.Attendances.GetCountByStudent(Session.CurrentSubscription.Id);
                        foreach (var child in Session.CurrentSubscription.GetChildren())
                        {
                            if (child.Features.Any(x => x.Enum == FeatureEnum.Attendance))
                            {
                                // A child with 2 absences and 1 late gets "2 absences + 1 retard",
                                // and a child with no count row gets "0 absences + 0 retards". Two
                                // rows for one student make SingleOrDefault throw, and the catch
                                // below handles it.
                                var result = absences.Where(x => x.student == child.Id)?.Select(x => new {Absence = x.absences, Retard = x.retards}).SingleOrDefault();
                                Children.Add(new TileInfo(child, $"{"absence".ToQuantity(result?.Absence ?? 0)} + {"retard".ToQuantity(result?.Retard ?? 0)}"));
                            }
                        }
                    }
                }
                // The generated setter raises a change only when the value differs, so
                // UpdateSelection runs here only if the selection actually changes.
                SelectedChild = Session.CurrentChildId;
                // Null when the selected id has no tile, and empty when no child is selected.
                SelectedChildName = SelectedChild == null ? string.Empty : Children.SingleOrDefault(x => x.Id == SelectedChild.Value)?.Title;

                await LoadAttendances();
            }

            await SetNoneIndicator();
        }
        catch (Exception)
        {
            Debugger.Break();
            await SetErrorIndicator(Language.Resources("ErrorOccurred").ToString());
        }
    }

    /// <summary>
    /// The empty-message flag is set in finally, so it reflects the cleared list even when the
    /// repository call throws and the exception reaches the caller.
    /// </summary>
    private async Task LoadAttendances()
    {
        try
        {
            MessageEmptyVisible = false;
            Datasource.Clear();
            if (Session.CurrentSubscription != null)
            {
                if (Session.CurrentChildId != null)
                {
                    var attendances = await Repositories.Attendances.GetList(Session.CurrentSubscription.Id, Session.CurrentChildId.Value);
                    Datasource.AddRange(attendances, false);

                    // The subscription's Attendance unread total is recounted only when some
                    // loaded record is still unread.
                    if (attendances?.Any(x => x.Unread) ?? false)
                    {
                        Session.CurrentSubscription.UpdateUnread(FeatureEnum.Attendance, await Repositories.Attendances.UnreadCount(Session.CurrentSubscription.Id));
                    }
                }
            }
        }
        finally
        {
            MessageEmptyVisible = Datasource?.Count == 0;
        }
    }

    /// <summary>
    /// Marks the tile whose id equals SelectedChild, stores that id in Session.CurrentChildId and
    /// scrolls to it. On the first pass a selected tile at index 0 is not scrolled to, while one at
    /// index 3 is; on later passes every selected tile is scrolled to.
    /// </summary>
    private void UpdateSelection()
    {
        foreach (var (item, index) in Children.Select((item, index) => (item, index)))
        {
            var isSelected = Equals(item.Id, SelectedChild);

            if (isSelected)
            {
                Session.CurrentChildId = item.Id;

                if (!start || index != 0)
                {
                    childrenCollectionView.ScrollTo(index);
                }
            }

            item.IsSelected = isSelected;
        }
        
        start = false;
    }

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        if (e.PropertyName == nameof(SelectedChild))
        {
            UpdateSelection();
        }
    }

    [RelayCommand]
    private async Task LoadAttendances(Guid? childId)
    {
        // This goes through UpdateSelection, which writes childId to Session.CurrentChildId before
        // the LoadAttendances call below reads it.
        SelectedChild = childId;

        // A null id clears the name but leaves the current list in place.
        if (!childId.HasValue)
        {
            SelectedChildName = null;
            return;
        }
        
        try
        {
            SelectedChildName = SelectedChild == null ? string.Empty : Children.Where(x => x.Id == SelectedChild.Value).SingleOrDefault()?.Title;
            await LoadAttendances();
        }
        catch (Exception)
        {
            // Failures are swallowed here, and no error indicator is shown.
            Debugger.Break();
        }
    }
    
    [RelayCommand]
    private async Task Refresh()
    {
        try
        {
            // Without a subscription or internet access, only the indicator is reset.
            if (Session.CurrentSubscription != null && connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                await SetLoadingIndicator();
                
                var result = await Services.DataService.GetAbsRet(Session.CurrentSubscription.Id);
                if (result?.Ok == true && result.Value != null)
                {
                    await Repositories.Attendances.Update(Session.CurrentSubscription.Id, result.Value);
                    // Emptying Children is what makes LoadData rebuild the tiles with the new
                    // counts.
                    Children.Clear();
                    await LoadData();
                    // SelectedChild usually keeps its value through the reload, so no change is
                    // raised. This call marks the rebuilt tiles explicitly.
                    UpdateSelection();
                }
            }       
            await SetNoneIndicator();
        }
        catch (Exception)
        {
            await SetErrorIndicator(Language.Resources("ErrorOccurred").ToString());
        }
    }
}
