/*
 * Keeps the shell's flyout menu and header in step with the session's status. OnInitializedAsync
 * resolves the Session if none is set and subscribes to StatusChanged; OnUnloaded removes that
 * handler. Each status change rebuilds the menu on the main thread. A true status fills the header
 * from the parent or student and adds Home, then one entry for each feature that maps to a page,
 * with badges kept live. A false status clears the header, and log-out and account deletion both
 * end on PublicPage.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Resources;
using selvaRex.Mobile.Lib.Services;
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core;

namespace selvaRex.Mobile.Lib.ViewModels;

public partial class AppShellViewModel : AppViewModelBase
{
    /// <summary>
    /// The flyout item whose Items are rebuilt on every status change; it is passed in, not created
    /// here.
    /// </summary>
    private readonly FlyoutItem menuContainer;
    private readonly IServiceContainer serviceProvider;        

    [ObservableProperty]
    string fullName;

    [ObservableProperty]
    Language profile;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ContentType))]
    ImageSource picture;

    public AppShellViewModel(IServiceContainer sp, FlyoutItem menuContainer)
    {
        this.serviceProvider=sp;
        this.menuContainer=menuContainer;        
    }

    /// <summary>
    /// A true status is treated as having a current subscription, which both the header and the
    /// menu read.
    /// </summary>
    private void StatusChanged(bool status)
    {
        // Calls from other threads post themselves to the main thread and return, so the menu and
        // bound properties are only changed there.
        if (!MainThread.IsMainThread)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                this.StatusChanged(status);
            });
            return;
        }

        // Emptying first means repeated status changes rebuild the menu rather than appending
        // duplicate entries; a false status leaves it empty.
        this.menuContainer.Items.Clear();

        if (status)
        {
            var sub = Session.CurrentSubscription;

            // Any profile other than Parent takes the student's name and picture.
            if (sub.Profile==Models.Profile.Parent)
            {
                this.FullName=sub.Parent.FullName;
                this.Profile=Language.Parent;
                this.Picture=sub.Parent.Picture;
            }
            else
            {
                this.FullName=sub.Student.FullName;
                this.Profile=Language.Student;
                this.Picture=sub.Student.Picture;
            }

            var menu = new ShellContentEx
            {
                Title=AppResources.Home,
                Page=typeof(MainPage),
                Icon=new FontImageSource
                {
                    FontFamily="Icons",
                    Size=16,
                    Color=Styles.StatusBarColorBrush.Color,
                    Glyph="\uE80A"
                }
            };

            // Home is always the first entry, ahead of the features.
            menuContainer.Items.Add(menu);

            foreach (var feature in Session.CurrentSubscription.Features)
            {
                var featurePage = feature.Enum.Page();

                // Features whose enum maps to no page get no menu entry.
                if (featurePage==null) continue;

                ShellContentEx shellContent = new()
                {
                    Title=feature.Title.ToString(),
                    Page=featurePage.PageType,
                    Icon=feature.Image,
                    Badge=feature.Bagde
                };

                menuContainer.Items.Add(shellContent);

                // Each handler captures its own shellContent, so a later badge change on the
                // feature updates only that menu entry.
                feature.PropertyChanged+=(s, e) =>
                {
                    if (e.PropertyName==nameof(feature.Bagde))
                    {
                        shellContent.Badge=feature.Bagde;
                    }
                };
            }
        }
        else
        {
            this.FullName=null;
            this.Profile=null;
            this.Picture=null;
        }
    }
    public override async Task OnInitializedAsync()
    {
        // The null-coalescing assignment keeps a Session that was already set.
        this.Session ??= serviceProvider.GetService<Session>();
        this.Session.StatusChanged+=StatusChanged;
    }

    public void OnUnloaded()
    {
        // Pairs with the subscription made in OnInitializedAsync.
        this.Session.StatusChanged-=StatusChanged;
    }

    /// <summary>
    /// Picture notifies this property too, so the header switches to custom content whenever a
    /// picture is set and back to default when it is null.
    /// </summary>
    public ContentType ContentType
    {
        get
        {
            if (this.Picture!=null) return Syncfusion.Maui.Core.ContentType.Custom;
            return Syncfusion.Maui.Core.ContentType.Default;
        }
    }

    [RelayCommand]
    private async Task LogOut()
    {
        Session.Logout();
        await Shell.Current.ShowPage<PublicPage>(true);
    }
    
    [RelayCommand]
    private async Task DeleteMyAccount()
    {
        if (Session.CurrentSubscription!=null)
        {
            // Nothing is removed unless the user confirms; the flyout is closed before the
            // subscription is removed and the public page shown.
            if (await Shell.Current.DisplayAlert(AppResources.DeletingMyAccount, AppResources.DeletingAccountConfirmation, AppResources.Yes, AppResources.No))
            {
                Shell.Current.FlyoutIsPresented=false;
                await this.Session.RemoveCurrentSubscription();
                await Shell.Current.ShowPage<PublicPage>(true);
            }
        }
    }


}
