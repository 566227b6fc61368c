/*
 * Positional record pairing a success flag and message with a Subscription.
 */
namespace selvaRex.Mobile.Lib.Models;

public record SubscibeResponse
(
    bool Ok,
    string Message,
    Subscription Subscription
)
{
}
