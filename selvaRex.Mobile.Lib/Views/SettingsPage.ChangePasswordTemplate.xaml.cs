/*
 * Builds the change-password panel of the settings page in code: a six-row grid holding a title,
 * old and new password entries each followed by a hint label, and an error label. The entries and
 * the error label bind by property name to the grid's inherited binding context. Styles come from
 * FindStyle, which checks page resources before application resources.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Mvvm.Messaging;
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.ViewModels;
using Nexsoft.Mobile.Framework.Converters;

namespace selvaRex.Mobile.Lib.Views;

public partial class SettingsPage : ContentPage
{

	#region Templates
	private object LoadChangePasswordTemplate()
	{
		var grid = new Grid
		{
			RowDefinitions =
			{
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto)
			},
			Margin = new Thickness(10)
		};

		// No row is set, so the title sits in the default row 0.
		var titleLabel = new Label
		{
			Text = "Souhaitez-vous changer votre mot de passe selvaRex ?",
			Style = FindStyle("SubTitleStyle"),
			HorizontalOptions = LayoutOptions.Center,
			Margin = new Thickness(5, 10)
		};
		grid.Children.Add(titleLabel);

		var passwordEntry = new Entry
		{
			IsPassword = true,
			Placeholder = "Ancien Mot de passe"
		};
		// Entry.Text binds two-way by default, so typed text is written back to Password.
		passwordEntry.SetBinding(Entry.TextProperty, new Binding(nameof(SettingsPageViewModel.Password)));
		Grid.SetRow(passwordEntry, 1);
		grid.Children.Add(passwordEntry);

		var passwordComment = new Label
		{
			Text = "Votre ancien Mot de passe selvaRex",
			Style = FindStyle("CommentStyle")
		};
		Grid.SetRow(passwordComment, 2);
		grid.Children.Add(passwordComment);

		var newPasswordEntry = new Entry
		{
			IsPassword = true,
			Placeholder = "Nouveau Mot de passe"
		};
		newPasswordEntry.SetBinding(Entry.TextProperty, new Binding(nameof(SettingsPageViewModel.NewPassword)));
		Grid.SetRow(newPasswordEntry, 3);
		grid.Children.Add(newPasswordEntry);

		var newPasswordComment = new Label
		{
			Text = "Votre nouveau Mot de passe selvaRex",
			Style = FindStyle("CommentStyle")
		};
		Grid.SetRow(newPasswordComment, 4);
		grid.Children.Add(newPasswordComment);

		var messageLabel = new Label
		{
			LineBreakMode = LineBreakMode.WordWrap,
			Style = FindStyle("ErrorStyle"),
			Margin = new Thickness(10),
			Padding = new Thickness(10, 5)
		};
		Grid.SetRow(messageLabel, 5);
		messageLabel.SetBinding(Label.TextProperty, new Binding(nameof(SettingsPageViewModel.Message)));
		// Text and visibility both come from Message, with visibility passed through
		// StringNotEmptyConverter.
		messageLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(SettingsPageViewModel.Message), converter: new StringNotEmptyConverter()));
		grid.Children.Add(messageLabel);

		return grid;
	}

	/// <summary>
	/// A page-level style shadows an application style with the same key.
	/// </summary>
	private Style FindStyle(string key)
	{
		if (Resources.TryGetValue(key, out var value))
			return (Style)value;

		// The null-conditional operator covers the case where there is no current application.
		var appResources = Application.Current?.Resources;
		if (appResources != null && appResources.TryGetValue(key, out value))
			return (Style)value;

		// A null Style leaves the control with no explicit style.
		return null;
	}
	#endregion
}
