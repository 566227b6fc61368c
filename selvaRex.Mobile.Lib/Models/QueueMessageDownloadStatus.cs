/*
 * Download state of a queue message, from None (0) through Error (3).
 */
namespace selvaRex.Mobile.Lib.Models
{
    public enum QueueMessageDownloadStatus
    {
        None,
        RequiredDownload,
        Downloaded,
        Error
    }
}
