namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// Request to post a message to a subscription.<br/>
/// If Subscription is not supply will send to any.
/// </summary>
/// <param name="SubscriptionId">The subscription unique identifier.</param>
/// <param name="Message">Message to be sent.</param>
public record MessageOutboxRequest(Guid SubscriptionId, MessageOutbox Message);
