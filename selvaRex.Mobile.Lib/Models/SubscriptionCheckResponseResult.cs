/*
 * Outcomes of a subscription check. None is -1, set apart from Ok at 0, and no member uses 8.
 */
namespace selvaRex.Mobile.Lib.Models
{
    public enum SubscriptionCheckResponseResult
    {
        None = -1,
        Ok = 0,
        IncorrectLoginOrPassword = 1,
        Unauthorized = 2,
        UserNotFound = 3,
        NoChildren = 4,
        RegistrationNotFound = 5,
        Banned = 6,
        Inactive = 7,
        Error = 9,
    }
}
