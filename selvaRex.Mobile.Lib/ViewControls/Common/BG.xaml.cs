/*
 * Grid-based control whose only logic is loading its XAML-defined layout.
 */
namespace selvaRex.Mobile.Lib.ViewControls.Common;

public partial class BG : Grid
{
    public BG()
    {
        InitializeComponent();
    }
}
