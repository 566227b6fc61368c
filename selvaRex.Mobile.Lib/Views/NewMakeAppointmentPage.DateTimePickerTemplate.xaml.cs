/*
 * Builds a Syncfusion date-time picker in code, gives it its own name scope, hooks its selection
 * handler and binds its date range to view-model bounds.
 */
#nullable enable
using selvaRex.Mobile.Lib.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Syncfusion.Maui.Picker;

namespace selvaRex.Mobile.Lib.Views;

public partial class NewMakeAppointmentPage : ContentPage
{
    private object LoadDateTimePickerTemplate()
    {
        var adtp = new SfDateTimePicker();

        // The name adtp is registered in a scope owned by this picker.
        var scope = new NameScope();
        NameScope.SetNameScope(adtp, scope);
        ((INameScope)scope).RegisterName("adtp", adtp);
        // An existing StyleId is kept.
        if (adtp.StyleId == null)
        {
            adtp.StyleId = "adtp";
        }

        adtp.DateFormat = (PickerDateFormat)2;
        adtp.TimeFormat = (PickerTimeFormat)0;
        adtp.SelectionChanged += adtp_SelectionChanged;
        // Minutes step by five: 0, 5 … 55.
        adtp.MinuteInterval = 5;

        // Both bindings lack a Source, so they resolve against the picker's BindingContext.
        adtp.SetBinding(
            SfDateTimePicker.MinimumDateProperty,
            new Binding(nameof(NewMakeAppointmentPageViewModel.MinimumAvaibilityDate)));

        adtp.SetBinding(
            SfDateTimePicker.MaximumDateProperty,
            new Binding(nameof(NewMakeAppointmentPageViewModel.MaximumAvaibilityDate)));

        return adtp;
    }
}
