/*
 * Notification sources, numbered from 0 in declaration order.
 */
namespace selvaRex.Mobile.Lib.Models
{
    public enum NotificationSource
    {
        Schoolgram,
        Circular
    }
}
