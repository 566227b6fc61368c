/*
 * Builds the notices page in code: a refresh toolbar button, a busy and message overlay, a
 * horizontal children strip and selected-child name shown only for parents, and a category-grouped
 * list with an empty view.
 */
using CommunityToolkit.Maui.Behaviors;
using selvaRex.Mobile.Lib.ViewControls.Common;
using selvaRex.Mobile.Lib.ViewModels;
using Nexsoft.Mobile.Framework.MVVM;
using Syncfusion.Maui.DataSource;
using Syncfusion.Maui.DataSource.Extensions; // Importation de l'espace de noms
using Syncfusion.Maui.ListView;

namespace selvaRex.Mobile.Lib.Views;

[XamlFilePath("Views\\NoticesPage.xaml")]
public partial class NoticesPage : ContentPage
{
    #region Fields

    private NoticesPageViewModel _viewModel { get => (NoticesPageViewModel)BindingContext; set => BindingContext = value; }

    private BindableToolbarItem newMessageBarItem;

    private CollectionView childrenCollectionView;

    private SfListView listView;

    #endregion Fields

    #region Layout

    private void InitializeComponent()
    {
        Style = (Style?)GetStaticResource("PageStatusBarStyle");
        this.SetBinding(TitleProperty, "Title");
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

        var rootGrid = new Grid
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
        rootGrid.Children.Add(background);

        var messageIndicator = new MessageIndicator
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        Grid.SetRowSpan(messageIndicator, 3);
        messageIndicator.SetBinding(MessageIndicator.IsBusyProperty, "IsBusy");
        messageIndicator.SetBinding(MessageIndicator.LoadingTextProperty, "LoadingText");
        messageIndicator.SetBinding(MessageIndicator.MessageTypeProperty, "MessageType");
        messageIndicator.SetBinding(MessageIndicator.MessageProperty, "Message");
        messageIndicator.SetBinding(MessageIndicator.DescriptionProperty, "MessageDescription");
        messageIndicator.SetValue(MessageIndicator.ButtonActionVisibleProperty, false);
        rootGrid.Children.Add(messageIndicator);

        childrenCollectionView = new CollectionView
        {
            StyleId = "childrenCollectionView",
            Margin = new Thickness(3d),
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
            HeightRequest = 50d,
            VerticalOptions = LayoutOptions.Center,
            ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal)
            {
                ItemSpacing = 4d
            },
            ItemTemplate = CreateNoticeTileTemplate()
        };
        childrenCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "Children");
        childrenCollectionView.SetBinding(IsVisibleProperty, "IsParent");
        childrenCollectionView.SetAppTheme(BackgroundProperty,
            GetStaticResource("SurfaceLightColor"),
            GetStaticResource("SurfaceDarkColor"));
        rootGrid.Children.Add(childrenCollectionView);

        var selectedChildNameLabel = new Label
        {
            Style = (Style?)GetStaticResource("SelectedNameStyle")
        };
        selectedChildNameLabel.SetBinding(Label.TextProperty, "SelectedChildName");
        selectedChildNameLabel.SetBinding(IsVisibleProperty, "IsParent");
        Grid.SetRow(selectedChildNameLabel, 1);
        rootGrid.Children.Add(selectedChildNameLabel);

        var dataSource = new Syncfusion.Maui.DataSource.DataSource();
        dataSource.GroupDescriptors.Add(new GroupDescriptor { PropertyName = "Category.Name" });

        var emptyView = new StackLayout
        {
            VerticalOptions = LayoutOptions.Start,
            Margin = new Thickness(0d, 10d),
            Spacing = 5d
        };
        emptyView.SetBinding(IsVisibleProperty, "MessageEmptyVisible");

        var emptyIcon = new Icon
        {
            Style = (Style?)GetStaticResource("IconStyle")
        };
        emptyIcon.SetValue(Icon.GlyphProperty, "\uE82B");
        emptyView.Children.Add(emptyIcon);

        emptyView.Children.Add(new Label
        {
            Text = "Aucune notice n'a été enregistrée à ce jour",
            Style = (Style?)GetStaticResource("SubTitleStyle"),
            LineBreakMode = LineBreakMode.WordWrap,
            HorizontalTextAlignment = TextAlignment.Center
        });

        listView = new SfListView
        {
            StyleId = "listView",
            Margin = new Thickness(0d, 10d, 0d, 0d),
            Padding = new Thickness(0d, 0d, 0d, 60d)
        };
        Grid.SetRow(listView, 2);
        listView.SetBinding(IsVisibleProperty, "IsNotBusy");
        listView.SetBinding(SfListView.ItemsSourceProperty, "Datasource");
        listView.SetValue(SfListView.SelectionModeProperty, Syncfusion.Maui.ListView.SelectionMode.Multiple);
        listView.SetValue(SfListView.IsStickyGroupHeaderProperty, true);
        listView.SetValue(SfListView.AutoFitModeProperty, AutoFitMode.DynamicHeight);
        listView.SetValue(SfListView.ItemSpacingProperty, new Thickness(5d));
        listView.SetValue(SfListView.DataSourceProperty, dataSource);
        listView.SetValue(SfListView.EmptyViewProperty, emptyView);
        listView.SetValue(SfListView.ItemTemplateProperty,
            new DataTemplate(LoadNoticeItemTemplate));
        listView.SetValue(SfListView.GroupHeaderTemplateProperty,
            new DataTemplate(LoadGroupHeaderTemplate));
        rootGrid.Children.Add(listView);

        var shortcutBar = new ShortcutBar();
        Grid.SetRow(shortcutBar, 2);
        rootGrid.Children.Add(shortcutBar);

        Content = rootGrid;
    }

    /// <summary>
    /// Page resources win over application resources; a missing key yields null, so the (Style?)
    /// casts leave the style unset.
    /// </summary>
    private object? GetStaticResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;

        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;

        return null;
    }

    #endregion Layout
}
