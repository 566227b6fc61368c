/*
 * Builds the privacy view for the login page: a label whose text is bound to the "PrivacyContent"
 * translation, wrapped in a scroll view inside a one-row grid. FindStyle searches page resources,
 * then application resources.
 */
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.ViewModels;
using selvaRex.Mobile.Lib.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace selvaRex.Mobile.Lib.Views;

public partial class LoginPage : ContentPage
{
    /// <summary>
    /// Each read creates a new template that calls CreatePrivacyContent whenever content is
    /// created.
    /// </summary>
    private DataTemplate PrivacyContentTemplate => new DataTemplate(CreatePrivacyContent);

    private Grid CreatePrivacyContent()
    {
        var privacyLabel = new Label();
        var translation = new TranslateExtension { Name = "PrivacyContent" };
        privacyLabel.SetBinding(Label.TextProperty, ((IMarkupExtension<BindingBase>)translation).ProvideValue(null));

        // Without an "HTMLStyle" match, the label keeps its default style.
        if (FindStyle("HTMLStyle") is Style htmlStyle)
            privacyLabel.Style = htmlStyle;

        var scrollView = new ScrollView
        {
            Content = privacyLabel
        };

        var grid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Star))
        };
        grid.Children.Add(scrollView);

        return grid;
    }

    /// <summary>
    /// Page resources win over application ones for the same key, and the result is null when
    /// neither has the key.
    /// </summary>
    private object FindStyle(string key)
    {
        if (Resources != null && Resources.TryGetValue(key, out var value))
            return value;

        if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;

        return null;
    }
}
