/*
 * Builds the body of the password popup shown before connecting to a protected account: a title,
 * the selected subscription's name, a masked password entry, a hint and an error line, one per
 * Auto row from 0 to 4. Path bindings resolve against the BindingContext that the popup content
 * inherits.
 */
using selvaRex.Mobile.Lib.Helpers;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Nexsoft.Mobile.Framework.Converters;

namespace selvaRex.Mobile.Lib.Views;

public partial class PublicPage : ContentPage
{
    private sealed partial class PasswordPopupTemplate
    {
        internal object LoadDataTemplate()
        {
            Grid grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto)
                },
                Margin = new Thickness(10.0)
            };

            Label titleLabel = new Label();
            titleLabel.SetBinding(Label.TextProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Name = "AccountProtectedMessage" }).ProvideValue(null));
            // The indexer throws if the key is missing or if Application.Current is null, unlike
            // the page's FindResource, which yields null.
            titleLabel.Style = (Style)Application.Current.Resources["SubTitleStyle"];
            titleLabel.HorizontalOptions = LayoutOptions.Center;
            titleLabel.Margin = new Thickness(5.0, 10.0);
            grid.Children.Add(titleLabel);

            Label nameLabel = new Label();
            // If SelectedSubscription is null, the path yields no value and the label shows
            // nothing.
            nameLabel.SetBinding(Label.TextProperty, "SelectedSubscription.Name");
            Grid.SetRow(nameLabel, 1);
            grid.Children.Add(nameLabel);

            Entry entry = new Entry();
            // Entry.Text binds two-way by default, so typing writes straight into the view model's
            // Password.
            entry.SetBinding(Entry.TextProperty, "Password");
            entry.IsPassword = true;
            Grid.SetRow(entry, 2);
            entry.Placeholder = "Mot de passe";
            entry.Margin = new Thickness(0.0, 10.0, 0.0, 0.0);
            grid.Children.Add(entry);

            Label commentLabel = new Label
            {
                Text = "Votre Mot de passe selvaRex"
            };
            Grid.SetRow(commentLabel, 3);
            commentLabel.Style = (Style)Application.Current.Resources["CommentStyle"];
            grid.Children.Add(commentLabel);

            Label messageLabel = new Label();
            Grid.SetRow(messageLabel, 4);
            messageLabel.SetBinding(Label.TextProperty, "Message");
            messageLabel.LineBreakMode = LineBreakMode.WordWrap;
            // Both the text and the visibility of this label come from Message, so the view model
            // shows or hides the error by setting that one property.
            messageLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Message", converter: new StringNotEmptyConverter()));
            messageLabel.Style = (Style)Application.Current.Resources["ErrorStyle"];
            messageLabel.Margin = new Thickness(10.0);
            messageLabel.Padding = new Thickness(10.0, 5.0);
            grid.Children.Add(messageLabel);

            return grid;
        }
    }
}
