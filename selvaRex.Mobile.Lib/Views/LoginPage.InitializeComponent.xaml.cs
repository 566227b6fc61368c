/*
 * Builds the login page in code: a background, a full-screen privacy popup, a busy indicator, and
 * a scrollable logo above a bordered form. The form holds a data form bound to Model, an error
 * label, an accept switch that gates the sign-in button through IReadAndAccepted, and the sign-in
 * and cancel buttons. A new-account link follows below. Resource, Translate and ThemeBinding let
 * the markup extensions used in XAML produce bindings here.
 */
using Microsoft.Extensions.DependencyInjection;
using selvaRex.Mobile.Lib.ViewModels;
using Nexsoft.Mobile.Framework.Controls;
using Syncfusion.Maui.DataForm;
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.ViewControls.Common;
using Microsoft.Maui.Controls.Xaml;
using Nexsoft.Mobile.Framework.Converters;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Popup;

namespace selvaRex.Mobile.Lib.Views;

public partial class LoginPage : ContentPage
{
    private SfPopup popup;
    private SfDataForm dataForm;


    #region Layout
    private void InitializeComponent()
    {
        Style = (Style)Resource("PageStatusBarStyle");
        this.SetBinding(TitleProperty, "Title");
        Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);
        Shell.SetBackButtonBehavior(this, new BackButtonBehavior());

        var rootGrid = new Grid
        {
            IgnoreSafeArea = false,
            RowDefinitions = { new RowDefinition(GridLength.Star) }
        };
        rootGrid.Children.Add(new BG());

        popup = new SfPopup
        {
            ShowFooter = true,
            AnimationMode = PopupAnimationMode.Zoom,
            IsFullScreen = true,
            ShowCloseButton = true,
            ContentTemplate = PrivacyContentTemplate
        };
        popup.SetBinding(SfPopup.HeaderTitleProperty, Translate("PrivacyPolicy"));
        popup.SetBinding(SfPopup.AcceptButtonTextProperty, Translate("Ok"));
        rootGrid.Children.Add(popup);

        var messageIndicator = new MessageIndicator
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        messageIndicator.SetBinding(MessageIndicator.IsBusyProperty, "IsBusy");
        messageIndicator.SetBinding(MessageIndicator.LoadingTextProperty, "LoadingText");
        messageIndicator.SetBinding(MessageIndicator.MessageTypeProperty, "MessageType");
        messageIndicator.SetBinding(MessageIndicator.MessageProperty, "Message");
        messageIndicator.SetBinding(MessageIndicator.DescriptionProperty, "MessageDescription");
        messageIndicator.SetValue(MessageIndicator.ButtonActionVisibleProperty, false);
        rootGrid.Children.Add(messageIndicator);

        var contentLayout = new VerticalStackLayout();
        contentLayout.Children.Add(new Image
        {
            HorizontalOptions = LayoutOptions.Center,
            HeightRequest = 200,
            Margin = new Thickness(5),
            Source = ImageSource.FromFile("blogo.png"),
            Aspect = Aspect.AspectFit
        });

        var border = new Border
        {
            Margin = new Thickness(20, 0, 20, 20),
            Style = (Style)Resource("BorderOutlineStyle")
        };
        border.SetBinding(IsVisibleProperty, "IsNotBusy");

        var formGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(new GridLength(40)),
                new RowDefinition(new GridLength(200)),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(new GridLength(40)),
                new RowDefinition(GridLength.Auto)
            },
            BackgroundColor = Colors.White,
            Margin = new Thickness(0),
            Padding = new Thickness(0)
        };

        formGrid.Children.Add(new Microsoft.Maui.Controls.Shapes.Rectangle
        {
            Style = (Style)Resource("RectangleBarStyle")
        });

        var headerLabel = new Label
        {
            Style = (Style)Resource("HeaderTitleStyle"),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        headerLabel.SetBinding(Label.TextProperty, Translate("Login"));
        formGrid.Children.Add(headerLabel);

        dataForm = new SfDataForm
        {
            LayoutType = DataFormLayoutType.TextInputLayout,
            ValidationMode = DataFormValidationMode.PropertyChanged,
            TextInputLayoutSettings = new TextInputLayoutSettings
            {
                ShowHelperText = true,
                ContainerType = TextInputLayoutContainerType.Filled
            }
        };
        Grid.SetRow(dataForm, 1);
        dataForm.SetBinding(SfDataForm.DataObjectProperty, "Model");
        dataForm.Focused += dataForm_Focused;
        formGrid.Children.Add(dataForm);

        var messageLabel = new Label
        {
            LineBreakMode = LineBreakMode.WordWrap,
            Style = (Style)Resource("ErrorStyle"),
            Margin = new Thickness(10),
            Padding = new Thickness(10, 5)
        };
        Grid.SetRow(messageLabel, 2);
        messageLabel.SetBinding(Label.TextProperty, "Message");
        messageLabel.SetBinding(IsVisibleProperty, new Binding("Message", converter: new StringNotEmptyConverter()));
        formGrid.Children.Add(messageLabel);

        var separator = new BoxView
        {
            Color = (Color)Resource("Gray300"),
            HeightRequest = 1,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Margin = new Thickness(0, 10, 0, 0)
        };
        Grid.SetRow(separator, 3);
        formGrid.Children.Add(separator);

        var buttonsLayout = new HorizontalStackLayout
        {
            Spacing = 20,
            HeightRequest = 50,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetRow(buttonsLayout, 5);

        var signInButton = new SfButton();
        signInButton.SetBinding(SfButton.TextProperty, Translate("SignIn"));
        signInButton.SetBinding(SfButton.BackgroundProperty, ThemeBinding(signInButton, SfButton.BackgroundProperty,
            Resource("PrimaryContainerLightColor"), Resource("PrimaryContainerDarkColor")));
        signInButton.SetBinding(IsEnabledProperty, new Binding("IReadAndAccepted", BindingMode.TwoWay));
        signInButton.SetBinding(SfButton.CommandProperty, "LoginCommand");

        var normalBackground = new Setter { Property = SfButton.BackgroundProperty };
        normalBackground.Value = ThemeBinding(normalBackground, SfButton.BackgroundProperty,
            Resource("PrimaryContainerLightColor"), Resource("PrimaryContainerDarkColor"));
        var normalState = new VisualState { Name = "Normal" };
        normalState.Setters.Add(normalBackground);

        var disabledBackground = new Setter { Property = SfButton.BackgroundProperty };
        disabledBackground.Value = ThemeBinding(disabledBackground, SfButton.BackgroundProperty,
            Resource("Gray200"), Resource("Gray600"));
        var disabledTextColor = new Setter { Property = SfButton.TextColorProperty };
        disabledTextColor.Value = ThemeBinding(disabledTextColor, SfButton.TextColorProperty,
            Resource("Gray400"), Resource("Gray200"));
        var disabledState = new VisualState { Name = "Disabled" };
        disabledState.Setters.Add(disabledBackground);
        disabledState.Setters.Add(disabledTextColor);

        var commonStates = new VisualStateGroup { Name = "CommonStates" };
        commonStates.States.Add(normalState);
        commonStates.States.Add(disabledState);
        VisualStateManager.GetVisualStateGroups(signInButton).Add(commonStates);
        buttonsLayout.Children.Add(signInButton);

        var cancelButton = new SfButton
        {
            Style = (Style)Resource("SecondaryButtonStyle")
        };
        cancelButton.SetBinding(SfButton.TextProperty, Translate("Cancel"));
        cancelButton.SetBinding(SfButton.CommandProperty, "NavigateBackCommand");
        buttonsLayout.Children.Add(cancelButton);
        formGrid.Children.Add(buttonsLayout);

        var privacyLayout = new HorizontalStackLayout
        {
            Margin = new Thickness(0)
        };
        Grid.SetRow(privacyLayout, 4);

        var acceptSwitch = new SfSwitch
        {
            VerticalOptions = LayoutOptions.Center
        };
        acceptSwitch.SetBinding(SfSwitch.IsOnProperty, "IReadAndAccepted");
        privacyLayout.Children.Add(acceptSwitch);

        var acceptLabel = new Label
        {
            VerticalOptions = LayoutOptions.Center,
            FontSize = 10
        };
        acceptLabel.SetBinding(Label.TextProperty, Translate("IReadAndAccepted"));
        privacyLayout.Children.Add(acceptLabel);

        var privacyPolicyLabel = new Label
        {
            VerticalOptions = LayoutOptions.Center,
            Style = (Style)Resource("LabelLinkStyle"),
            FontSize = 10
        };
        privacyPolicyLabel.SetBinding(Label.TextProperty, Translate("PrivacyPolicy"));
        var privacyPolicyTap = new TapGestureRecognizer();
        privacyPolicyTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowPrivacyPolicyCommand");
        privacyPolicyLabel.GestureRecognizers.Add(privacyPolicyTap);
        privacyLayout.Children.Add(privacyPolicyLabel);
        formGrid.Children.Add(privacyLayout);

        border.Content = formGrid;
        contentLayout.Children.Add(border);

        var newAccountLabel = new Label { HorizontalOptions = LayoutOptions.Center, Style = (Style)Resource("LabelLinkStyle") };
        newAccountLabel.SetBinding(Label.TextProperty, Translate("CreateNewAccount"));
        var newAccountTap = new TapGestureRecognizer();
        newAccountTap.SetBinding(TapGestureRecognizer.CommandProperty, "CreateNewAccountCommand");
        newAccountLabel.GestureRecognizers.Add(newAccountTap);
        contentLayout.Children.Add(newAccountLabel);

        var scrollView = new ScrollView
        {
            Content = contentLayout
        };
        rootGrid.Children.Add(scrollView);

        Content = rootGrid;
    }

    /// <summary>
    /// Needs Application.Current to be set; a missing key yields null.
    /// </summary>
    private static object Resource(string key)
    {
        return Application.Current.Resources.TryGetValue(key, out object value) ? value : null;
    }

    private static BindingBase Translate(string name)
    {
        IMarkupExtension<BindingBase> extension = new TranslateExtension { Name = name };
        // No service provider is passed, so the translation binding depends only on Name.
        return extension.ProvideValue(null);
    }

    private static BindingBase ThemeBinding(object target, BindableProperty property, object light, object dark)
    {
        IMarkupExtension<BindingBase> extension = new AppThemeBindingExtension { Light = light, Dark = dark };
        // AppThemeBindingExtension needs the target object and property. ValueTarget supplies
        // them, which is why each setter or button is passed with its property.
        return extension.ProvideValue(new ValueTarget(target, property));
    }

    private sealed class ValueTarget : IServiceProvider, IProvideValueTarget
    {
        public ValueTarget(object targetObject, object targetProperty)
        {
            TargetObject = targetObject;
            TargetProperty = targetProperty;
        }

        public object TargetObject { get; }

        public object TargetProperty { get; }

        public object GetService(Type serviceType)
        {
            // Answers only IProvideValueTarget; any other service request gets null.
            return serviceType == typeof(IProvideValueTarget) ? this : null;
        }
    }
    #endregion

    #region Events
    private void dataForm_Focused(object sender, FocusEventArgs e)
    {

        // Login?.Length > 0 is false for a null or empty login, so focusing an empty form leaves
        // the cursor alone.
        if (sender is DataFormTextItem dataFormTextItem && ((LoginPageViewModel)BindingContext).Model.Login?.Length > 0)
        {
            //This code is to workaround the issue where the cursor takes 2 taps to move at the first time.
            //https://df.syncfusion.com/maui/forum/?#!Issues/cursor-takes-two-taps-to-display-in-text-field-of-a-data-form-for-once
            ((DataFormTextItem)sender).CursorPosition = ((LoginPageViewModel)BindingContext).Model.Login.Length;

        }
    }
   
    #endregion Event
}
