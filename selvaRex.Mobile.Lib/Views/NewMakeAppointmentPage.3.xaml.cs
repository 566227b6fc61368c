/*
 * Sets up the appointment page, binds it to its view model and hands that view model the page's
 * scheduler, plus a check-box item template.
 */
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.ViewModel;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Scheduler;

namespace selvaRex.Mobile.Lib.Views;

public partial class NewMakeAppointmentPage : ContentPage
{
	public NewMakeAppointmentPage(NewMakeAppointmentViewModel viewModel)
	{
		InitializeComponent();
		BindingContext = viewModel;
		// The named scheduler exists only after InitializeComponent has loaded the markup, so this
		// call must come after it.
		viewModel.SetScheduler(scheduler);
	}	

	private static DataTemplate CreateCheckedItemTemplate()
	{
		// Each item gets its own SfCheckBox whose checked state and text follow the item's Checked
		// and Label.
		return new DataTemplate(() =>
		{
			var checkBox = new SfCheckBox();
			checkBox.SetBinding(SfCheckBox.IsCheckedProperty, nameof(CheckedItem.Checked));
			checkBox.SetBinding(ToggleButton.TextProperty, nameof(CheckedItem.Label));
			checkBox.SetValue(ToggleButton.FontSizeProperty, 11d);
			return checkBox;
		});
	}
}
