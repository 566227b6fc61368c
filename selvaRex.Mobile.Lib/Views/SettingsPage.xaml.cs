/*
 * Builds the settings page in code: five popups for deletion, messages and password protection, a
 * bordered list of settings, a version line, an update notice and a shortcut bar. Popups, switches
 * and buttons bind their commands and values by name to the page's BindingContext.
 */
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.ViewControls.Common;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.Popup;

namespace selvaRex.Mobile.Lib.Views;

[XamlFilePath("Views\\SettingsPage.xaml")]
public partial class SettingsPage : ContentPage
{
    private SfPopup confirmDeletionPopup, messagePopup, protectAccountPopup, unprotectAccountPopup, changePasswordPopup;

    public SettingsPage()
    {
        InitializeComponent();
    }

    private object LoadUnprotectAccountTemplate() => new UnprotectAccountTemplate().LoadDataTemplate();

    private object LoadProtectAccountTemplate()
    {
        // Reuses the unprotect layout and swaps only the question text, which relies on the
        // question label being child 0.
        var grid = (Grid)new UnprotectAccountTemplate().LoadDataTemplate();
        ((Label)grid.Children[0]).Text = "Souhaitez-vous sécuriser votre compte en activant la protection par mot de passe selvaRex ?";
        return grid;
    }

    private void InitializeComponent()
    {
        SetBinding(TitleProperty, Translate("Settings"));
        Shell.SetBackButtonBehavior(this, new BackButtonBehavior());

        var rootGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            },
            IgnoreSafeArea = false
        };

        var background = new BG();
        Grid.SetRowSpan(background, 3);
        rootGrid.Children.Add(background);

        confirmDeletionPopup = new SfPopup
        {
            ShowFooter = true,
            AppearanceMode = PopupButtonAppearanceMode.TwoButton,
            AnimationMode = PopupAnimationMode.Zoom
        };
        confirmDeletionPopup.SetBinding(SfPopup.HeaderTitleProperty, Translate("Confirmation"));
        confirmDeletionPopup.SetBinding(SfPopup.MessageProperty, Translate("DeletingAccountConfirmation"));
        confirmDeletionPopup.SetBinding(SfPopup.AcceptButtonTextProperty, Translate("Yes"));
        confirmDeletionPopup.SetBinding(SfPopup.DeclineButtonTextProperty, Translate("No"));
        confirmDeletionPopup.SetBinding(SfPopup.AcceptCommandProperty, "RemoveCurrentSubscriptionCommand");
        rootGrid.Children.Add(confirmDeletionPopup);

        messagePopup = new SfPopup
        {
            ShowFooter = true,
            AppearanceMode = PopupButtonAppearanceMode.OneButton,
            AnimationMode = PopupAnimationMode.Zoom,
            HeaderTitle = "Attention"
        };
        messagePopup.SetBinding(SfPopup.MessageProperty, "Message");
        rootGrid.Children.Add(messagePopup);

        protectAccountPopup = new SfPopup
        {
            ShowFooter = true,
            AppearanceMode = PopupButtonAppearanceMode.TwoButton,
            AnimationMode = PopupAnimationMode.Zoom,
            StaysOpen = true,
            HeightRequest = 340
        };
        protectAccountPopup.SetBinding(SfPopup.HeaderTitleProperty, Translate("Confirmation"));
        protectAccountPopup.SetBinding(SfPopup.AcceptButtonTextProperty, Translate("Yes"));
        protectAccountPopup.SetBinding(SfPopup.DeclineButtonTextProperty, Translate("No"));
        protectAccountPopup.SetBinding(SfPopup.AcceptCommandProperty, "SetPasswordCommand");
        protectAccountPopup.SetBinding(SfPopup.DeclineCommandProperty, "PopupProtectionCanceledCommand");
        protectAccountPopup.ContentTemplate = new DataTemplate(LoadProtectAccountTemplate);
        rootGrid.Children.Add(protectAccountPopup);

        unprotectAccountPopup = new SfPopup
        {
            ShowFooter = true,
            AppearanceMode = PopupButtonAppearanceMode.TwoButton,
            AnimationMode = PopupAnimationMode.Zoom,
            StaysOpen = true,
            HeightRequest = 340
        };
        unprotectAccountPopup.SetBinding(SfPopup.HeaderTitleProperty, Translate("Confirmation"));
        unprotectAccountPopup.SetBinding(SfPopup.AcceptButtonTextProperty, Translate("Yes"));
        unprotectAccountPopup.SetBinding(SfPopup.DeclineButtonTextProperty, Translate("No"));
        unprotectAccountPopup.SetBinding(SfPopup.AcceptCommandProperty, "UnsetPasswordCommand");
        unprotectAccountPopup.SetBinding(SfPopup.DeclineCommandProperty, "PopupProtectionCanceledCommand");
        unprotectAccountPopup.ContentTemplate = new DataTemplate(LoadUnprotectAccountTemplate);
        rootGrid.Children.Add(unprotectAccountPopup);

        changePasswordPopup = new SfPopup
        {
            ShowFooter = true,
            AppearanceMode = PopupButtonAppearanceMode.TwoButton,
            AnimationMode = PopupAnimationMode.Zoom,
            StaysOpen = true,
            HeightRequest = 360
        };
        changePasswordPopup.SetBinding(SfPopup.HeaderTitleProperty, Translate("Confirmation"));
        changePasswordPopup.SetBinding(SfPopup.AcceptButtonTextProperty, Translate("Yes"));
        changePasswordPopup.SetBinding(SfPopup.DeclineButtonTextProperty, Translate("No"));
        changePasswordPopup.SetBinding(SfPopup.AcceptCommandProperty, "ChangePasswordCommand");
        changePasswordPopup.SetBinding(SfPopup.DeclineCommandProperty, "PopupProtectionCanceledCommand");
        changePasswordPopup.ContentTemplate = new DataTemplate(LoadChangePasswordTemplate);
        rootGrid.Children.Add(changePasswordPopup);

        var border = new Border
        {
            Style = (Style)Resource("BorderContainerStyle"),
            Margin = new Thickness(5),
            Padding = new Thickness(10)
        };
        var content = new VerticalStackLayout { Spacing = 3 };

        var themeGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(200)),
                new ColumnDefinition(GridLength.Star)
            },
            IsVisible = false
        };
        themeGrid.Children.Add(new Label { Text = "Thème", VerticalOptions = LayoutOptions.Center });
        var themeComboBox = new SfComboBox();
        Grid.SetColumn(themeComboBox, 1);
        themeComboBox.SetBinding(SfComboBox.ItemsSourceProperty, "Themes");
        themeComboBox.IsEnabled = false;
        themeComboBox.IsClearButtonVisible = false;
        themeComboBox.DisplayMemberPath = "Name";
        themeComboBox.TextMemberPath = "Name";
        themeComboBox.IsEditable = false;
        themeComboBox.SetBinding(SfComboBox.SelectedItemProperty, "CurrentTheme");
        themeGrid.Children.Add(themeComboBox);
        content.Children.Add(themeGrid);

        var languageGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(200)),
                new ColumnDefinition(GridLength.Star)
            },
            IsVisible = false
        };
        var languageLabel = new Label { VerticalOptions = LayoutOptions.Center };
        languageLabel.SetBinding(Label.TextProperty, Translate("Language"));
        languageGrid.Children.Add(languageLabel);
        var languageComboBox = new SfComboBox
        {
            ItemsSource = LocalizationResourceManager.Languages,
            IsEnabled = false,
            IsClearButtonVisible = false,
            DisplayMemberPath = "Name",
            TextMemberPath = "Name",
            IsEditable = false
        };
        Grid.SetColumn(languageComboBox, 1);
        languageComboBox.SetBinding(SfComboBox.SelectedItemProperty, "CurrentLanguage");
        languageGrid.Children.Add(languageComboBox);
        content.Children.Add(languageGrid);

        var protectGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(200)),
                new ColumnDefinition(GridLength.Star)
            }
        };
        var protectLabel = new Label { VerticalOptions = LayoutOptions.Center };
        protectLabel.SetBinding(Label.TextProperty, Translate("ProtectMyAccount"));
        protectGrid.Children.Add(protectLabel);
        var protectSwitch = new SfSwitch { HorizontalOptions = LayoutOptions.End };
        Grid.SetColumn(protectSwitch, 1);
        protectSwitch.SetBinding(SfSwitch.IsOnProperty, "CurrentAccountProtected");
        protectGrid.Children.Add(protectSwitch);
        content.Children.Add(protectGrid);

        var changePasswordLayout = new StackLayout { Padding = new Thickness(20) };
        var changePasswordLabel = new Label
        {
            TextDecorations = TextDecorations.Underline,
            HorizontalOptions = LayoutOptions.Center
        };
        changePasswordLabel.SetBinding(Label.TextProperty, Translate("ChangeMyPassword"));
        changePasswordLabel.SetAppTheme(Label.TextColorProperty, Resource("HighlightLightColor"), Resource("HighlightDarkColor"));
        var changePasswordTap = new TapGestureRecognizer();
        changePasswordTap.SetBinding(TapGestureRecognizer.CommandProperty, "FormChangeCurrentPasswordCommand");
        changePasswordLabel.GestureRecognizers.Add(changePasswordTap);
        changePasswordLayout.Children.Add(changePasswordLabel);
        content.Children.Add(changePasswordLayout);

        var agendaGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(200)),
                new ColumnDefinition(GridLength.Star)
            }
        };
        agendaGrid.Children.Add(new Label { Text = "Accès à l'agenda", VerticalOptions = LayoutOptions.Center });
        var agendaSwitch = new SfSwitch { HorizontalOptions = LayoutOptions.End };
        Grid.SetColumn(agendaSwitch, 1);
        agendaSwitch.SetBinding(SfSwitch.IsOnProperty, "AgendaAutorized");
        agendaSwitch.SetBinding(SfSwitch.IsEnabledProperty, "AgendaAutorizedEnabled");
        agendaGrid.Children.Add(agendaSwitch);
        content.Children.Add(agendaGrid);

        var filesGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(200)),
                new ColumnDefinition(GridLength.Star)
            }
        };
        filesGrid.Children.Add(new Label { Text = "Accès aux fichiers", VerticalOptions = LayoutOptions.Center });
        var filesSwitch = new SfSwitch { HorizontalOptions = LayoutOptions.End };
        Grid.SetColumn(filesSwitch, 1);
        filesSwitch.SetBinding(SfSwitch.IsOnProperty, "FilesAutorized");
        filesSwitch.SetBinding(SfSwitch.IsEnabledProperty, "FilesAutorizedEnabled");
        filesGrid.Children.Add(filesSwitch);
        content.Children.Add(filesGrid);

        var deleteAccountButton = new SfButton { Style = (Style)Resource("PrimaryButtonStyle") };
        deleteAccountButton.SetBinding(SfButton.TextProperty, Translate("DeleteMyAccount"));
        deleteAccountButton.SetBinding(SfButton.CommandProperty, "AskRemoveCurrentSubscriptionCommand");
        deleteAccountButton.SetAppTheme(SfButton.BackgroundProperty, Resource("ErrorLightColor"), Resource("ErrorDarkColor"));
        deleteAccountButton.TextColor = Colors.White;
        deleteAccountButton.Margin = new Thickness(0, 50);
        deleteAccountButton.HorizontalOptions = LayoutOptions.Center;
        content.Children.Add(deleteAccountButton);

        content.Children.Add(new StackLayout
        {
            BackgroundColor = Color.FromArgb("#E4E4E4"),
            HeightRequest = 1
        });

        var versionLabel = new Label
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        versionLabel.SetBinding(Label.TextProperty, "AppVersion");
        content.Children.Add(versionLabel);

        var updateLayout = new StackLayout
        {
            Orientation = StackOrientation.Vertical,
            Padding = new Thickness(20)
        };
        updateLayout.SetBinding(IsVisibleProperty, "UpdateAvailable");
        updateLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;
        updateLayout.Spacing = 5;

        var updateLabel = new Label
        {
            Text = "Une nouvelle version de l'application est disponible. Cliquez sur Fermer l'application pour procéder à la mise à jour."
        };
        updateLabel.SetAppTheme(Label.TextColorProperty, Resource("ErrorLightColor"), Resource("ErrorDarkColor"));
        updateLabel.HorizontalTextAlignment = TextAlignment.Center;
        updateLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
        updateLabel.FontAttributes = FontAttributes.Bold;
        updateLayout.Children.Add(updateLabel);

        var quitButton = new SfButton
        {
            Text = "Fermer l'application",
            Style = (Style)Resource("PrimaryButtonStyle")
        };
        quitButton.SetAppTheme(SfButton.BackgroundProperty, Resource("ErrorLightColor"), Resource("ErrorDarkColor"));
        quitButton.TextColor = Colors.White;
        quitButton.HorizontalOptions = LayoutOptions.Center;
        quitButton.SetBinding(SfButton.CommandProperty, "QuitCommand");
        updateLayout.Children.Add(quitButton);
        content.Children.Add(updateLayout);

        border.Content = content;
        rootGrid.Children.Add(border);

        var shortcutBar = new ShortcutBar();
        Grid.SetRow(shortcutBar, 2);
        shortcutBar.SetValue(ShortcutBar.SettingsVisibleProperty, true);
        rootGrid.Children.Add(shortcutBar);

        Content = rootGrid;
    }

    private static BindingBase Translate(string name)
    {
        IMarkupExtension<BindingBase> extension = new TranslateExtension { Name = name };
        return extension.ProvideValue(null);
    }

    private static object Resource(string key)
    {
        // Returns null when there is no current application or when the key is absent.
        return Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) ? value : null;
    }
}
