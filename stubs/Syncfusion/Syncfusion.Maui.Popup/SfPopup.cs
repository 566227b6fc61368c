// Stand-in for the Syncfusion.Maui.Popup package (not served here): only the members the app calls.
using System.Windows.Input;
using Syncfusion.Maui.Core.Internals;

namespace Syncfusion.Maui.Popup;

public enum PopupAnimationMode { None, Zoom, Fade, SlideOnLeft, SlideOnRight, SlideOnTop, SlideOnBottom }
public enum PopupButtonAppearanceMode { OneButton, TwoButton }
public enum PopupAutoSizeMode { None, Width, Height, Both }

// Visible only while IsOpen: then its content is PopupView (header title, ContentTemplate or Message, footer buttons); a button whose command can't execute leaves it open.
public class SfPopup : ContentView
{
    public static readonly BindableProperty IsOpenProperty = Prop.Create<SfPopup, bool>(nameof(IsOpen), false, BindingMode.TwoWay, v => v.Update());
    public static readonly BindableProperty HeaderTitleProperty = Prop.Create<SfPopup, string>(nameof(HeaderTitle), changed: v => v.Update());
    public static readonly BindableProperty MessageProperty = Prop.Create<SfPopup, string>(nameof(Message), changed: v => v.Update());
    public static readonly BindableProperty AcceptButtonTextProperty = Prop.Create<SfPopup, string>(nameof(AcceptButtonText), "Accept", changed: v => v.Update());
    public static readonly BindableProperty DeclineButtonTextProperty = Prop.Create<SfPopup, string>(nameof(DeclineButtonText), "Decline", changed: v => v.Update());
    public static readonly BindableProperty AcceptCommandProperty = Prop.Create<SfPopup, ICommand>(nameof(AcceptCommand));
    public static readonly BindableProperty DeclineCommandProperty = Prop.Create<SfPopup, ICommand>(nameof(DeclineCommand));
    public static readonly BindableProperty ContentTemplateProperty = Prop.Create<SfPopup, DataTemplate>(nameof(ContentTemplate), changed: v => v.Update());
    public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
    public string HeaderTitle { get => (string)GetValue(HeaderTitleProperty); set => SetValue(HeaderTitleProperty, value); }
    public string Message { get => (string)GetValue(MessageProperty); set => SetValue(MessageProperty, value); }
    public string AcceptButtonText { get => (string)GetValue(AcceptButtonTextProperty); set => SetValue(AcceptButtonTextProperty, value); }
    public string DeclineButtonText { get => (string)GetValue(DeclineButtonTextProperty); set => SetValue(DeclineButtonTextProperty, value); }
    public ICommand AcceptCommand { get => (ICommand)GetValue(AcceptCommandProperty); set => SetValue(AcceptCommandProperty, value); }
    public ICommand DeclineCommand { get => (ICommand)GetValue(DeclineCommandProperty); set => SetValue(DeclineCommandProperty, value); }
    public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }

    public bool ShowHeader { get; set; } = true;
    public bool ShowFooter { get; set; }
    public bool ShowCloseButton { get; set; }
    /// <summary>
    /// StaysOpen, IsFullScreen, AnimationMode and AutoSizeMode are only stored: tapping outside
    /// never closes this stub, and it opens without animation or resizing.
    /// </summary>
    public bool StaysOpen { get; set; }
    public bool IsFullScreen { get; set; }
    public PopupAnimationMode AnimationMode { get; set; }
    public PopupButtonAppearanceMode AppearanceMode { get; set; }
    public PopupAutoSizeMode AutoSizeMode { get; set; }

    public View? PopupView { get; private set; }
    View? body;

    public SfPopup() => IsVisible = false;

    public void Show() => IsOpen = true;
    public Task ShowAsync() { IsOpen = true; return Task.CompletedTask; }
    public void Dismiss() => IsOpen = false;

    void Update()
    {
        IsVisible = IsOpen;
        if (!IsOpen) { Content = PopupView = body = null; return; }
        var layout = new VerticalStackLayout();
        if (ShowCloseButton) layout.Children.Add(Button("X", null));
        if (ShowHeader && !string.IsNullOrEmpty(HeaderTitle)) layout.Children.Add(new Label { Text = HeaderTitle, FontAttributes = FontAttributes.Bold });
        body ??= Prop.Make(ContentTemplate, null, this, false);
        layout.Children.Add(body ?? new Label { Text = Message });
        if (ShowFooter)
        {
            var footer = new HorizontalStackLayout();
            if (AppearanceMode == PopupButtonAppearanceMode.TwoButton) footer.Children.Add(Button(DeclineButtonText, () => DeclineCommand));
            footer.Children.Add(Button(AcceptButtonText, () => AcceptCommand));
            layout.Children.Add(footer);
        }
        Content = PopupView = layout;
    }

    Button Button(string text, Func<ICommand?>? command) => new Button
    {
        Text = text,
        Command = new Command(() =>
        {
            var c = command?.Invoke();
            if (c?.CanExecute(null) == false) return;
            IsOpen = false;
            c?.Execute(null);
        })
    };
}
