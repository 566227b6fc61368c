/*
 * Handles view-side events for the appointment booking page. It clears selection in four
 * collection views when they lose focus, and on a long press in the stop grid it swaps the
 * add-stop popup for the update-stop popup unless the phone is locked. It also builds a label
 * template showing each bound item as wrapped text, flags the view model busy when the destination
 * picker gets focus, and centres the map on the welcoming destination. The picker and map handlers
 * cast BindingContext, so it must be a NewMakeAppointmentPageViewModel.
 */
using selvaRex.Mobile.Lib.Constanst;
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.ViewModels;
using Syncfusion.Maui.Expander;
using Syncfusion.Maui.DataGrid;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.Picker;
using Syncfusion.Maui.Scheduler;
using System.Linq;
using Syncfusion.Maui.Buttons;
namespace selvaRex.Mobile.Lib.Views
{
    public partial class NewMakeAppointmentPage : ContentPage
    {
        private void GestCollectionView_Unfocused(object sender, FocusEventArgs e)
        {
            // Clearing the selection means a later tap on the same item counts as a new selection.
            GestCollectionView.SelectedItem = null;
        }

        private void EscortCollectionView_Unfocused(object sender, FocusEventArgs e)
        {
            EscortCollectionView.SelectedItem = null;
        }

        private void RouteCollectionView_Unfocused(object sender, FocusEventArgs e)
        {
            RouteCollectionView.SelectedItem = null;
        }

        private void SelectedGuestCollectionView_Unfocused(object sender, FocusEventArgs e)
        {
            SelectedGuestCollectionView.SelectedItem = null;
        }

        private async void StopDataGrid_LongPress(object sender, GridLongPressEventArgs e)
        {
            if (CurrentUser.PhoneLocked)
                return;
            // Closing the add popup first keeps only one stop popup open.
            AddStopTransportPopup.IsOpen = false;
            UpdateStopTransportPopup.IsOpen = true;
        }

        private static DataTemplate CreateTextItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    LineBreakMode = LineBreakMode.WordWrap,
                    Margin = new Thickness(10, 5),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                // The "." path binds to the item itself, so each item's own value becomes the
                // label text.
                label.SetBinding(Label.TextProperty, ".");
                return label;
            });
        }
    }

    public partial class NewMakeAppointmentPage : ContentPage
    {
        async Task PickerClicked(object sender, FocusEventArgs args)
        {
            // Only the picker whose AutomationId equals the DestinationPicker name sets IsBusy.
            if (sender is SfPicker sfPicker)
                if (sfPicker.AutomationId == nameof(DestinationPicker))
                    ((NewMakeAppointmentPageViewModel)BindingContext).IsBusy = true;
        }

        private void MapButton_OnClicked(object? sender, EventArgs e)
        {
            // First() throws if the map has no pins, so at least one pin must already exist.
            Map.Pins.First().Location =
                ((NewMakeAppointmentPageViewModel)BindingContext).WelcomingDateinationInfo.Location;

            // The view spans 1.5 degrees of latitude and longitude around the location.
            Map.MoveToRegion(
                new Microsoft.Maui.Maps.MapSpan(((NewMakeAppointmentPageViewModel)BindingContext).WelcomingDateinationInfo.Location,
                    1.5, 1.5));

            ((NewMakeAppointmentPageViewModel)BindingContext).SelectedMapLocation = ((NewMakeAppointmentPageViewModel)BindingContext).WelcomingDateinationInfo.Location;
        }
    }
}
