/*
 * Builds a data template that shows each checked item as a small Syncfusion checkbox bound to the
 * item's Checked flag and Label text.
 */
using selvaRex.Mobile.Lib.Models;
using Microsoft.Maui.Controls;

namespace selvaRex.Mobile.Lib.Views;

public partial class NewMakeAppointmentPage : ContentPage
{
        private static DataTemplate CreateCheckedItemTemplate()
        {
            // The factory runs for each rendered item, so every item gets its own checkbox whose
            // bindings resolve against that item.
            return new DataTemplate(() =>
            {
                var checkBox = new Syncfusion.Maui.Buttons.SfCheckBox();
                checkBox.SetBinding(Syncfusion.Maui.Buttons.SfCheckBox.IsCheckedProperty, new Binding(nameof(CheckedItem.Checked)));
                checkBox.SetBinding(Syncfusion.Maui.Buttons.ToggleButton.TextProperty, new Binding(nameof(CheckedItem.Label)));
                // Font size is set once, not bound, so it is the same for every item.
                checkBox.SetValue(Syncfusion.Maui.Buttons.ToggleButton.FontSizeProperty, 11.0);

                return checkBox;
            });
        }
}
