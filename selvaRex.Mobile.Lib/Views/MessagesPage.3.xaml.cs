/*
 * Defines part of a page whose constructor builds its XAML-declared layout, and which holds one
 * shared template for empty, transparent spacer rows.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using selvaRex.Mobile.Abstractions.Helpers;
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.Messages;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.ViewModels;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace selvaRex.Mobile.Lib.Views;

public partial class MessagesPage : ContentPage
{
	/// <summary>
	/// Static, so every page instance shares this one template; each time it is used, its factory
	/// builds a fresh empty Grid 56 units tall.
	/// </summary>
	private static readonly DataTemplate SpacerItemTemplate = new DataTemplate(() => new Grid
	{
		HeightRequest = 56d,
		Background = Brush.Transparent
	});

	public MessagesPage()
	{
		// Builds the layout from the XAML, so this must run before any code uses elements declared
		// there.
		InitializeComponent();
	}
}
