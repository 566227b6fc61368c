/*
 * Builds the payment page: a refresh toolbar button, a bottom tab view with summary, instalment
 * and payment tabs toggled by bound flags, and a message overlay.
 */
using selvaRex.Mobile.Lib.ViewControls.Common;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;
using Nexsoft.Mobile.Framework.Converters;
using Syncfusion.Maui.TabView;

namespace selvaRex.Mobile.Lib.Views
{
    public partial class PaymentPage : ContentPage
    {
        private BindableToolbarItem newMessageBarItem;

        [System.Diagnostics.CodeAnalysis.MemberNotNull("newMessageBarItem")]
        private void InitializeComponent()
        {
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("newMessageBarItem", newMessageBarItem = new BindableToolbarItem());
            if (newMessageBarItem.StyleId == null)
                newMessageBarItem.StyleId = "newMessageBarItem";

            Style = (Style)Application.Current.Resources["PageStatusBarStyle"];
            this.SetBinding(Page.TitleProperty, "Title");
            Shell.SetBackButtonBehavior(this, new BackButtonBehavior());

            newMessageBarItem.SetBinding(MenuItem.CommandProperty, "RefreshCommand");
            newMessageBarItem.SetValue(MenuItem.IconImageSourceProperty, new FontImageSource()
            {
                FontFamily = "Icons",
                Glyph = "\ue815",
                Size = 24d,
            });
            ToolbarItems.Add(newMessageBarItem);

            var rootGrid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition()
                    {
                        Height = GridLength.Star,
                    },
                },
            };
            rootGrid.IgnoreSafeArea = false;
            rootGrid.Children.Add(new BG());

            var tabView = new SfTabView()
            {
                Margin = new Thickness(5d),
            };
            tabView.Style = (Style)Application.Current.Resources["TabViewStyle"];
            tabView.SetValue(SfTabView.TabBarPlacementProperty, TabBarPlacement.Bottom);
            tabView.SetValue(SfTabView.IndicatorPlacementProperty, TabIndicatorPlacement.Bottom);
            tabView.SetAppTheme<object>(SfTabView.IndicatorBackgroundProperty,
                Application.Current.Resources["PrimaryLightColor"],
                Application.Current.Resources["PrimaryDarkColor"]);

            // Summary tab
            var summaryEmptyLabel = new Label()
            {
                Text = "Aucun paiement n'a été effectué, ou les données de paiement ne sont pas encore synchronisées.",
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10d, 40d),
                Style = (Style)Application.Current.Resources["SubTitleStyle"],
            };
            Grid.SetRow(summaryEmptyLabel, 1);
            summaryEmptyLabel.SetBinding(VisualElement.IsVisibleProperty, "MessageEmptyVisible");

            var summaryCollection = new CollectionView()
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                ItemTemplate = new DataTemplate(LoadPaymentSummaryPivotTemplate),
            };
            summaryCollection.SetBinding(ItemsView.ItemsSourceProperty, "Summaries");
            summaryCollection.SetBinding(VisualElement.IsVisibleProperty, "IsNotBusy");

            var summaryTab = new SfTabItem()
            {
                Header = "Récapitulatif",
                ImagePosition = TabImagePosition.Top,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new Grid()
                {
                    RowDefinitions =
                    {
                        new RowDefinition()
                        {
                            Height = GridLength.Star,
                        },
                    },
                    Children =
                    {
                        new ScrollView()
                        {
                            Padding = new Thickness(0d, 0d, 0d, 60d),
                            Content = new VerticalStackLayout()
                            {
                                Children =
                                {
                                    summaryEmptyLabel,
                                    summaryCollection,
                                },
                            },
                        },
                        new ShortcutBar()
                        {
                            Margin = new Thickness(0d, 0d, 0d, 20d),
                        },
                    },
                },
            };
            summaryTab.SetBinding(VisualElement.IsVisibleProperty, "ShowPaymentSummeries");
            tabView.Items.Add(summaryTab);

            // Monthly instalments tab
            var periodsEmptyLabel = new Label()
            {
                Text = "Aucun paiement n'a été effectué, ou les données de paiement ne sont pas encore synchronisées.",
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10d, 40d),
                Style = (Style)Application.Current.Resources["SubTitleStyle"],
            };
            Grid.SetRow(periodsEmptyLabel, 1);
            periodsEmptyLabel.SetBinding(VisualElement.IsVisibleProperty, "MessageEmptyVisible");

            var periodsCollection = new CollectionView()
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                ItemTemplate = new DataTemplate(new SummaryTemplate { root = this }.LoadDataTemplate),
            };
            periodsCollection.SetBinding(ItemsView.ItemsSourceProperty, "Summaries");
            periodsCollection.SetBinding(VisualElement.IsVisibleProperty, "IsNotBusy");

            var periodsTab = new SfTabItem()
            {
                Header = "Mensualités",
                ImagePosition = TabImagePosition.Top,
                Content = new Grid()
                {
                    RowDefinitions =
                    {
                        new RowDefinition()
                        {
                            Height = GridLength.Star,
                        },
                    },
                    Children =
                    {
                        periodsEmptyLabel,
                        new ScrollView()
                        {
                            Padding = new Thickness(0d, 0d, 0d, 60d),
                            Content = periodsCollection,
                        },
                        new ShortcutBar(),
                    },
                },
            };
            periodsTab.SetBinding(VisualElement.IsVisibleProperty, "ShowPaymentPeriodes");
            tabView.Items.Add(periodsTab);

            // Payments tab
            var detailsEmptyLabel = new Label()
            {
                Text = "Aucun paiement n'a été effectué, ou les données de paiement ne sont pas encore synchronisées.",
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10d, 40d),
                Style = (Style)Application.Current.Resources["SubTitleStyle"],
            };
            Grid.SetRow(detailsEmptyLabel, 1);
            detailsEmptyLabel.SetBinding(VisualElement.IsVisibleProperty, "MessageEmptyVisible");

            var detailsHeaderGrid = new Grid()
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition()
                    {
                        Width = GridLength.Star,
                    },
                    new ColumnDefinition()
                    {
                        Width = GridLength.Star,
                    },
                    new ColumnDefinition()
                    {
                        Width = GridLength.Star,
                    },
                },
                HeightRequest = 30d,
            };
            detailsHeaderGrid.SetAppTheme<object>(VisualElement.BackgroundColorProperty,
                Application.Current.Resources["PrimaryContainerLightColor"],
                Application.Current.Resources["PrimaryContainerDarkColor"]);
            detailsHeaderGrid.Add(new Label()
            {
                Text = "Date",
                Style = (Style)Application.Current.Resources["HeaderTitleStyle"],
            }, 0);
            detailsHeaderGrid.Add(new Label()
            {
                Text = "N° reçu",
                Style = (Style)Application.Current.Resources["HeaderTitleStyle"],
            }, 1);
            detailsHeaderGrid.Add(new Label()
            {
                Text = "Montant",
                Style = (Style)Application.Current.Resources["HeaderTitleStyle"],
            }, 2);

            var invoicesCollection = new CollectionView()
            {
                BackgroundColor = Colors.White,
                ItemTemplate = CreatePaymentHistoryTemplate(),
            };
            invoicesCollection.SetBinding(ItemsView.ItemsSourceProperty, "InvoicesDatasource");
            invoicesCollection.SetBinding(VisualElement.IsVisibleProperty, "MessageEmptyVisible", converter: new InverseBooleanConverter());

            var detailsScrollView = new ScrollView()
            {
                Padding = new Thickness(0d, 0d, 0d, 60d),
                Content = new VerticalStackLayout()
                {
                    Children =
                    {
                        detailsHeaderGrid,
                        invoicesCollection,
                    },
                },
            };
            Grid.SetRow(detailsScrollView, 2);

            var detailsShortcutBar = new ShortcutBar()
            {
                Margin = new Thickness(0d, 0d, 0d, 20d),
            };
            Grid.SetRow(detailsShortcutBar, 2);

            var detailsTab = new SfTabItem()
            {
                Header = "Règlements",
                ImagePosition = TabImagePosition.Top,
                Content = new Grid()
                {
                    RowDefinitions =
                    {
                        new RowDefinition()
                        {
                            Height = GridLength.Auto,
                        },
                        new RowDefinition()
                        {
                            Height = GridLength.Auto,
                        },
                        new RowDefinition()
                        {
                            Height = GridLength.Star,
                        },
                    },
                    Children =
                    {
                        detailsEmptyLabel,
                        detailsScrollView,
                        detailsShortcutBar,
                    },
                },
            };
            detailsTab.SetBinding(VisualElement.IsVisibleProperty, "ShowPaymentDetails");
            tabView.Items.Add(detailsTab);

            rootGrid.Children.Add(tabView);

            var messageIndicator = new MessageIndicator()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
            };
            messageIndicator.SetBinding(MessageIndicator.IsBusyProperty, "IsBusy");
            messageIndicator.SetBinding(MessageIndicator.LoadingTextProperty, "LoadingText");
            messageIndicator.SetBinding(MessageIndicator.MessageTypeProperty, "MessageType");
            messageIndicator.SetBinding(MessageIndicator.MessageProperty, "Message");
            messageIndicator.SetBinding(MessageIndicator.DescriptionProperty, "MessageDescription");
            messageIndicator.SetValue(MessageIndicator.ButtonActionVisibleProperty, false);
            messageIndicator.SetBinding(MessageIndicator.ButtonActionProperty, "RefreshCommand");
            rootGrid.Children.Add(messageIndicator);

            Content = rootGrid;
        }
    }
}
