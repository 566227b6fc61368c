/*
 * Row of the SQLite "Stream_Queue_Sub" table linking a stream queue name to a subscription id.
 */
using SQLite;

namespace selvaRex.Mobile.Lib.Models;

[Table("Stream_Queue_Sub")]
public record SubscriptionStreamQueueDto
{
    public SubscriptionStreamQueueDto() {}

    public SubscriptionStreamQueueDto(string streamQueueName, Guid subscription)
    {
        // A fresh Id per call lets an identical pair become separate rows.
        Id = Guid.NewGuid();
        StreamQueueName = streamQueueName;
        Subscription = subscription;
    }

    [PrimaryKey]
    public Guid Id { get; init; }
    public string StreamQueueName { get; init; }
    public Guid Subscription { get; init; }
}
