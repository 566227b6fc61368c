/*
 * None is -1, so Zero is 0 and Changes is 1.
 */
namespace selvaRex.Mobile.Lib.Models
{
    public enum UnreadChanges
    {
        None = -1,
        Zero,
        Changes,
    }
}
