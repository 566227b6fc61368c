/*
 * Pairs a queue message with its delivery tag and a downloaded flag; Downloaded and Object stay
 * settable after construction, unlike the other two.
 */
namespace selvaRex.Mobile.Lib.Models;

public record QueueMessageStatus
{
    public QueueMessageStatus(QueueMessage message, ulong deliveryTag, bool downloaded)
    {
        Message = message;
        DeliveryTag = deliveryTag;
        Downloaded = downloaded;
    }

    public QueueMessage Message { get; init; }
    public ulong DeliveryTag { get; init; }
    public bool Downloaded { get; set; }
    public object? Object { get; set; }
}
