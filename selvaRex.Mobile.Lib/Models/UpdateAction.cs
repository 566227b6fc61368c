/*
 * Insert, update and delete actions numbered from 1, with no zero member.
 */
namespace selvaRex.Mobile.Lib.Models
{
    public enum UpdateAction
    {
        Insert = 1,
        Update = 2,
        Delete = 3
    }
}
