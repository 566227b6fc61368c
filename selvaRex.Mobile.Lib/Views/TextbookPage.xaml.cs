/*
 * Switches the page between a calendar view and a list view according to the bound
 * TextbookPageViewModel's SelectedView. On binding, the page relays the view model's SelectedView
 * changes into its own OnPropertyChanged. A value of 0 builds the calendar once; any other value
 * sets the list template and runs FilterDatasourceCommand. The calendar sends each visible date
 * range to FilterDailyLoadCommand, and the switch and combo box handlers forward to filter
 * commands on the same view model.
 */
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.ViewModels;
using Nexsoft.Core.Utilities.Extensions;
using Syncfusion.Maui.Calendar;
using Syncfusion.Maui.DataSource.Extensions;

namespace selvaRex.Mobile.Lib.Views;

public partial class TextbookPage : ContentPage
{

    /// <summary>
    /// Stays null until InitCalendar first builds it; the null check there keeps it from being
    /// built twice.
    /// </summary>
    SfCalendar _calendar;
    public TextbookPage()
    {
        InitializeComponent();
        dailyList.ItemTemplate = CreateDailySummaryTemplate();
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        if (BindingContext is not TextbookPageViewModel vm) return;
        // Relays only SelectedView changes so the OnPropertyChanged override below can swap views.
        vm.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(vm.SelectedView)) OnPropertyChanged(e.PropertyName); };
        // Raised at once so the starting view is set up without waiting for the view model to
        // change.
        OnPropertyChanged(nameof(vm.SelectedView));
    }

    private async void Switch_Toggled(object sender, Syncfusion.Maui.Buttons.SwitchStateChangedEventArgs e)
    {
        if (BindingContext is TextbookPageViewModel vm)
        {
            // Turning the switch on passes true and awaits the command; turning it off passes null
            // and returns without awaiting.
            if (e.IsOn)
            {
                await vm.FiltreNonParafeCommand.ExecuteAsync(e.IsOn);
            }
            else
            {
                vm.FiltreNonParafeCommand.Execute(null);
            }
        }
    }

    private async void cmbMat_SelectionChanged(object sender, Syncfusion.Maui.Inputs.SelectionChangedEventArgs e)
    {
        if (BindingContext is TextbookPageViewModel vm)
        {
            if (vm.SelectedMatiere is not null)
            {
                // The template is set only when none exists yet; this branch and the SelectedView
                // branch share it, so whichever runs first assigns it. The as cast leaves it null
                // if the resource is not a DataTemplate.
                if (lv.ItemTemplate == null)
                {
                    var temp = this.Resources["FichesTemplate"];
                    if (temp != null)
                    {
                        lv.ItemTemplate = temp as DataTemplate;
                    }
                }
                await vm.FilterDatasourceCommand.ExecuteAsync(null);
            }
        }
    }

    protected override void OnPropertyChanged(string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        // Reached both from MAUI's own notifications and from the view model events relayed in
        // OnBindingContextChanged.
        if (propertyName == nameof(TextbookPageViewModel.SelectedView))
        {
            if (BindingContext is TextbookPageViewModel vm)
            {
                if (vm.SelectedView == 0)
                {
                    InitCalendar();
                }
                else
                {
                    if (lv.ItemTemplate == null)
                    {
                        var temp = this.Resources["FichesTemplate"];
                        if (temp != null)
                        {
                            lv.ItemTemplate = temp as DataTemplate;
                        }
                    }
                    vm.FilterDatasourceCommand.Execute(null);
                }
            }
        }
    }
    /// <summary>
    /// Builds the calendar lazily and wires its events and data before showing it in
    /// calendarContainer.
    /// </summary>
    private async void InitCalendar()
    {
        // If the binding context is not yet the view model, nothing is built, and a later
        // SelectedView of 0 tries again.
        if (_calendar is null && BindingContext is TextbookPageViewModel vm)
        {
            _calendar = new SfCalendar()
            {
                ViewMode = CalendarViewMode.WeekView,
                ShowWeekNumber = true,
                View = CalendarView.Year,
                TodayHighlightColor = Colors.Transparent,
                HideTrailingAndLeadingDates = true,
                MinViewsCount = 1,
                MaxViewsCount = 1
            };

            // This event is triggered when tapping on the calendar header.

            _calendar.HeaderTapped += (s, e) =>
                {
                    // Both branches assign WeekView, so a header tap leaves week mode in place
                    // whatever the current view is.
                    if (_calendar.View == CalendarView.Month)
                        _calendar.ViewMode = CalendarViewMode.WeekView;
                    else
                        _calendar.ViewMode = CalendarViewMode.WeekView;
                };

            _calendar.HeaderView = new CalendarHeaderView()
            {
                TextStyle = new CalendarTextStyle()
                {
                    FontSize = 14
                }
            };

            // This event is triggered when the view in the calendar is changed.
            _calendar.ViewChanged += (s, e) =>
            {
                if (_calendar != null)
                {
                    // The first and last visible dates bound the range; for a week view that is
                    // the seven days shown. First and Last need at least one visible date.
                    var start = e.VisibleDates.First().Date;
                    var end = e.VisibleDates.Last().Date;
                    vm.FilterDailyLoadCommand.Execute((start, end));
                }
            };


            // nameof with a member path yields only the last name, so SubjectMapping is
            // "LibelleMatiere". The start and end times also serve as time zone mappings.
            await _calendar.SetDataAsync(() => ((TextbookPageViewModel)BindingContext).MyTimetable,
                new CalendarEventMappingSettingsCollection<ScheduleSubject>
                {
                    SubjectMapping = nameof(ScheduleSubject.Subject.LibelleMatiere),
                    StartTimeZoneMapping = nameof(ScheduleSubject.HeureDebut),  // Start time zone of the event 
                    EndTimeZoneMapping = nameof(ScheduleSubject.HeureFin),      // End time zone of the event 
                    StartTimeMapping = nameof(ScheduleSubject.HeureDebut),      // Start time of the event 
                    EndTimeMapping = nameof(ScheduleSubject.HeureFin),          // End time of the event 
                    AllDayMapping = nameof(ScheduleSubject.IsAllDayEvent),      // Check particular event happens whole day or not.
                },
            new List<string>
                {
                    nameof(ScheduleSubject.Subject.LibelleMatiere)
                });

            // The calendar is shown only after the data setup has been awaited.
            calendarContainer.Content = _calendar;
        }
    }
}
