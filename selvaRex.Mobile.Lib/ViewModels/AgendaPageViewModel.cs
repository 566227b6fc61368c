/*
 * Feeds a scheduler with appointments and lets the user add or edit one in a popup. The
 * scheduler's query command passes its visible dates, which go to the events repository for the
 * current subscription. Each returned event whose Id is not already shown becomes a
 * SchedulerAppointment. Saving the popup's Model through the repository clears the collection and
 * re-runs the last query with the arguments kept from it.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Nexsoft.Mobile.Framework.MVVM;
using Syncfusion.Maui.Scheduler;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Maui.Views;
using selvaRex.Mobile.Lib.Services;
using selvaRex.Mobile.Lib.Views;
using CommunityToolkit.Maui.Core.Extensions;
using System.Runtime.CompilerServices;

namespace selvaRex.Mobile.Lib.ViewModels
{
    public partial class AgendaPageViewModel : AppViewModelBase
    {
        public AgendaPageViewModel()
        {
            Events = [];
            // The can-execute check always returns true, so the scheduler may query on every
            // change of view.
            QueryAppointmentsCommand = new Command<object>(LoadMoreAppointments, CanLoadMoreAppointments);
        }

        public override async Task OnInitializedAsync()
        {
            // With no current subscription the null-conditional leaves Title null.
            Title = Session.CurrentSubscription?.GetFeatureTitle(Models.FeatureEnum.Agenda);
        }

        [ObservableProperty]
        DateTime? selectedDate;

        [ObservableProperty]
        bool showBusyIndicator;

        [ObservableProperty]
        Models.EventData model;

        [ObservableProperty]
        private bool popupIsOpen;


        public ObservableCollection<SchedulerAppointment> Events { get; init; }
        public ICommand QueryAppointmentsCommand { get; set; }
        /// <summary>
        /// Holds the last query argument so UpdateEvent can repeat the same query after clearing
        /// Events.
        /// </summary>
        private object visibleDates;

        private bool CanLoadMoreAppointments(object obj)
        {
            return true;
        }

        private async void LoadMoreAppointments(object obj)
        {
            ShowBusyIndicator = true;
            visibleDates = obj;
            // The argument is expected to be the scheduler's query event args; only its
            // VisibleDates reach the repository.
            ReadOnlyCollection<DateTime> dateTimeCollection = (obj as SchedulerQueryAppointmentsEventArgs).VisibleDates;
            var events = await Repositories.Events.GetList(Session.CurrentSubscription.Id, dateTimeCollection);
            foreach (var data in events)
            {
                // Events keeps growing across queries, so this Id check stops overlapping ranges
                // from adding the same event twice; for example, event 5 seen in two adjacent
                // views is added once.
                if (!Events.Any(x => Equals(x.Id, data.Id)))
                {
                    // Events with no type get dark blue, and white text is set on every
                    // appointment.
                    Events.Add(new SchedulerAppointment
                    {
                        Id = data.Id,
                        StartTime = data.StartTime,
                        EndTime = data.EndTime,
                        Subject = data.Subject,
                        Background = data.Type == null ? Brush.DarkBlue : data.Type.Color.GetBrush(Brush.DarkBlue),
                        IsAllDay = data.IsAllDay,
                        RecurrenceRule = data.RecurrenceRule,
                        IsReadOnly = data.IsReadonly,
                        TextColor = Colors.White
                    });
                }
            }
            ShowBusyIndicator = false;
        }

        [RelayCommand]
        private async Task AddNewEvent()
        {
            // Start and end both take the selected date, or today at midnight, giving a
            // zero-length event for the popup to edit.
            Model = new()
            {
                StartTime = SelectedDate.HasValue ? SelectedDate.GetValueOrDefault() : DateTime.Now.Date,
                EndTime = SelectedDate.HasValue ? SelectedDate.GetValueOrDefault() : DateTime.Now.Date,
                IsAllDay = false,
            };

            this.PopupIsOpen = true;
        }

        // Saves the popup's event in the device calendar, then asks again for the visible dates.
        [RelayCommand]
        private async Task UpdateEvent()
        {
            // On a failed save Events is left as it is.
            if (!await Repositories.Events.UpdateEvent(Session.CurrentSubscription.Id, Model)) return;
            // Clearing first is needed because the Id check would otherwise keep the old copy of
            // the edited event.
            Events.Clear();
            LoadMoreAppointments(visibleDates);
        }
    }
}
