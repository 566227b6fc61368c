/*
 * Builds the public page's control tree in code and assigns it to Content. A three-row root grid
 * holds a password popup, a background spanning all rows, a header with a logo and an add-account
 * tap, a horizontal subscription strip, an auto-loading news list, a message indicator over rows
 * 1–2 and a shortcut bar. String paths bind to the page's BindingContext.
 */
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.ViewControls.Common;
using selvaRex.Mobile.Lib.ViewModels;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.Popup;

namespace selvaRex.Mobile.Lib.Views;

public partial class PublicPage : ContentPage
{

    #region NAMED CONTROLS
    private SfPopup pwdPopup;
    private SfListView listView;
    #endregion

    #region BINDABLE PROPERTIES
    public MessageIndicator Indicator { get; set; } = new();
    #endregion

    #region CTOR
    #endregion

    #region LAYOUT
    private void InitializeComponent()
    {
        Shell.SetFlyoutItemIsVisible(this, false);
        Shell.SetNavBarIsVisible(this, false);
        Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);
        Style = (Style)FindResource("PageStatusBarStyle");
        Title = "PublicPage";

        var rootGrid = new Grid
        {
            IgnoreSafeArea = false,
            Margin = new Thickness(0)
        };
        rootGrid.RowDefinitions.Add(new RowDefinition { Height = OnIdiom(new GridLength(54), new GridLength(70), GridLength.Star) });
        rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

        // Password popup
        pwdPopup = new SfPopup
        {
            ShowFooter = true,
            AppearanceMode = PopupButtonAppearanceMode.TwoButton,
            AnimationMode = PopupAnimationMode.Zoom,
            StaysOpen = true,
            HeightRequest = 320
        };
        pwdPopup.SetBinding(SfPopup.HeaderTitleProperty, Translate("Connect"));
        pwdPopup.SetBinding(SfPopup.AcceptButtonTextProperty, Translate("Connect"));
        pwdPopup.SetBinding(SfPopup.DeclineButtonTextProperty, Translate("Cancel"));
        pwdPopup.SetBinding(SfPopup.AcceptCommandProperty, "SubConnectCommand");
        pwdPopup.SetBinding(SfPopup.DeclineCommandProperty, "SubConnectCancelCommand");
        pwdPopup.ContentTemplate = new DataTemplate(new PasswordPopupTemplate().LoadDataTemplate);
        rootGrid.Children.Add(pwdPopup);

        // Background
        var background = new BG();
        Grid.SetRowSpan(background, 3);
        rootGrid.Children.Add(background);

        // Header
        var headerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(5, 0)
        };
        headerGrid.SetAppTheme(VisualElement.BackgroundProperty, FindResource("PrimaryLightColor"), FindResource("PrimaryDarkColor"));

        var logoImage = new Image
        {
            Source = ImageSource.FromFile("logo.png"),
            Aspect = Aspect.AspectFit,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            HeightRequest = OnIdiom(50d, 80d, -1d)
        };
        headerGrid.Children.Add(logoImage);

        var addAccountBorder = new Border
        {
            Style = (Style)FindResource("BorderIconStyle"),
            Margin = new Thickness(0, 0, 2, 0),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.End
        };
        Grid.SetColumn(addAccountBorder, 1);
        var addAccountTap = new TapGestureRecognizer();
        addAccountTap.SetBinding(TapGestureRecognizer.CommandProperty, "AddNewAccountCommand");
        addAccountBorder.GestureRecognizers.Add(addAccountTap);
        addAccountBorder.Content = new Image
        {
            Source = ImageSource.FromFile("account_add.png"),
            HeightRequest = OnIdiom(16d, 24d, -1d),
            WidthRequest = OnIdiom(16d, 24d, -1d)
        };
        headerGrid.Children.Add(addAccountBorder);
        rootGrid.Children.Add(headerGrid);

        // Subscriptions
        var subscriptionsView = new CollectionView
        {
            Margin = new Thickness(3, 3, 3, 0),
            HeightRequest = 46,
            VerticalOptions = LayoutOptions.Center,
            ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal) { ItemSpacing = 4 },
            ItemTemplate = new DataTemplate(LoadSubscriptionTemplate)
        };
        Grid.SetRow(subscriptionsView, 1);
        subscriptionsView.SetBinding(ItemsView.ItemsSourceProperty, "Subscriptions");
        subscriptionsView.SetBinding(VisualElement.IsVisibleProperty, "HasAnySubscriptions");
        rootGrid.Children.Add(subscriptionsView);

        // News
        listView = new SfListView
        {
            LoadMoreOption = LoadMoreOption.AutoOnScroll,
            ItemSpacing = new Thickness(5),
            IsScrollingEnabled = true,
            ScrollBarVisibility = ScrollBarVisibility.Never,
            AutoFitMode = AutoFitMode.DynamicHeight,
            ItemTemplate = new DataTemplate(new NewsItemTemplate().LoadDataTemplate)
        };
        Grid.SetRow(listView, 2);
        listView.SetBinding(SfListView.LoadMoreCommandProperty, "LoadMoreItemsCommand");
        listView.SetBinding(SfListView.LoadMoreCommandParameterProperty, new Binding(".", source: listView));
        listView.SetBinding(SfListView.ItemsSourceProperty, "News");
        rootGrid.Children.Add(listView);

        // Message indicator
        var messageIndicator = new MessageIndicator
        {
            VerticalOptions = LayoutOptions.CenterAndExpand,
            HorizontalOptions = LayoutOptions.Center
        };
        Grid.SetRow(messageIndicator, 1);
        Grid.SetRowSpan(messageIndicator, 2);
        messageIndicator.SetBinding(MessageIndicator.IsBusyProperty, "IsBusy");
        messageIndicator.SetBinding(MessageIndicator.LoadingTextProperty, "LoadingText");
        messageIndicator.SetBinding(MessageIndicator.MessageTypeProperty, "MessageType");
        messageIndicator.SetBinding(MessageIndicator.MessageProperty, "Message");
        messageIndicator.SetBinding(MessageIndicator.DescriptionProperty, "MessageDescription");
        messageIndicator.SetValue(MessageIndicator.ButtonActionVisibleProperty, false);
        rootGrid.Children.Add(messageIndicator);

        // Shortcuts
        var shortcutBar = new ShortcutBar
        {
            Margin = new Thickness(0, 0, 0, 20)
        };
        Grid.SetRow(shortcutBar, 2);
        rootGrid.Children.Add(shortcutBar);

        Content = rootGrid;
    }

    private static BindingBase Translate(string name) =>
        new TranslateExtension { Name = name }.ProvideValue(null);

    private static object FindResource(string key)
    {
        object value = null;
        Application.Current?.Resources.TryGetValue(key, out value);
        return value;
    }

    /// <summary>
    /// Idioms other than Phone and Tablet get the third value; for example, -1 as a height leaves
    /// the requested height unset.
    /// </summary>
    private static T OnIdiom<T>(T phone, T tablet, T other)
    {
        if (Microsoft.Maui.Devices.DeviceInfo.Idiom == DeviceIdiom.Phone)
            return phone;
        if (Microsoft.Maui.Devices.DeviceInfo.Idiom == DeviceIdiom.Tablet)
            return tablet;
        return other;
    }
    #endregion

}
