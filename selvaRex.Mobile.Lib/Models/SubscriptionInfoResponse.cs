/*
 * Positional record returning a success flag, a message and a SubInfo.
 */
namespace selvaRex.Mobile.Lib.Models;

public record SubscriptionInfoResponse(
    bool Ok,
    string Message,
    SubInfo Subscription
)
{
}
