/*
 * Theme choices. Dark is 0, so a default value means Dark.
 */
namespace selvaRex.Mobile.Lib.Models;

public enum Theme
{
    Dark,
    Light,
    System
}
