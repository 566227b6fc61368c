/*
 * Builds the teachers page in code, binding its refresh button, the parent's child strip, the
 * status indicator and the teacher cards to the view model.
 */
using selvaRex.Mobile.Lib.ViewModels;
using selvaRex.Mobile.Lib.ViewControls.Common;

namespace selvaRex.Mobile.Lib.Views;

public partial class TeachersPage : ContentPage
{
    private BindableToolbarItem newMessageBarItem;
    private CollectionView childrenCollectionView;

    public TeachersPage()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        Style = (Style)Application.Current.Resources["PageStatusBarStyle"];
        SetBinding(Page.TitleProperty, new Binding("Title"));
        Shell.SetBackButtonBehavior(this, new BackButtonBehavior());

        newMessageBarItem = new BindableToolbarItem
        {
            StyleId = "newMessageBarItem",
            IconImageSource = new FontImageSource
            {
                FontFamily = "Icons",
                Glyph = "\uE815",
                Size = 24d
            }
        };
        newMessageBarItem.SetBinding(MenuItem.CommandProperty, "RefreshCommand");
        ToolbarItems.Add(newMessageBarItem);

        var grid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            },
            IgnoreSafeArea = false
        };

        var background = new BG();
        Grid.SetRowSpan(background, 3);
        grid.Children.Add(background);

        childrenCollectionView = new CollectionView
        {
            StyleId = "childrenCollectionView",
            Margin = new Thickness(3d),
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
            HeightRequest = 50d,
            VerticalOptions = LayoutOptions.Center,
            ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal) { ItemSpacing = 4d },
            ItemTemplate = CreateTeacherTileTemplate()
        };
        childrenCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "Children");
        childrenCollectionView.SetBinding(VisualElement.IsVisibleProperty, "IsParent");
        childrenCollectionView.SetAppTheme<object>(VisualElement.BackgroundProperty,
            Application.Current.Resources["SurfaceLightColor"],
            Application.Current.Resources["SurfaceDarkColor"]);
        grid.Children.Add(childrenCollectionView);

        var selectedNameLabel = new Label
        {
            Style = (Style)Application.Current.Resources["SelectedNameStyle"]
        };
        selectedNameLabel.SetBinding(Label.TextProperty, "SelectedChildName");
        selectedNameLabel.SetBinding(VisualElement.IsVisibleProperty, "IsParent");
        Grid.SetRow(selectedNameLabel, 1);
        grid.Children.Add(selectedNameLabel);

        var messageIndicator = new MessageIndicator
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        Grid.SetRow(messageIndicator, 2);
        messageIndicator.SetBinding(MessageIndicator.IsBusyProperty, "IsBusy");
        messageIndicator.SetBinding(MessageIndicator.LoadingTextProperty, "LoadingText");
        messageIndicator.SetBinding(MessageIndicator.MessageTypeProperty, "MessageType");
        messageIndicator.SetBinding(MessageIndicator.MessageProperty, "Message");
        messageIndicator.SetBinding(MessageIndicator.DescriptionProperty, "MessageDescription");
        messageIndicator.SetValue(MessageIndicator.ButtonActionVisibleProperty, false);
        grid.Children.Add(messageIndicator);

        var teachersCollectionView = new CollectionView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 10d },
            ItemTemplate = CreateTeacherCardTemplate()
        };
        teachersCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "Teachers");

        var scrollView = new ScrollView
        {
            Padding = new Thickness(0d, 0d, 0d, 60d),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalScrollBarVisibility = ScrollBarVisibility.Never,
            Margin = new Thickness(5d),
            Content = teachersCollectionView
        };
        Grid.SetRow(scrollView, 2);
        scrollView.SetBinding(VisualElement.IsVisibleProperty, "IsNotBusy");
        grid.Children.Add(scrollView);

        var emptyLabel = new Label
        {
            Text = "Aucun enseignant n'a été affecté",
            VerticalOptions = LayoutOptions.Start,
            Margin = new Thickness(0d, 30d),
            HorizontalTextAlignment = TextAlignment.Center,
            Style = (Style)Application.Current.Resources["SubTitleStyle"]
        };
        Grid.SetRow(emptyLabel, 2);
        emptyLabel.SetBinding(VisualElement.IsVisibleProperty, "MessageEmptyVisible");
        grid.Children.Add(emptyLabel);

        var shortcutBar = new ShortcutBar();
        Grid.SetRow(shortcutBar, 2);
        grid.Children.Add(shortcutBar);

        Content = grid;
    }
}
