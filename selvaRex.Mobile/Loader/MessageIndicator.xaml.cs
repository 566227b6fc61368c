/*
 * Shows either a busy state (running spinner and title) or a message state (icon, message,
 * description and an optional action button) in child views declared in XAML. Each bindable
 * property pushes its value into those children from a property-changed callback, so the children
 * only change when a value actually changes. MessageType picks the state. IsBusy reuses the same
 * SetMessageType callback without touching MessageType, and it is the only property that shows or
 * hides the whole control.
 */
using Nexsoft.Mobile.Framework.MVVM;
using System.Windows.Input;

namespace selvaRex.Mobile.Loader;

public partial class MessageIndicator : Grid
{
    public MessageIndicator()
    {
        InitializeComponent();
    }

    #region Properties
    public string LoadingText
    {
        get => (string)GetValue(LoadingTextProperty);
        set => SetValue(LoadingTextProperty, value);
    }
    public bool IsBusy
    {
        get => (bool)GetValue(IsBusyProperty);
        set => SetValue(IsBusyProperty, value);
    }
    public ICommand ButtonAction
    {
        get => (ICommand)GetValue(ButtonActionProperty);
        set => SetValue(ButtonActionProperty, value);
    }
    /// <summary>
    /// Runs ButtonAction with a null parameter, and only when a command is set and its
    /// CanExecute(null) allows it; otherwise the click does nothing.
    /// </summary>
    private void Action_Clicked(object sender, EventArgs e)
    {
        if (ButtonAction != null && ButtonAction.CanExecute(null))
        {
            ButtonAction.Execute(null);
        }
    }
    public bool ButtonActionVisible
    {
        get => (bool)GetValue(ButtonActionVisibleProperty);
        set => SetValue(ButtonActionVisibleProperty, value);
    }
    public string Message
    {
        get => (string)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }
    public string Description
    {
        get => (string)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }
    public ImageSource CustomIcon
    {
        get => (ImageSource)GetValue(CustomIconProperty);
        set => SetValue(CustomIconProperty, value);
    }
    public MessageType MessageType
    {
        get => (MessageType)GetValue(MessageTypeProperty);
        set => SetValue(MessageTypeProperty, value);
    }

    #endregion Properties

    #region BindableProperties

    public static readonly BindableProperty LoadingTextProperty = BindableProperty.Create(nameof(LoadingText), typeof(string), typeof(MessageIndicator), string.Empty, BindingMode.TwoWay, propertyChanged: SetLoadingText);

    /// <summary>
    /// The title takes busyIndicator's current text colour each time the text changes; a later
    /// colour change on busyIndicator reaches the title only with the next text.
    /// </summary>
    private static void SetLoadingText(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as MessageIndicator).title.Text = (string)newValue;
        (bindable as MessageIndicator).title.TextColor = (bindable as MessageIndicator).busyIndicator.TextColor;
    }


    public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(MessageIndicator), false, BindingMode.TwoWay, propertyChanged: SetIsBusy);
    private static void SetIsBusy(BindableObject bindable, object oldValue, object newValue)
    {
        bool isBusy = (bool)newValue;
        if (isBusy)
        {
            // Switches the children to the busy state by calling the callback directly; the
            // MessageType property keeps its value, and the control is shown.
            SetMessageType(bindable, (bindable as MessageIndicator).MessageType, MessageType.Busy);
            (bindable as MessageIndicator).IsVisible = true;
        }
        else
        {
            // When busy ends, the control stays visible if MessageType is anything but None, so a
            // pending message remains on screen; with None it is hidden.
            if ((bindable as MessageIndicator).MessageType == MessageType.Busy)
            {
                SetMessageType(bindable, MessageType.Busy, MessageType.None);
            }
            else
            {
                // Re-applies the current MessageType's state, so Error, for example, brings back
                // the error icon and message layout after the spinner; the None old value is
                // ignored by the callback.
                SetMessageType(bindable, MessageType.None, (bindable as MessageIndicator).MessageType);
            }
            (bindable as MessageIndicator).IsVisible = (bindable as MessageIndicator).MessageType != MessageType.None ? true : false;
        }

    }

    /// <summary>
    /// Has no callback: the command is read only when the button is clicked.
    /// </summary>
    public static readonly BindableProperty ButtonActionProperty = BindableProperty.Create(nameof(ButtonAction), typeof(ICommand), typeof(MessageIndicator), null, BindingMode.TwoWay);

    /// <summary>
    /// Default false: setting false while the value is already false raises no callback, so
    /// btnAction keeps its XAML visibility until the value first becomes true.
    /// </summary>
    public static readonly BindableProperty ButtonActionVisibleProperty = BindableProperty.Create(nameof(ButtonActionVisible), typeof(bool), typeof(MessageIndicator), false, BindingMode.OneWay, propertyChanged: SetButtonActionVisible);

    private static void SetButtonActionVisible(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as MessageIndicator).btnAction.IsVisible = (bool)newValue;
    }


    /// <summary>
    /// As with the other callbacks, setting the empty default before any change leaves lblMessage's
    /// XAML text untouched.
    /// </summary>
    public static readonly BindableProperty MessageProperty = BindableProperty.Create(nameof(Message), typeof(string), typeof(MessageIndicator), string.Empty, BindingMode.TwoWay, propertyChanged: SetMessage);
    private static void SetMessage(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as MessageIndicator).lblMessage.Text = (string)newValue;
    }

    public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(MessageIndicator), string.Empty, BindingMode.TwoWay, propertyChanged: SetDescription);

    private static void SetDescription(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as MessageIndicator).lblDescription.Text = (string)newValue;
    }

    /// <summary>
    /// Stored either way, but applied to icon at once only when MessageType is already CustomIcon;
    /// otherwise SetMessageType picks it up when the type later becomes CustomIcon, so the two can
    /// be set in any order.
    /// </summary>
    public static readonly BindableProperty CustomIconProperty = BindableProperty.Create(nameof(CustomIcon), typeof(ImageSource), typeof(MessageIndicator), null, BindingMode.TwoWay, propertyChanged: SetCustomIcon);

    private static void SetCustomIcon(BindableObject bindable, object oldValue, object newValue)
    {
        if ((bindable as MessageIndicator).MessageType == MessageType.CustomIcon)
        {
            (bindable as MessageIndicator).icon.Source = (ImageSource)newValue;
        }
    }
    public static readonly BindableProperty MessageTypeProperty = BindableProperty.Create(nameof(MessageType), typeof(MessageType), typeof(MessageIndicator), MessageType.None, BindingMode.TwoWay, propertyChanged: SetMessageType);

    /// <summary>
    /// Only newValue is used and oldValue is ignored, which lets SetIsBusy call this with any old
    /// value; it never changes the visibility of the control itself.
    /// </summary>
    private static void SetMessageType(BindableObject bindable, object oldValue, object newValue)
    {
        MessageType messageType = (MessageType)newValue;

        switch (messageType)
        {
            // None leaves every child as it was; hiding for None happens only in SetIsBusy.
            case MessageType.None:
                {
                    break;
                }

            // Busy hides the message layout and shows a running spinner with its title.
            case MessageType.Busy:
                {
                    (bindable as MessageIndicator).messageLayout.IsVisible = false;
                    (bindable as MessageIndicator).busyIndicator.IsRunning = true;
                    (bindable as MessageIndicator).busyIndicator.IsVisible = true;
                    (bindable as MessageIndicator).title.IsVisible = true;
                    break;
                }

            case MessageType.Info:
            case MessageType.Error:
            case MessageType.NoInternet:
            case MessageType.CustomIcon:
            // Every other value, including one outside the named members, shows the message state
            // with the spinner stopped and hidden.
            default:
                {
                    (bindable as MessageIndicator).busyIndicator.IsRunning = false;
                    (bindable as MessageIndicator).busyIndicator.IsVisible = false;
                    (bindable as MessageIndicator).title.IsVisible = false;
                    (bindable as MessageIndicator).messageLayout.IsVisible = true;

                    // Built-in types map to a bundled image file name that is converted to an
                    // ImageSource, and an unnamed value clears the icon; CustomIcon uses the
                    // stored CustomIcon property.
                    if (messageType != MessageType.CustomIcon)
                    {
                        (bindable as MessageIndicator).icon.Source = messageType switch
                        {
                            MessageType.Info => "icninfo.png",
                            MessageType.Error => "icnerror.png",
                            MessageType.NoInternet => "icninternetnotavailable.png",
                            _ => null,
                        };
                    }
                    else
                    {
                        (bindable as MessageIndicator).icon.Source = (bindable as MessageIndicator).CustomIcon;
                    }
                    break;
                }
        }

    }
    #endregion
}
