/*
 * Handler for a queue message. It reports its outcome by completing the given
 * TaskCompletionSource.
 */
using selvaRex.Mobile.Lib.Models;

namespace selvaRex.Mobile.Lib.Services
{
    public delegate void ProcessMessageHandler(QueueMessage message, TaskCompletionSource<ProcessMessageEventArgs> args);
}
