/*
 * Builds in code the visual for one group header in the attendance page: a horizontal strip with a
 * bold label bound to the group's Key. The strip's background and the label's text color come in
 * light and dark pairs looked up by key in the application's resources.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace selvaRex.Mobile.Lib.Views;

public partial class AttendancePage : ContentPage
{
    private sealed partial class GroupHeaderTemplate
    {
        internal object LoadDataTemplate()
        {
            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            // SetAppThemeColor picks the light or dark color from the app's current theme and
            // switches when the theme changes.
            header.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                GetResourceColor("IconBackgroundLightColor"),
                GetResourceColor("IconBackgroundDarkColor"));

            var keyLabel = new Label();
            // Binds to the Key property of whatever object becomes the header's binding context.
            keyLabel.SetBinding(Label.TextProperty, "Key");
            keyLabel.FontSize = 12.0;
            keyLabel.FontAttributes = FontAttributes.Bold;
            keyLabel.SetAppThemeColor(Label.TextColorProperty,
                GetResourceColor("SelectedLightColor"),
                GetResourceColor("SelectedDarkColor"));
            keyLabel.VerticalOptions = LayoutOptions.Center;
            keyLabel.HorizontalOptions = LayoutOptions.Start;
            keyLabel.Margin = new Thickness(10.0, 0.0, 0.0, 0.0);

            header.Children.Add(keyLabel);
            return header;
        }

        private static Color GetResourceColor(string key)
        {
            // Returns null when there is no running application, the key is absent, or the stored
            // value is not a Color.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value))
            {
                return value as Color;
            }

            return null;
        }
    }
}
