/*
 * Record pairing a replaceable subscription with a navigation object created once per instance.
 */
namespace selvaRex.Mobile.Lib.Models;

public record LoginState
{
    public SubscriptionInfo Subscription { get; set; }

    public PushNavigation Navigation { get; } = new();
}
