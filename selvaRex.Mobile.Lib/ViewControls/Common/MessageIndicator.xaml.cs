/*
 * A status overlay that shows either a busy spinner with a title or a message panel made of an
 * icon, message, description and an optional action button. Each bindable property has a change
 * callback that writes straight into the named child controls. SetMessageType chooses which group
 * is visible and which icon is shown. IsBusy works on top of MessageType: it shows the busy
 * visuals without changing the MessageType property, so when busy turns off, the earlier message
 * type can be drawn again.
 */
using MessageType = Nexsoft.Mobile.Framework.MVVM.MessageType;
using System.Windows.Input;

namespace selvaRex.Mobile.Lib.ViewControls.Common;

public partial class MessageIndicator : Grid
{
    #region Text
    /// <summary>
    /// Identifies the LoadingText bindable property.
    /// </summary>
    public static readonly BindableProperty LoadingTextProperty = BindableProperty.Create(nameof(LoadingText), typeof(string), typeof(MessageIndicator), string.Empty, defaultBindingMode: BindingMode.TwoWay, propertyChanged: SetLoadingText);

    public string LoadingText
    {
        get => (string)GetValue(LoadingTextProperty);
        set => SetValue(LoadingTextProperty, value);
    }

    /// <summary>
    /// Also copies the spinner's text colour to the title, so the loading text matches the busy
    /// indicator.
    /// </summary>
    private static void SetLoadingText(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as MessageIndicator).title.Text = (string)newValue;
        (bindable as MessageIndicator).title.TextColor = (bindable as MessageIndicator).busyIndicator.TextColor;
    }
    #endregion

    #region IsBusy
    /// <summary>
    /// Identifies the IsBusy bindable property.
    /// </summary>
    public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(MessageIndicator), default(bool), defaultBindingMode: BindingMode.TwoWay, propertyChanged: SetIsBusy);

    public bool IsBusy
    {
        get => (bool)GetValue(IsBusyProperty);
        set => SetValue(IsBusyProperty, value);
    }

    /// <summary>
    /// The busy state never writes the MessageType property. It only calls SetMessageType to change
    /// the visuals, so MessageType keeps the value the binding gave it.
    /// </summary>
    private static void SetIsBusy(BindableObject bindable, object oldValue, object newValue)
    {
        if ((bool)newValue == true)
        {
            // The old value passed here is ignored by SetMessageType. Only the new value, Busy, is
            // used.
            SetMessageType(bindable, (bindable as MessageIndicator).MessageType, MessageType.Busy);
            (bindable as MessageIndicator).IsVisible = true;
        }
        else
        {
            // When MessageType itself is Busy, SetMessageType receives None and leaves the child
            // controls as they are. Visibility then depends only on the check below.
            if ((bindable as MessageIndicator).MessageType == MessageType.Busy)
            {
                SetMessageType(bindable, MessageType.Busy, MessageType.None);
            }
            else
            {
                // Draws the stored type again. For example, with MessageType Error and IsBusy
                // going from true to false, the error icon and message panel come back and the
                // control stays visible.
                SetMessageType(bindable, MessageType.None, (bindable as MessageIndicator).MessageType);
            }

            (bindable as MessageIndicator).IsVisible = (bindable as MessageIndicator).MessageType != MessageType.None;
        }
    }
    #endregion

    #region ButtonAction // Command
    /// <summary>
    /// Identifies the ButtonAction bindable property.
    /// </summary>
    public static readonly BindableProperty ButtonActionProperty = BindableProperty.Create(nameof(ButtonAction), typeof(ICommand), typeof(MessageIndicator), default(ICommand), defaultBindingMode: BindingMode.TwoWay);


    public ICommand ButtonAction
    {
        get => (ICommand)GetValue(ButtonActionProperty);
        set => SetValue(ButtonActionProperty, value);
    }

    /// <summary>
    /// Runs the bound command with a null parameter, and only when a command is set and reports
    /// that it can run.
    /// </summary>
    private void Action_Clicked(object sender, EventArgs e)
    {
        if (ButtonAction != null && ButtonAction.CanExecute(null))
            ButtonAction.Execute(null);
    }
    #endregion

    #region ButtonActionVisible
    /// <summary>
    /// Unlike the other properties, this one binds one way only, from the source to the control.
    /// </summary>
    public static readonly BindableProperty ButtonActionVisibleProperty = BindableProperty.Create(nameof(ButtonActionVisible), typeof(bool), typeof(MessageIndicator), default(bool), defaultBindingMode: BindingMode.OneWay, propertyChanged: SetButtonActionVisible);

    public bool ButtonActionVisible
    {
        get => (bool)GetValue(ButtonActionVisibleProperty);
        set => SetValue(ButtonActionVisibleProperty, value);
    }

    /// <summary>
    /// Controls only the action button. The button's handler still checks the command, so a visible
    /// button with no command does nothing.
    /// </summary>
    private static void SetButtonActionVisible(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as MessageIndicator).btnAction.IsVisible = (bool)newValue;
    }
    #endregion

    #region Message
    /// <summary>
    /// Identifies the Message bindable property.
    /// </summary>
    public static readonly BindableProperty MessageProperty = BindableProperty.Create(nameof(Message), typeof(string), typeof(MessageIndicator), string.Empty, defaultBindingMode: BindingMode.TwoWay, propertyChanged: SetMessage);

    public string Message
    {
        get => (string)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    private static void SetMessage(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as MessageIndicator).lblMessage.Text = (string)newValue;
    }
    #endregion

    #region Description
    /// <summary>
    /// Identifies the Description bindable property.
    /// </summary>
    public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(MessageIndicator), string.Empty, defaultBindingMode: BindingMode.TwoWay, propertyChanged: SetDescription);

    public string Description
    {
        get => (string)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }

    private static void SetDescription(BindableObject bindable, object oldValue, object newValue)
    {

        (bindable as MessageIndicator).lblDescription.Text = (string)newValue;
    }
    #endregion

    #region CustomIcon

    public static readonly BindableProperty CustomIconProperty = BindableProperty.Create(nameof(CustomIcon), typeof(ImageSource), typeof(MessageIndicator), null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: SetCustomIcon);

    public ImageSource CustomIcon
    {
        get => (ImageSource)GetValue(CustomIconProperty);
        set => SetValue(CustomIconProperty, value);
    }

    private static void SetCustomIcon(BindableObject bindable, object oldValue, object newValue)
    {
        // The icon changes only while the control shows a CustomIcon message. Otherwise the value
        // is kept and SetMessageType reads it when the type later becomes CustomIcon.
        if ((bindable as MessageIndicator).MessageType == MessageType.CustomIcon)
            (bindable as MessageIndicator).icon.Source = (ImageSource)newValue;
    }

    #endregion

    #region MessageType
    /// <summary>
    /// Identifies the MessageType bindable property.
    /// </summary>
    public static readonly BindableProperty MessageTypeProperty = BindableProperty.Create(nameof(MessageType), typeof(MessageType), typeof(MessageIndicator), MessageType.None, defaultBindingMode: BindingMode.TwoWay, propertyChanged: SetMessageType);
    
    public MessageType MessageType
    {
        get => (MessageType)GetValue(MessageTypeProperty);
        set => SetValue(MessageTypeProperty, value);
    }

    /// <summary>
    /// Receives both the property's own changes and direct calls from SetIsBusy. The None type
    /// changes nothing here; hiding the control is handled by SetIsBusy.
    /// </summary>
    private static void SetMessageType(BindableObject bindable, object oldValue, object newValue)
    {
        MessageType msgType = (MessageType)newValue;
        if (msgType != MessageType.None)
        {
            // Busy hides the message panel and shows the running spinner with its title.
            if (msgType == MessageType.Busy)
            {
                (bindable as MessageIndicator).messageLayout.IsVisible = false;

                (bindable as MessageIndicator).busyIndicator.IsRunning = true;
                (bindable as MessageIndicator).busyIndicator.IsVisible = true;
                (bindable as MessageIndicator).title.IsVisible = true;
            }
            else
            {
                (bindable as MessageIndicator).busyIndicator.IsRunning = false;
                (bindable as MessageIndicator).busyIndicator.IsVisible = false;
                (bindable as MessageIndicator).title.IsVisible = false;
                (bindable as MessageIndicator).messageLayout.IsVisible = true;

                // Info, Error and NoInternet map to bundled image files. Any other type that is
                // not CustomIcon gets a null source, which shows no icon.
                if (msgType != MessageType.CustomIcon)
                {
                    (bindable as MessageIndicator).icon.Source = msgType switch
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
            }
        }
    }
    #endregion

    /// <summary>
    /// InitializeComponent creates the named children, such as title, busyIndicator and icon, that
    /// every change callback writes to.
    /// </summary>
    public MessageIndicator()
    {
        InitializeComponent();
    }
}
