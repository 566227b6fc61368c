/*
 * Normal is 0 and comes before Low, so numeric order is not priority order.
 */
namespace selvaRex.Mobile.Lib.Models
{
    public enum MessagePriority
    {
        Normal,
        Low,
        Medium,
        High
    }
}
