
/*
 * Builds in code the card shown for each teacher in the page's list, and refreshes the view model
 * whenever the page is navigated to. The template factory creates a new card per item and binds
 * its avatar, names, subjects and extra data to the item's Teacher. Each style is resolved by key
 * through FindStyle, which looks in the page resources first and then in the application's. The
 * other part of TeachersPage builds the page and calls CreateTeacherCardTemplate for its teacher
 * list.
 */
namespace selvaRex.Mobile.Lib.Views;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Helpers;
using Syncfusion.Maui.Cards;
using Syncfusion.Maui.Core;

public partial class TeachersPage : ContentPage
{
    /// <summary>
    /// Executes the view model's RefreshCommand on every navigation to the page, not only the
    /// first; with any other BindingContext, or none, nothing runs.
    /// </summary>
    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        if (BindingContext is ViewModels.TeachersPageViewModel viewModel)
            viewModel.RefreshCommand.Execute(null);
    }

    // Card shown for each TeacherWI item of the list.
    private DataTemplate CreateTeacherCardTemplate()
    {
        // The factory runs once for each card the list creates, so every card gets its own views,
        // converters and ExtraDataTemplate; its bindings resolve against that card's item through
        // the Index and Teacher paths.
        return new DataTemplate(() =>
        {
            var card = new SfCardView
            {
                Margin = new Thickness(5),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            card.SetBinding(SfCardView.IndicatorColorProperty, "Index", converter: new IndexColorConverter());

            // Row 0 is a fixed 100 units high and holds the avatar (column 0, sized to content)
            // and the names (column 1, the rest of the width); row 1 grows with the details.
            var grid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection(new RowDefinition(new GridLength(100)), new RowDefinition(GridLength.Auto)),
                ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star)),
                Margin = new Thickness(10)
            };

            // An 80 by 80 avatar with corner radius 80 is drawn fully round; if AvatarPhotoStyle
            // is not found, FindStyle gives null and the avatar keeps its default look.
            var avatar = new SfAvatarView
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Style = FindStyle("AvatarPhotoStyle"),
                HeightRequest = 80,
                WidthRequest = 80,
                AvatarShape = AvatarShape.Custom,
                CornerRadius = new CornerRadius(80),
                FontSize = 46,
                FontAttributes = FontAttributes.Bold
            };
            // The avatar draws on the name or the picture as the teacher's bound ContentType
            // selects; both sources are bound so either mode has its data.
            avatar.SetBinding(SfAvatarView.AvatarNameProperty, "Teacher.FirstName");
            avatar.SetBinding(SfAvatarView.ContentTypeProperty, "Teacher.ContentType");
            avatar.SetBinding(SfAvatarView.ImageSourceProperty, "Teacher.Picture");
            grid.Children.Add(avatar);

            var namesLayout = new VerticalStackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(namesLayout, 1);

            var fullNameLabel = new Label
            {
                Style = FindStyle("TitleStyle"),
                HorizontalOptions = LayoutOptions.Center
            };
            fullNameLabel.SetBinding(Label.TextProperty, "Teacher.FullName");
            namesLayout.Children.Add(fullNameLabel);

            // IsVisible is read from CltSettings when each card is built, not bound, so a setting
            // changed later only affects cards created afterwards.
            var arabicNameLabel = new Label
            {
                Style = FindStyle("TitleStyle"),
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = CltSettings.ShowArabicName
            };
            arabicNameLabel.SetBinding(Label.TextProperty, "Teacher.ArabicFullName");
            namesLayout.Children.Add(arabicNameLabel);
            grid.Children.Add(namesLayout);

            var detailsLayout = new VerticalStackLayout
            {
                Margin = new Thickness(20, 0)
            };
            // Row 1, spanning both columns, so the details use the card's full width under the
            // avatar and names.
            Grid.SetRow(detailsLayout, 1);
            Grid.SetColumnSpan(detailsLayout, 2);

            var subjectsLayout = new VerticalStackLayout
            {
                Margin = new Thickness(0, 0, 0, 5)
            };

            var subjectsTitleLabel = new Label();
            // The translation extension is asked directly for its binding, with a null service
            // provider, and that binding supplies the subjects caption instead of fixed text.
            subjectsTitleLabel.SetBinding(Label.TextProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Name = "Matieres" }).ProvideValue(null));
            subjectsTitleLabel.Style = FindStyle("FieldNameStyle");
            subjectsLayout.Children.Add(subjectsTitleLabel);

            var subjectsValueLabel = new Label();
            subjectsValueLabel.SetBinding(Label.TextProperty, "Teacher.MatieresList");
            subjectsValueLabel.Style = FindStyle("FieldValueStyle");
            subjectsLayout.Children.Add(subjectsValueLabel);
            detailsLayout.Children.Add(subjectsLayout);

            var extraDataLayout = new VerticalStackLayout();
            // BindableLayout adds one child per entry of Teacher.ExtraData, each built by this
            // card's own ExtraDataTemplate; an empty or null collection leaves the layout without
            // children.
            extraDataLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Teacher.ExtraData");
            BindableLayout.SetItemTemplate(extraDataLayout, new DataTemplate(new ExtraDataTemplate().LoadDataTemplate));
            detailsLayout.Children.Add(extraDataLayout);
            grid.Children.Add(detailsLayout);

            card.Content = grid;
            return card;
        });
    }

    /// <summary>
    /// Page resources win even when the value under the key is not a Style: that case gives null
    /// without looking in the application's resources; a key found nowhere also gives null.
    /// </summary>
    private Style FindStyle(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value as Style;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value as Style;
        return null;
    }
}
