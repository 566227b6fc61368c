/*
 * Change operations. Upgrade is 10, leaving a gap after DeleteAll at 5.
 */
namespace selvaRex.Mobile.Lib.Models;

public enum Operation
{
    None = 0,
    Add = 1,
    Update = 2,
    Delete = 3,
    All = 4,
    DeleteAll = 5,
    Upgrade = 10
}
