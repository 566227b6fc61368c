/*
 * Builds the attendance page in code on a three-row grid: child tiles in row 0, the selected
 * child's name in row 1, and the grouped attendance list in row 2. The empty-state label and the
 * shortcut bar are overlaid on row 2.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.DataSource;
using Syncfusion.Maui.ListView;
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.ViewControls.Common;
using selvaRex.Mobile.Lib.ViewModels;

namespace selvaRex.Mobile.Lib.Views;

/// <summary>
/// Attendance page - displays children absences and delays
/// Grouped by semester, week, and day
/// </summary>
public partial class AttendancePage : ContentPage
{
    private BindableToolbarItem newMessageBarItem;
    private CollectionView childrenCollectionView;
    /// <summary>
    /// Groups items by semester, week and day, and sorts them by Date, newest first.
    /// </summary>
    private SfListView listView;


    #region Layout

    /// <summary>
    /// Returns null when there is no current application or the key is absent; the "as Style"
    /// callers then leave the style unset.
    /// </summary>
    private static object FindResource(string key)
    {
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value))
            return value;
        return null;
    }

    private void InitializeComponent()
    {
        Style = FindResource("PageStatusBarStyle") as Style;
        this.SetBinding(Page.TitleProperty, "Title");

        // Toolbar
        newMessageBarItem = new BindableToolbarItem
        {
            StyleId = "newMessageBarItem"
        };
        newMessageBarItem.SetBinding(MenuItem.CommandProperty, "RefreshCommand");
        newMessageBarItem.IconImageSource = new FontImageSource
        {
            FontFamily = "Icons",
            Glyph = "\uE815",
            Size = 24d
        };
        ToolbarItems.Add(newMessageBarItem);

        // Root grid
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

        // Busy / message indicator
        var messageIndicator = new MessageIndicator();
        Grid.SetRowSpan(messageIndicator, 3);
        messageIndicator.SetBinding(MessageIndicator.IsBusyProperty, "IsBusy");
        messageIndicator.SetBinding(MessageIndicator.LoadingTextProperty, "LoadingText");
        messageIndicator.SetBinding(MessageIndicator.MessageTypeProperty, "MessageType");
        messageIndicator.SetBinding(MessageIndicator.MessageProperty, "Message");
        messageIndicator.SetBinding(MessageIndicator.DescriptionProperty, "MessageDescription");
        messageIndicator.VerticalOptions = LayoutOptions.Center;
        messageIndicator.HorizontalOptions = LayoutOptions.Center;
        messageIndicator.SetValue(MessageIndicator.ButtonActionVisibleProperty, false);
        rootGrid.Children.Add(messageIndicator);

        // Children selector
        childrenCollectionView = new CollectionView
        {
            StyleId = "childrenCollectionView",
            Margin = new Thickness(3d),
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
            VerticalOptions = LayoutOptions.Center,
            HeightRequest = 50d,
            ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal)
            {
                ItemSpacing = 4d
            },
            ItemTemplate = CreateTileTemplate()
        };
        childrenCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "Children");
        childrenCollectionView.SetBinding(VisualElement.IsVisibleProperty, "IsParent");
        childrenCollectionView.SetAppTheme<object>(VisualElement.BackgroundProperty,
            FindResource("SurfaceLightColor"), FindResource("SurfaceDarkColor"));
        rootGrid.Children.Add(childrenCollectionView);

        // Selected child name
        var selectedChildLabel = new Label
        {
            Style = FindResource("SelectedNameStyle") as Style
        };
        selectedChildLabel.SetBinding(Label.TextProperty, "SelectedChildName");
        Grid.SetRow(selectedChildLabel, 1);
        selectedChildLabel.SetBinding(VisualElement.IsVisibleProperty, "IsParent");
        rootGrid.Children.Add(selectedChildLabel);

        // Attendance list
        var scrollView = new ScrollView
        {
            Padding = new Thickness(0d, 0d, 0d, 60d),
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        Grid.SetRow(scrollView, 2);

        var listGrid = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Star) },
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star) }
        };

        listView = new SfListView
        {
            StyleId = "listView",
            GroupHeaderSize = 30d,
            SelectionMode = Syncfusion.Maui.ListView.SelectionMode.None,
            IsStickyGroupHeader = true,
            ItemSize = 60d
        };
        listView.SetBinding(SfListView.ItemsSourceProperty, "Datasource");

        var dataSource = new DataSource();
        dataSource.GroupDescriptors.Add(new GroupDescriptor { PropertyName = "Semestre" });
        dataSource.GroupDescriptors.Add(new GroupDescriptor { PropertyName = "Semaine" });
        dataSource.GroupDescriptors.Add(new GroupDescriptor { PropertyName = "Journée" });
        dataSource.SortDescriptors.Add(new SortDescriptor
        {
            PropertyName = "Date",
            Direction = ListSortDirection.Descending
        });
        listView.DataSource = dataSource;

        listView.GroupHeaderTemplate = new DataTemplate(new GroupHeaderTemplate().LoadDataTemplate);
        listView.ItemTemplate = new DataTemplate(CreateAttendanceItemView);

        listGrid.Children.Add(listView);
        scrollView.Content = listGrid;
        rootGrid.Children.Add(scrollView);

        // Empty message
        var emptyLabel = new Label
        {
            Text = "Aucune absence ni retard n'a été enregistré(e)",
            VerticalOptions = LayoutOptions.Start,
            Margin = new Thickness(0d, 60d),
            HorizontalTextAlignment = TextAlignment.Center,
            Style = FindResource("SubTitleStyle") as Style
        };
        Grid.SetRow(emptyLabel, 2);
        emptyLabel.SetBinding(VisualElement.IsVisibleProperty, "MessageEmptyVisible");
        rootGrid.Children.Add(emptyLabel);

        // Shortcut bar
        var shortcutBar = new ShortcutBar();
        Grid.SetRow(shortcutBar, 2);
        rootGrid.Children.Add(shortcutBar);

        Content = rootGrid;
    }

    #endregion
}
