/*
 * Which items are shown: Public (0, the default) or Private (1).
 */
namespace selvaRex.Mobile.Lib.ViewControls.Common;

public enum ItemsShown
{
    Public = 0,
    Private,
}
