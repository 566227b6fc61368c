/*
 * Code-behind page whose constructor only loads its XAML layout.
 */
using selvaRex.Mobile.Lib.ViewModels;
using System.Diagnostics.CodeAnalysis;

namespace selvaRex.Mobile.Lib.Views;

public partial class LinksPage : ContentPage
{
	public LinksPage()
	{
		// Builds controls declared in the paired XAML.
		InitializeComponent();

	}
}
