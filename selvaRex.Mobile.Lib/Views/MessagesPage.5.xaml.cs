using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.ViewModels;
using selvaRex.Mobile.Lib.ViewModels.Common;
using selvaRex.Mobile.Lib.ViewControls.Common;

namespace selvaRex.Mobile.Lib.Views
{
    /// <summary>
    /// The MessagesPage class represents the UI and functionality of the messages page in the application.
    /// </summary>
    public partial class MessagesPage : ContentPage
    {
        /// <summary>
        /// Creates the template shown behind a message while it is swiped: a red background holding a white icon.
        /// </summary>
        private DataTemplate CreateSwipeTemplate()
        {
            // The factory runs each time the template is inflated, so every swiped item gets its
            // own views; one view instance cannot sit under two parents.
            return new DataTemplate(() =>
            {
                var root = new Grid();

                var background = new Grid
                {
                    BackgroundColor = (Color)FindStaticResource("SwipeRed"),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };

                var icon = new Icon();
                icon.SetValue(Icon.GlyphProperty, "\uE825");
                icon.SetValue(Icon.ColorProperty, Colors.White);

                background.Children.Add(icon);
                root.Children.Add(background);
                return root;
            });
        }

        /// <summary>
        /// Looks up a resource on the page first, then in the application resources.
        /// </summary>
        private object FindStaticResource(string key)
        {
            // Page resources take precedence over application resources with the same key.
            if (Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // A missing key or absent application does not throw; the caller receives whatever the
            // failed lookups left in value.
            Application.Current?.Resources.TryGetValue(key, out value);
            return value;
        }
    }
}
