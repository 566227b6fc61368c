/*
 * Subscription and item ids; record equality compares both values, fitting lookup keys.
 */
namespace selvaRex.Mobile.Lib.Models;

public record SchoolbagSubscriptionKey
{
    public Guid SubscriptionId { get; init; }

    public Guid Id { get; init; }
}
