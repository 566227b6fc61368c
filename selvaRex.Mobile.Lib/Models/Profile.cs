/*
 * Account profiles, with the same values as the first two FeatureProfile members.
 */
namespace selvaRex.Mobile.Lib.Models;

public enum Profile
{
    Student = 1,
    Parent = 2
}
