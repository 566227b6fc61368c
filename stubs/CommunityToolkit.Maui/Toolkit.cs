// Stand-in for the CommunityToolkit.Maui package (not served here): only the members the app calls.
using System.Globalization;
using System.Windows.Input;
using Host;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Converters")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// Returns the builder unchanged, while the toolkit's own method registers its handlers and
        /// services on it.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }

    public enum StatusBarStyle { Default, LightContent, DarkContent }
}

namespace CommunityToolkit.Maui.Alerts
{
    using CommunityToolkit.Maui.Core;

    public class Toast
    {
        public string Text { get; private init; } = "";
        public ToastDuration Duration { get; private init; }
        public double TextSize { get; private init; }

        public static Toast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14)
            => new() { Text = message, Duration = duration, TextSize = textSize };

        /// <summary>
        /// Prints the text and ignores the token, where the toolkit shows a native toast.
        /// </summary>
        public Task Show(CancellationToken token = default)
        {
            HostPlatform.Print($"Toast: {Text}");
            return Task.CompletedTask;
        }
    }
}

namespace CommunityToolkit.Maui.Core.Platform
{
    /// <summary>
    /// Nothing is done: the keyboard always counts as hidden and both calls report true, where the
    /// toolkit acts on the soft keyboard.
    /// </summary>
    public static class KeyboardExtensions
    {
        public static bool IsSoftKeyboardShowing(this ITextInput textInput) => false;
        public static Task<bool> HideKeyboardAsync(this ITextInput textInput, CancellationToken token = default) => Task.FromResult(true);
        public static Task<bool> ShowKeyboardAsync(this ITextInput textInput, CancellationToken token = default) => Task.FromResult(true);
    }
}

namespace CommunityToolkit.Maui.Behaviors
{
    using CommunityToolkit.Maui.Core;

    public class BindableBehavior<T> : Behavior<T> where T : BindableObject
    {
        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            bindable.BindingContextChanged -= OnContextChanged;
            BindingContext = null;
            base.OnDetachingFrom(bindable);
        }

        void OnContextChanged(object? sender, EventArgs e) => BindingContext = ((BindableObject)sender!).BindingContext;
    }

    /// <summary>
    /// Only holds the two values, where the toolkit's behavior applies them to the system status
    /// bar.
    /// </summary>
    public class StatusBarBehavior : BindableBehavior<Page>
    {
        public static readonly BindableProperty StatusBarColorProperty =
            BindableProperty.Create(nameof(StatusBarColor), typeof(Color), typeof(StatusBarBehavior), Colors.Transparent);
        public static readonly BindableProperty StatusBarStyleProperty =
            BindableProperty.Create(nameof(StatusBarStyle), typeof(StatusBarStyle), typeof(StatusBarBehavior), StatusBarStyle.Default);

        public Color StatusBarColor { get => (Color)GetValue(StatusBarColorProperty); set => SetValue(StatusBarColorProperty, value); }
        public StatusBarStyle StatusBarStyle { get => (StatusBarStyle)GetValue(StatusBarStyleProperty); set => SetValue(StatusBarStyleProperty, value); }
    }

    /// <summary>
    /// Only holds the command: nothing detects a long press, so the command never runs here.
    /// </summary>
    public class TouchBehavior : BindableBehavior<VisualElement>
    {
        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.Create(nameof(LongPressCommand), typeof(ICommand), typeof(TouchBehavior));
        public static readonly BindableProperty LongPressCommandParameterProperty =
            BindableProperty.Create(nameof(LongPressCommandParameter), typeof(object), typeof(TouchBehavior));

        public ICommand? LongPressCommand { get => (ICommand?)GetValue(LongPressCommandProperty); set => SetValue(LongPressCommandProperty, value); }
        public object? LongPressCommandParameter { get => GetValue(LongPressCommandParameterProperty); set => SetValue(LongPressCommandParameterProperty, value); }
    }
}

namespace CommunityToolkit.Maui.Converters
{
    public class IntToBoolConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is not null && System.Convert.ToInt64(value, culture) != 0;

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is true ? 1 : 0;
    }
}

// Namespaces the app imports without using a member from them.
namespace CommunityToolkit.Maui.Views { internal static class Unused { } }
namespace CommunityToolkit.Maui.Core.Views { internal static class Unused { } }
namespace CommunityToolkit.Maui.Core.Extensions { internal static class Unused { } }
namespace CommunityToolkit.Maui.Extensions { internal static class Unused { } }
namespace CommunityToolkit.Maui.Storage { internal static class Unused { } }
