// Stand-in for the Syncfusion.Maui.Core package (not served here): only the members the app calls.
using System.Resources;
using Syncfusion.Maui.Core.Internals;

namespace Syncfusion.Maui.Core
{
    // Gestures the text-screen host runs on list-like controls; item is the data item (the tapped view's BindingContext).
    public interface IHostGestures { bool Tap(object item); bool Hold(object item); bool Swipe(object item); }
    // Scrolls a list to its end (what reaching the bottom does: scroll events, load more).
    public interface IHostScroll { bool ScrollToEnd(); }

    public enum ContentType { Default, Initials, Image, AvatarCharacter, Custom, Group }
    public enum AvatarShape { Circle, Square, Custom }
    public enum AvatarSize { ExtraSmall, Small, Medium, Large, ExtraLarge }
    public enum ContainerType { Filled, Outlined, None }
    public enum AnimationType { CircularMaterial, LinearMaterial, SingleCircle }
    public enum BusyIndicatorTitlePlacement { Top, Bottom, None }
    public enum BadgeAnimation { None, Scale }
    public enum BadgeType { None, Primary, Secondary, Success, Warning, Error, Info, Dark, Light }

    public class SfAvatarView : ContentView
    {
        public static readonly BindableProperty AvatarNameProperty = Prop.Create<SfAvatarView, string>(nameof(AvatarName), changed: v => v.Update());
        public static readonly BindableProperty ContentTypeProperty = Prop.Create<SfAvatarView, ContentType>(nameof(ContentType), changed: v => v.Update());
        public static readonly BindableProperty ImageSourceProperty = Prop.Create<SfAvatarView, ImageSource>(nameof(ImageSource), changed: v => v.Update());
        public string AvatarName { get => (string)GetValue(AvatarNameProperty); set => SetValue(AvatarNameProperty, value); }
        public ContentType ContentType { get => (ContentType)GetValue(ContentTypeProperty); set => SetValue(ContentTypeProperty, value); }
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        /// <summary>
        /// These shape, size, corner, font and stroke settings are only stored; unlike in the real
        /// control, nothing here applies them to the avatar.
        /// </summary>
        public AvatarShape AvatarShape { get; set; }
        public AvatarSize AvatarSize { get; set; }
        public CornerRadius CornerRadius { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public double FontSize { get; set; } = 14d;
        public double StrokeThickness { get; set; }

        // Shows the picture when there is one to show, else the initials of AvatarName.
        void Update()
        {
            if (ImageSource is not null && ContentType is not ContentType.Initials)
                Content = new Image { Source = ImageSource };
            else
                Content = new Label { Text = string.Concat((AvatarName ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2).Select(w => char.ToUpper(w[0]))) };
        }
    }

    public class BadgeSettings : BindableObject
    {
        public BadgeAnimation Animation { get; set; }
        public Point Offset { get; set; }
        public BadgeType Type { get; set; }
    }

    public class SfBadgeView : Grid
    {
        readonly Label badge = new() { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start };
        public static readonly BindableProperty BadgeTextProperty = Prop.Create<SfBadgeView, string>(nameof(BadgeText), changed: v => v.Update());
        public static readonly BindableProperty ContentProperty = Prop.Create<SfBadgeView, View>(nameof(Content), changed: v => v.Update());
        /// <summary>
        /// BadgeSettings is stored but never applied, so the badge is always a plain label in the
        /// top end corner, with no animation, offset or type colour.
        /// </summary>
        public static readonly BindableProperty BadgeSettingsProperty = Prop.Create<SfBadgeView, BadgeSettings>(nameof(BadgeSettings));
        public string BadgeText { get => (string)GetValue(BadgeTextProperty); set => SetValue(BadgeTextProperty, value); }
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public BadgeSettings BadgeSettings { get => (BadgeSettings)GetValue(BadgeSettingsProperty); set => SetValue(BadgeSettingsProperty, value); }

        void Update()
        {
            Children.Clear();
            if (Content is not null) Children.Add(Content);
            badge.Text = BadgeText;
            if (!string.IsNullOrEmpty(BadgeText)) Children.Add(badge);
        }
    }

    public class SfBusyIndicator : ContentView
    {
        readonly Label title = new();
        public static readonly BindableProperty IsRunningProperty = Prop.Create<SfBusyIndicator, bool>(nameof(IsRunning), changed: v => v.Update());
        public static readonly BindableProperty TitleProperty = Prop.Create<SfBusyIndicator, string>(nameof(Title), changed: v => v.Update());
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color TextColor { get; set; } = Colors.Black;
        public AnimationType AnimationType { get; set; }
        public BusyIndicatorTitlePlacement TitlePlacement { get; set; }

        public SfBusyIndicator() => Content = title;
        /// <summary>
        /// No animation is drawn: only the title label shows, and only while IsRunning is true and
        /// Title is not empty.
        /// </summary>
        void Update() { title.Text = Title; title.IsVisible = IsRunning && !string.IsNullOrEmpty(Title); }
    }

    // The hint becomes the placeholder of the Entry/Editor it holds; the error text shows while HasError.
    [ContentProperty(nameof(Content))]
    public class SfTextInputLayout : VerticalStackLayout
    {
        readonly Label error = new() { IsVisible = false };
        public static readonly BindableProperty ContentProperty = Prop.Create<SfTextInputLayout, View>(nameof(Content), changed: v => v.Update());
        public static readonly BindableProperty HintProperty = Prop.Create<SfTextInputLayout, string>(nameof(Hint), changed: v => v.Update());
        /// <summary>
        /// HelperText is stored but never shown here, whereas the real layout shows it under the
        /// input.
        /// </summary>
        public static readonly BindableProperty HelperTextProperty = Prop.Create<SfTextInputLayout, string>(nameof(HelperText));
        public static readonly BindableProperty ErrorTextProperty = Prop.Create<SfTextInputLayout, string>(nameof(ErrorText), changed: v => v.Update());
        public static readonly BindableProperty HasErrorProperty = Prop.Create<SfTextInputLayout, bool>(nameof(HasError), changed: v => v.Update());
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public string Hint { get => (string)GetValue(HintProperty); set => SetValue(HintProperty, value); }
        public string HelperText { get => (string)GetValue(HelperTextProperty); set => SetValue(HelperTextProperty, value); }
        public string ErrorText { get => (string)GetValue(ErrorTextProperty); set => SetValue(ErrorTextProperty, value); }
        public bool HasError { get => (bool)GetValue(HasErrorProperty); set => SetValue(HasErrorProperty, value); }
        public ContainerType ContainerType { get; set; }
        public Brush ContainerBackground { get; set; }
        public Color FocusedColor { get; set; }
        public Color UnfocusedColor { get; set; }
        public bool IsHintAlwaysFloated { get; set; }
        public bool ShowHint { get; set; } = true;
        public Thickness ErrorViewMargin { get; set; }
        public object TrailingIcon { get; set; }

        void Update()
        {
            if (Content is not null && !Children.Contains(Content)) { Children.Clear(); Children.Add(Content); Children.Add(error); }
            if (Content is InputView input && string.IsNullOrEmpty(input.Placeholder)) input.Placeholder = Hint;
            error.Text = ErrorText;
            error.IsVisible = HasError && !string.IsNullOrEmpty(ErrorText);
        }
    }
}

namespace Syncfusion.Maui.Core.Hosting
{
    public static class AppHostBuilderExtensions
    {
        /// <summary>
        /// This returns the builder unchanged; the real extension registers the handlers that the
        /// Syncfusion controls need.
        /// </summary>
        public static MauiAppBuilder ConfigureSyncfusionCore(this MauiAppBuilder builder) => builder;
    }
}

namespace Syncfusion.Maui.Core.Localization
{
    public static class LocalizationResourceAccessor
    {
        public static ResourceManager? ResourceManager { get; set; }
    }
}
