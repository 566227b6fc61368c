/*
 * Constructs the textbook content page, loading its layout from XAML.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Layouts;
using selvaRex.Mobile.Lib.Constants;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.ViewControls.Common;
using selvaRex.Mobile.Lib.ViewModels;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.Popup;

namespace selvaRex.Mobile.Lib.Views;

public partial class TextbookPage : ContentPage
{
	public TextbookPage()
	{
		// Builds the XAML controls and sets their named fields, so any code using them must come
		// after this call.
		InitializeComponent();
	}
}
