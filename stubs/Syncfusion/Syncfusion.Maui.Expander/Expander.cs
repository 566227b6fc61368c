// Stand-in for the Syncfusion.Maui.Expander package (not served here): only the members the app calls.
namespace Syncfusion.Maui.Expander;

public class ExpandingAndCollapsingEventArgs : EventArgs
{
    public bool Cancel { get; set; }
}
