/*
 * Payment page code-behind; its constructor only builds the user interface declared in XAML.
 */
using CommunityToolkit.Maui.Storage;
using selvaRex.Mobile.Lib.ViewControls.Common;
using Syncfusion.OfficeChart;

namespace selvaRex.Mobile.Lib.Views;

public partial class PaymentPage : ContentPage
{
	public PaymentPage()
	{
		InitializeComponent();
	}
}
