/*
 * Drives a shortcut bar that shows one of two button groups at a time. The private group is for a
 * session with a subscription, and its buttons toggle the flyout or open pages. The public group's
 * buttons open contact HTML, a map location or external URLs. Initialize must run after
 * construction: it decides item visibility from storage, params and the session, picks the
 * starting group and sets the arrow buttons. The Set*Visible methods toggle single items by their
 * fixed array position. Each change raises PropertyChanged for VisibleItems, whose getter refills
 * one shared collection as left arrow, active group, right arrow.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Repositories;
using selvaRex.Mobile.Lib.Resources;
using selvaRex.Mobile.Lib.Services;
using selvaRex.Mobile.Lib.Views;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace selvaRex.Mobile.Lib.ViewControls.Common
{
    public partial class ShortcutBarViewModel : ObservableObject
    {
        /// <summary>
        /// Both dependencies are resolved from LibImpl.ServiceContainer in the constructor, not
        /// passed in.
        /// </summary>
        private readonly RepositoriesFactory repositories;
        private readonly Session session;
        /// <summary>
        /// Initialize and the Set*Visible methods address these items by index 0 to 4, in the order
        /// flyout toggle, news, links, settings, info. Reordering the list silently retargets those
        /// methods.
        /// </summary>
        private readonly IEnumerable<ShortcutItem> privateItems;
        /// <summary>
        /// Indexes 0 to 5 are Contact, Location, Web, Youtube, Facebook and Instagram. Initialize's
        /// checks and ShowInfo's branches both rely on this order and these parameter strings.
        /// </summary>
        private readonly IEnumerable<ShortcutItem> publicItems;
        /// <summary>
        /// The arrows are always the first and last entries of VisibleItems, and only their Visible
        /// flag changes.
        /// </summary>
        private readonly ShortcutItem leftArrow;
        private readonly ShortcutItem rightArrow;
        /// <summary>
        /// Selects the group that VisibleItems returns. It is set by Initialize and by the two
        /// scroll commands.
        /// </summary>
        private ItemsShown itemsShown;
        /// <summary>
        /// Starts true and is recomputed in Initialize. It gates both BarVisible and the right
        /// arrow.
        /// </summary>
        private bool publicItemsVisible = true;
        /// <summary>
        /// These flags remember a hide requested through SetContactVisible or SetLinksVisible, so a
        /// later Initialize does not show the item again.
        /// </summary>
        private bool contactVisible = true;
        private bool linksVisible = true;

        /// <summary>
        /// The source generator turns this field into a BarVisible property that raises change
        /// notification.
        /// </summary>
        [ObservableProperty]
        private bool barVisible;

        public ShortcutBarViewModel()
        {
            // Created first so the VisibleItems getter always refills this one instance, and
            // bindings keep a stable reference.
            this.visibleItems = [];
            this.repositories = LibImpl.ServiceContainer.GetService<RepositoriesFactory>();
            this.session = LibImpl.ServiceContainer.GetService<Session>();
            // The commands used here are the properties generated from the [RelayCommand] methods
            // below.
            this.privateItems =
            [
                new ShortcutItem
                {
                    Icon = "\ue820",
                    Command = this.ShowHideFlyoutCommand,
                    Color = Microsoft.Maui.Graphics.Color.FromArgb("#00404A")
                },
                new ShortcutItem
                {
                    Icon = "\ue80b",
                    Command = this.OpenPrivateNewsPageCommand,
                    Color = Microsoft.Maui.Graphics.Color.FromArgb("#ffff0000")
                },
                new ShortcutItem
                {
                    Icon = "\ue839",
                    Command = this.OpenLinksPageCommand,
                    Color = Microsoft.Maui.Graphics.Color.FromArgb("#ff0000ff")
                },
                new ShortcutItem
                {
                    Icon = "\ue803",
                    Command = this.OpenSettingsPageCommand,
                    Color = Microsoft.Maui.Graphics.Color.FromArgb("#800080")
                },
                new ShortcutItem
                {
                    Icon = "\ue81e",
                    Command = this.OpenInfoPageCommand,
                    Color = Microsoft.Maui.Graphics.Color.FromArgb("#ff008000")
                },
            ];
            this.publicItems =
            [
                new ShortcutItem
                {
                    // All public items share ShowInfoCommand and differ only by CommandParameter.
                    // The parameter must equal a ShowInfo branch string exactly, because that
                    // comparison is case-sensitive.
                    Icon = "\uE81D",
                    Command = this.ShowInfoCommand,
                    CommandParameter = "Contact",
                    Color = Microsoft.Maui.Graphics.Color.FromArgb("#BFED00FF")
                },
                new ShortcutItem
                {
                    Icon = "\uF031",
                    Command = this.ShowInfoCommand,
                    CommandParameter = "Location",
                    Color = Microsoft.Maui.Graphics.Color.FromArgb("#1EA361")
                },
                new ShortcutItem
                {
                    Icon = "\uF04F",
                    Command = this.ShowInfoCommand,
                    CommandParameter = "Web",
                    Color = Microsoft.Maui.Graphics.Color.FromArgb("#FF5733")
                },
                new ShortcutItem
                {
                    Icon = "\ue81c",
                    Command = this.ShowInfoCommand,
                    CommandParameter = "Youtube",
                    Color = Microsoft.Maui.Graphics.Color.FromArgb("#ff0000")
                },
                new ShortcutItem
                {
                    Icon = "\uf301",
                    Command = this.ShowInfoCommand,
                    CommandParameter = "Facebook",
                    Color = Microsoft.Maui.Graphics.Color.FromArgb("#1877F2")
                },
                new ShortcutItem
                {
                    Icon = "\uf32d",
                    Command = this.ShowInfoCommand,
                    CommandParameter = "Instagram",
                    Color = Microsoft.Maui.Graphics.Color.FromArgb("#5851DB")
                },
            ];
            // The left arrow switches to the private group. The right arrow below switches to the
            // public group.
            this.leftArrow = new ShortcutItem()
            {
                Icon = "\ue835",
                Command = this.ScrollLeftCommand,
                Color = Helpers.Styles.SelectedColorBrush.Color
            };
            this.rightArrow = new ShortcutItem()
            {
                Icon = "\ue836",
                Command = this.ScrollRightCommand,
                Color = Helpers.Styles.SelectedColorBrush.Color
            };
        }

        internal async Task Initialize()
        {
            var item = this.publicItems.ElementAt(0);
            // Contact needs both the stored flag and a localized file, named contact.<current
            // language>.html, in the "contact" folder. The && skips the file check when contact
            // was hidden.
            item.Visible = this.contactVisible && await StorageService.FileExists("contact", $"contact.{Helpers.LocalizationResourceManager.Instance.CurrentLanguage}.html");
            item = this.publicItems.ElementAt(1);
            // Each remaining public item is shown only when its param key exists and is not empty.
            item.Visible = await this.repositories.Params.ExistsAndNotEmpty("location");
            item = this.publicItems.ElementAt(2);
            item.Visible = await this.repositories.Params.ExistsAndNotEmpty("web-site-url");
            item = this.publicItems.ElementAt(3);
            item.Visible = await this.repositories.Params.ExistsAndNotEmpty("youtube-channel-url");
            item = this.publicItems.ElementAt(4);
            item.Visible = await this.repositories.Params.ExistsAndNotEmpty("facebook-page-url");
            item = this.publicItems.ElementAt(5);
            item.Visible = await this.repositories.Params.ExistsAndNotEmpty("instagram-page-url");
            // Must come after all six checks, because both BarVisible and the right arrow read it.
            this.publicItemsVisible = this.publicItems.Any(x => x.Visible);
            // && binds tighter than ||, so this reads (no subscription and some public item) or (a
            // subscription). Subscribed sessions always see the bar, and others see it only when
            // at least one public item is visible.
            this.BarVisible = this.session.CurrentSubscription == null && this.publicItemsVisible || this.session.CurrentSubscription != null;
            this.itemsShown = this.session.CurrentSubscription == null ? ItemsShown.Public : ItemsShown.Private;
            item = this.privateItems.ElementAt(2);
            // The subscription null check comes before HasLinks, so the Id is read and the
            // repository queried only when a subscription exists.
            item.Visible = this.linksVisible && this.session.CurrentSubscription != null && await this.repositories.Links.HasLinks(this.session.CurrentSubscription.Id);
            // Runs after itemsShown and publicItemsVisible are set, because it reads both.
            this.UpdateButtonVisibility();
            // Makes bindings re-read VisibleItems, which rebuilds the collection with the new
            // flags.
            this.OnPropertyChanged(nameof(this.VisibleItems));
        }

        /// <summary>
        /// Stores the flag for future Initialize runs and applies it to the item directly, without
        /// checking the contact file again.
        /// </summary>
        internal void SetContactVisible(bool visible)
        {
            this.contactVisible = visible;
            this.publicItems.ElementAt(0).Visible = visible;
            this.OnPropertyChanged(nameof(this.VisibleItems));
        }

        /// <summary>
        /// No flag is kept here, because Initialize never touches private items 0, 1, 3 or 4, so
        /// the value set here stays.
        /// </summary>
        internal void SetMenuVisible(bool visible)
        {
            this.privateItems.ElementAt(0).Visible = visible;
            this.OnPropertyChanged(nameof(this.VisibleItems));
        }

        internal void SetNewsVisible(bool visible)
        {
            this.privateItems.ElementAt(1).Visible = visible;
            this.OnPropertyChanged(nameof(this.VisibleItems));
        }

        /// <summary>
        /// Stored like the contact flag. A later Initialize combines it with the subscription and
        /// link checks.
        /// </summary>
        internal void SetLinksVisible(bool visible)
        {
            this.linksVisible = visible;
            this.privateItems.ElementAt(2).Visible = visible;
            this.OnPropertyChanged(nameof(this.VisibleItems));
        }

        internal void SetSettingsVisible(bool visible)
        {
            this.privateItems.ElementAt(3).Visible = visible;
            this.OnPropertyChanged(nameof(this.VisibleItems));
        }

        internal void SetAboutVisible(bool visible)
        {
            this.privateItems.ElementAt(4).Visible = visible;
            this.OnPropertyChanged(nameof(this.VisibleItems));
        }

        /// <summary>
        /// Example: a subscribed session with some public item visible starts on Private, so the
        /// left arrow is hidden and the right arrow shown. After ScrollRight it is on Public, so
        /// the left arrow is shown and the right arrow hidden. Without a subscription both arrows
        /// stay hidden, so the bar never leaves the public group.
        /// </summary>
        private void UpdateButtonVisibility()
        {
            this.leftArrow.Visible = this.itemsShown == ItemsShown.Public && this.session.CurrentSubscription != null;
            this.rightArrow.Visible = this.itemsShown == ItemsShown.Private && this.session.CurrentSubscription != null && this.publicItemsVisible;
        }

        /// <summary>
        /// Bound to the left arrow, which is only visible while the public group is shown.
        /// </summary>
        [RelayCommand]
        private void ScrollLeft()
        {
            this.itemsShown = ItemsShown.Private;
            this.UpdateButtonVisibility();
            this.OnPropertyChanged(nameof(this.VisibleItems));
        }

        [RelayCommand]
        private void ScrollRight()
        {
            this.itemsShown = ItemsShown.Public;
            this.UpdateButtonVisibility();
            this.OnPropertyChanged(nameof(this.VisibleItems));
        }

        /// <summary>
        /// Shared backing collection. It is refilled on every read of VisibleItems, never replaced.
        /// </summary>
        private readonly ObservableCollection<ShortcutItem> visibleItems;

        public ObservableCollection<ShortcutItem> VisibleItems
        {
            get
            {
                // Items are added whatever their Visible flag, so hiding happens through each
                // item's flag rather than by leaving it out.
                var items = this.itemsShown == ItemsShown.Private ? this.privateItems : this.publicItems;

                // Clear and each Add raise collection-change events. The private group yields 7
                // entries (5 plus 2 arrows) and the public group 8 (6 plus 2).
                this.visibleItems.Clear();
                this.visibleItems.Add(this.leftArrow);
                foreach (var item in items)
                {
                    this.visibleItems.Add(item);
                }

                this.visibleItems.Add(this.rightArrow);

                return this.visibleItems;
            }
        }

        [RelayCommand]
        protected void ShowHideFlyout()
        {
            // Lays out the current page at its width and height plus one unit each, then flips
            // FlyoutIsPresented, so repeated taps alternate between open and closed.
            Shell.Current.CurrentPage.Layout(new Microsoft.Maui.Graphics.Rect(0, 0, Shell.Current.CurrentPage.Width + 1, Shell.Current.CurrentPage.Height + 1));
            Shell.Current.FlyoutIsPresented = !Shell.Current.FlyoutIsPresented;
        }

        [RelayCommand]
        private async Task ShowInfo(string type)
        {
            try
            {
                // Any type string matching no branch falls through and does nothing.
                if (type == "Contact")
                {
                    // Reads the same localized file name that Initialize checked for existence.
                    var content = await StorageService.ReadAllTextAsync("contact", $"contact.{Helpers.LocalizationResourceManager.Instance.CurrentLanguage}.html");
                    content = content.RemoveTargetAttribute();
                    await Shell.Current.ShowPage<HtmlViewerPage>(QueryParams
                        .Set("Title", "Contact")
                        .Add("Content", content ?? string.Empty));
                }
                else if (type == "Web")
                {
                    // A missing or empty URL does nothing. Otherwise the Launcher is used when it
                    // reports it can open the URI, and the Browser is the fallback.
                    var uri = await this.repositories.Params.Get<string>("web-site-url");
                    if (!string.IsNullOrEmpty(uri))
                    {
                        if (await Launcher.Default.CanOpenAsync(uri))
                        {
                            await Launcher.Default.OpenAsync(uri);
                        }
                        else
                        {
                            await Browser.Default.OpenAsync(uri);
                        }
                    }
                }
                else if (type == "Facebook")
                {
                    var uri = await this.repositories.Params.Get<string>("facebook-page-url");
                    if (!string.IsNullOrEmpty(uri))
                    {
                        if (await Launcher.Default.CanOpenAsync(uri))
                        {
                            await Launcher.Default.OpenAsync(uri);
                        }
                        else
                        {
                            await Browser.Default.OpenAsync(uri);
                        }
                    }
                }
                else if (type == "Instagram")
                {
                    var uri = await this.repositories.Params.Get<string>("instagram-page-url");
                    if (!string.IsNullOrEmpty(uri))
                    {
                        if (await Launcher.Default.CanOpenAsync(uri))
                        {
                            await Launcher.Default.OpenAsync(uri);
                        }
                        else
                        {
                            await Browser.Default.OpenAsync(uri);
                        }
                    }
                }
                else if (type == "Youtube")
                {
                    var uri = await this.repositories.Params.Get<string>("youtube-channel-url");
                    if (!string.IsNullOrEmpty(uri))
                    {
                        if (await Launcher.Default.CanOpenAsync(uri))
                        {
                            await Launcher.Default.OpenAsync(uri);
                        }
                        else
                        {
                            await Browser.Default.OpenAsync(uri);
                        }
                    }
                }
                else if (type == "Location")
                {
                    // The stored location param is read as Models.Location and converted to a MAUI
                    // Location, then opened with default map options.
                    var loc = await this.repositories.Params.Get<Models.Location>("location");
                    if (loc != null)
                    {
                        var location = new Microsoft.Maui.Devices.Sensors.Location(loc.Latitude, loc.Longitude);
                        var options = new MapLaunchOptions();

                        await Map.Default.OpenAsync(location, options);
                    }
                }
            }
            catch (Exception)
            {
                // A failure in any branch, such as file reading, navigation or launching, ends
                // here as a long toast with the localized error text at text size 14. The
                // exception is not rethrown.
                await Toast.Make(AppResources.ErrorOccurred, ToastDuration.Long, 14).Show();
            }
        }

        /// <summary>
        /// Each of these four commands opens one page through the Shell ShowPage helper. They back
        /// the news, links, info and settings buttons of the private group.
        /// </summary>
        [RelayCommand]
        private async Task OpenPrivateNewsPage()
        {
            await Shell.Current.ShowPage<NewsPage>();
        }

        [RelayCommand]
        private async Task OpenLinksPage()
        {
            await Shell.Current.ShowPage<LinksPage>();
        }

        [RelayCommand]
        private async Task OpenInfoPage()
        {
            await Shell.Current.ShowPage<InfoPage>();
        }

        [RelayCommand]
        private async Task OpenSettingsPage()
        {
            await Shell.Current.ShowPage<SettingsPage>();
        }
    }

    /// <summary>
    /// Holds the state of one bar button. Its properties raise no change notifications, so the view
    /// model raises VisibleItems after editing them. Visible defaults to true and Color to white
    /// when not set.
    /// </summary>
    public class ShortcutItem
    {
        public string Icon { get; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public bool Visible { get; set; } = true;
        public Microsoft.Maui.Graphics.Color Color { get; set; } = Colors.White;
    }
}
