/*
 * Builds the popup body for removing password protection: a question, a masked password entry, a
 * hint and an error line in four Auto rows. SettingsPage reuses the same grid for the protect
 * popup by replacing the text of child 0, so the question label must remain the first child added.
 */
using selvaRex.Mobile.Lib.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Nexsoft.Mobile.Framework.Converters;

namespace selvaRex.Mobile.Lib.Views
{
    public partial class SettingsPage : ContentPage
    {
        private sealed partial class UnprotectAccountTemplate
        {
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition(GridLength.Auto),
                        new RowDefinition(GridLength.Auto),
                        new RowDefinition(GridLength.Auto),
                        new RowDefinition(GridLength.Auto)
                    },
                    Margin = new Thickness(10d)
                };

                var questionLabel = new Label
                {
                    Text = "Souhaitez-vous accéder à votre compte sans activer la protection par mot de passe selvaRex ?",
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(5d, 10d)
                };
                // A dynamic resource keeps the style in step with later changes to SubTitleStyle,
                // and a missing key leaves the default style.
                questionLabel.SetDynamicResource(VisualElement.StyleProperty, "SubTitleStyle");
                grid.Children.Add(questionLabel);

                var passwordEntry = new Entry
                {
                    IsPassword = true,
                    Placeholder = "Mot de passe"
                };
                // No source is set, so Password is read and written on the BindingContext that the
                // popup content inherits.
                passwordEntry.SetBinding(Entry.TextProperty, new Binding(nameof(SettingsPageViewModel.Password)));
                Grid.SetRow(passwordEntry, 1);
                grid.Children.Add(passwordEntry);

                var commentLabel = new Label
                {
                    Text = "Votre Mot de passe selvaRex"
                };
                Grid.SetRow(commentLabel, 2);
                commentLabel.SetDynamicResource(VisualElement.StyleProperty, "CommentStyle");
                grid.Children.Add(commentLabel);

                var errorLabel = new Label
                {
                    LineBreakMode = LineBreakMode.WordWrap
                };
                Grid.SetRow(errorLabel, 3);
                errorLabel.SetBinding(Label.TextProperty, new Binding(nameof(SettingsPageViewModel.Message)));
                // Visibility is derived from Message through the converter, so the error row
                // appears and disappears with that single property.
                errorLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(SettingsPageViewModel.Message), converter: new StringNotEmptyConverter()));
                errorLabel.SetDynamicResource(VisualElement.StyleProperty, "ErrorStyle");
                // Local values such as this margin take precedence over any setters in ErrorStyle.
                errorLabel.Margin = new Thickness(10d);
                errorLabel.Padding = new Thickness(10d, 5d);
                grid.Children.Add(errorLabel);

                return grid;
            }
        }
    }
}
