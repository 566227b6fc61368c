namespace selvaRex.Mobile.Lib.Services;

/// <summary>
/// The platform service that runs the queue consumer in the background.
/// </summary>
public interface IBackgroudService
{
    void Start(QueueInfo queueInfo, Guid registrationId, QueueMessageHandlerService service);
    void Stop(QueueMessageHandlerService service);
}
