/*
 * Builds the messages page, gets its view model from the binding context and gives the view model
 * the page's message list control.
 */
using selvaRex.Mobile.Lib.ViewModels;
using Nexsoft.Mobile.Framework.Extensions;
namespace selvaRex.Mobile.Lib.Views;
public partial class MessagesPage : ContentPage
{
	private MessagesViewModel _viewModel;
	public MessagesPage()
	{
		// Must run first, because it creates the controls declared in XAML, such as listMessages,
		// which the next lines use.
		InitializeComponent();
		_viewModel = this.BindingContext.GetViewModel<MessagesViewModel>();
		_viewModel.MessageModalController = this.listMessages;
		listMessages.Layout.SpanCount = 1;
	}
}
