/*
 * Builds the public page: the constructor loads the XAML-defined layout, and a helper assembles a
 * vertical stack of controls whose values come from bindings resolved against the page's binding
 * context.
 */
using Syncfusion.Maui.Popup;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.ViewModels;
using FluentValidation;

namespace selvaRex.Mobile.Lib.Views;

public partial class PublicPage : ContentPage
{
	public PublicPage()
	{
		InitializeComponent();
	}

	private View BuildPublicForm()
	{
		var subscriptionLabel = new Label();
		subscriptionLabel.SetBinding(Label.TextProperty, new Binding("SelectedSubscription.Name"));

		var passwordEntry = new Entry { IsPassword = true };
		// Two-way binding writes typed text back to the Password property, while IsPassword masks
		// it on screen.
		passwordEntry.SetBinding(Entry.TextProperty, new Binding(nameof(PublicPageViewModel.Password), BindingMode.TwoWay));

		var messageEntry = new Entry();
		messageEntry.SetBinding(Entry.TextProperty, new Binding(nameof(PublicPageViewModel.Message), BindingMode.TwoWay));

		// The entry above and this editor both bind two-way to Message, so both controls read and
		// write the same property.
		var messageEditor = new Editor();
		messageEditor.SetBinding(Editor.TextProperty, new Binding(nameof(PublicPageViewModel.Message), BindingMode.TwoWay));

		return new VerticalStackLayout
		{
			Children =
			{
				subscriptionLabel,
				passwordEntry,
				messageEntry,
				messageEditor
			}
		};
	}
}
