/*
 * A button that swaps its caption for LoadingText and disables itself while IsInProgress is true,
 * then restores the caption it had before. Both bindable properties call the same Update method on
 * every change, so setting them in either order gives the same result.
 */
namespace selvaRex.Mobile.Lib.ViewControls.Common;

// A button that shows LoadingText and turns itself off while IsInProgress is true.
public class ButtonEx : Button
{
    public static readonly BindableProperty IsInProgressProperty =
        BindableProperty.Create(nameof(IsInProgress), typeof(bool), typeof(ButtonEx), false, propertyChanged: (b, o, n) => ((ButtonEx)b).Update());
    public static readonly BindableProperty LoadingTextProperty =
        BindableProperty.Create(nameof(LoadingText), typeof(string), typeof(ButtonEx), null, propertyChanged: (b, o, n) => ((ButtonEx)b).Update());

    private string idleText;

    public bool IsInProgress { get => (bool)GetValue(IsInProgressProperty); set => SetValue(IsInProgressProperty, value); }
    public string LoadingText { get => (string)GetValue(LoadingTextProperty); set => SetValue(LoadingTextProperty, value); }

    /// <summary>
    /// Runs on each change of either property, so it may run several times while the button is
    /// busy. idleText holds the caption from before the busy state, and null means the button is
    /// idle.
    /// </summary>
    private void Update()
    {
        if (IsInProgress)
        {
            // Saves the caption only once, so a LoadingText change during a busy state does not
            // save the loading caption as the idle one.
            idleText ??= Text;
            Text = string.IsNullOrEmpty(LoadingText) ? idleText : LoadingText;
        }
        else if (idleText != null)
        {
            Text = idleText;
            idleText = null;
        }
        IsEnabled = !IsInProgress;
    }
}
