/*
 * Builds, in code, the row view for each sent message in the outbox list. A row shows a status
 * icon, the recipients, a date, and a details block with an attachment marker, subject, body text
 * and status, followed by a thin separator. Every value is bound to a MessageOutboxInfo property,
 * so one tree serves any row once its BindingContext is set. Styles and colours come only from the
 * application resource dictionary, so a missing key leaves that property null.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Storage;
using Polly;
using System.Runtime.CompilerServices;
using Nexsoft.Core.Utilities;
using selvaRex.Mobile.Lib.ViewModels;
using selvaRex.Mobile.Lib.ViewControls;
using selvaRex.Mobile.Lib.ViewControls.Common;
using selvaRex.Mobile.Lib;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Services;
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Abstractions;
namespace selvaRex.Mobile.Lib.Views;
public partial class MessagesPage : Microsoft.Maui.Controls.ContentPage {
	private sealed partial class OutboxItemTemplate {
		/// <summary>
		/// Returns a new view tree on each call; the MessagesPage constructor passes it as the
		/// DataTemplate factory, so every realized row gets its own views.
		/// </summary>
		internal object LoadDataTemplate() {
			// Row 0 holds the message content and row 1 the separator.
			var root = new Grid {
				RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) }
			};

			// Icon, recipients and date sit in row 0 across the Auto, Star and Auto columns; the
			// details grid fills row 1 from column 1 across two columns, leaving column 0 under
			// the icon empty.
			var content = new Grid {
				Padding = new Thickness(5),
				ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
				RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) }
			};

			var statusIcon = new selvaRex.Mobile.Lib.ViewControls.Common.Icon();
			statusIcon.SetBinding(selvaRex.Mobile.Lib.ViewControls.Common.Icon.GlyphProperty, new Binding(nameof(MessageOutboxInfo.Icon)));
			statusIcon.SetBinding(selvaRex.Mobile.Lib.ViewControls.Common.Icon.ColorProperty, new Binding(nameof(MessageOutboxInfo.Color)));
			// The glyph size and the height and width requests all use 24, so the icon keeps a
			// fixed 24-by-24 box whatever the glyph.
			statusIcon.SetValue(selvaRex.Mobile.Lib.ViewControls.Common.Icon.SizeProperty, 24d);
			statusIcon.HeightRequest = 24d;
			statusIcon.WidthRequest = 24d;
			content.Children.Add(statusIcon);

			var recipientsLabel = new Label {
				Style = (Style)FindResource("SubTitleStyle"),
				Margin = new Thickness(5d, 3d),
				VerticalOptions = LayoutOptions.Center
			};
			// The To value goes through MessageUsersConverter before it reaches the label.
			recipientsLabel.SetBinding(Label.TextProperty, new Binding(nameof(MessageOutboxInfo.To), converter: new MessageUsersConverter()));
			Grid.SetColumn(recipientsLabel, 1);
			content.Children.Add(recipientsLabel);

			var date = new Date {
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Start
			};
			date.SetBinding(Date.ValueProperty, new Binding(nameof(MessageOutboxInfo.Date)));
			Grid.SetColumn(date, 2);
			content.Children.Add(date);

			var details = new Grid {
				RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) }
			};
			Grid.SetRow(details, 1);
			Grid.SetColumn(details, 1);
			Grid.SetColumnSpan(details, 2);

			var subjectLine = new HorizontalStackLayout { Spacing = 2d };

			var attachmentIcon = new selvaRex.Mobile.Lib.ViewControls.Common.Icon {
				VerticalOptions = LayoutOptions.Center
			};
			attachmentIcon.SetValue(selvaRex.Mobile.Lib.ViewControls.Common.Icon.GlyphProperty, "\uE824");
			attachmentIcon.SetValue(selvaRex.Mobile.Lib.ViewControls.Common.Icon.ColorProperty, Colors.CornflowerBlue);
			// The glyph and colour are fixed; only visibility is bound, so the icon shows only
			// when HasAttachments is true.
			attachmentIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(MessageOutboxInfo.HasAttachments)));
			attachmentIcon.SetValue(selvaRex.Mobile.Lib.ViewControls.Common.Icon.SizeProperty, 12d);
			subjectLine.Children.Add(attachmentIcon);

			var subjectLabel = new Label {
				LineBreakMode = LineBreakMode.TailTruncation,
				Style = (Style)FindResource("LabelStyle"),
				VerticalOptions = LayoutOptions.Center
			};
			subjectLabel.SetBinding(Label.TextProperty, new Binding(nameof(MessageOutboxInfo.Subject)));
			subjectLine.Children.Add(subjectLabel);
			details.Children.Add(subjectLine);

			var bodyLabel = new Label {
				Style = (Style)FindResource("CommentStyle"),
				LineBreakMode = LineBreakMode.TailTruncation
			};
			// Body passes through HtmlToTextConverter, and tail truncation keeps it on one line.
			bodyLabel.SetBinding(Label.TextProperty, new Binding(nameof(MessageOutboxInfo.Body), converter: new HtmlToTextConverter()));
			Grid.SetRow(bodyLabel, 1);
			details.Children.Add(bodyLabel);

			var statusLabel = new Label {
				Style = (Style)FindResource("CommentStyle")
			};
			statusLabel.SetBinding(Label.TextProperty, new Binding(nameof(MessageOutboxInfo.Status)));
			Grid.SetRow(statusLabel, 2);
			details.Children.Add(statusLabel);

			content.Children.Add(details);
			root.Children.Add(content);

			var separator = new BoxView {
				Color = FindResource("Gray100") as Color,
				HeightRequest = 1d,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetColumnSpan(separator, 2);
			// Row 1 of the root grid places the separator below the content.
			Grid.SetRow(separator, 1);
			root.Children.Add(separator);

			return root;
		}

		/// <summary>
		/// Static and application-wide only: the page's own Resources are never consulted here. It
		/// returns null when there is no current application or the key is missing. A found value
		/// of the wrong type makes the caller's (Style) cast throw.
		/// </summary>
		private static object FindResource(string key) {
			var resources = Microsoft.Maui.Controls.Application.Current?.Resources;
			if (resources != null && resources.TryGetValue(key, out var value))
				return value;
			return null;
		}
	}
}
