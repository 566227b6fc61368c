/*
 * Page whose constructor loads the layout declared in its XAML.
 */
using selvaRex.Mobile.Lib.ViewControls.Common;
using selvaRex.Mobile.Lib.ViewModels;
using Nexsoft.Mobile.Framework.Services;

namespace selvaRex.Mobile.Lib.Views;

public partial class NewRequestDocumentPage : ContentPage
{
	public NewRequestDocumentPage()
	{
		// Named XAML elements are null before this call runs.
		InitializeComponent();
	}
}
