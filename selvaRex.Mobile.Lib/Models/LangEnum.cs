/*
 * Interface languages. French is 1, Arabic 2, English 3 and Spanish 4.
 */
namespace selvaRex.Mobile.Lib.Models;

public enum LangEnum
{
    French = 1,
    Arabic,
    English,
    Spanish
}
