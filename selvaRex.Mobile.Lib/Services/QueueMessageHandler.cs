/*
 * Keeps one RabbitMQ consumer on the queue named after the device registration and forwards each
 * delivery to the ProcessMessageHandler subscriber. StartConsuming builds the connection factory
 * and starts a background loop that retries every ten seconds until a channel is consuming. A
 * shutdown of that connection starts the same loop again unless StopConsuming has run. Deliveries
 * are acknowledged manually, and only after the subscriber completes the TaskCompletionSource it
 * is given, so a message whose handler never completes stays unacknowledged.
 */
namespace selvaRex.Mobile.Lib.Services;

/// <summary>
/// Handles message queue
/// </summary>
public class QueueMessageHandlerService
{
    private ConnectionFactory? factory;
    private IConnection? connection;
    private IModel channel;
    private EventingBasicConsumer consumer;
    private static string consumerTag;

    private readonly object connectLock = new();
    /// <summary>
    /// isRunning is true while a connect loop is active and blocks a second loop; isStopped is only
    /// ever set, by StopConsuming, so stopping is final for this instance.
    /// </summary>
    private bool isRunning;
    private bool isPaused;
    private bool isStopped;

    private QueueInfo? queueInfo;
    private Guid registrationId;
    private string queueName;

    private readonly IDownloadFileService downloadService;

    public event ProcessMessageHandler ProcessMessageHandler;

    public QueueMessageHandlerService(IDownloadFileService downloadService)
    {
        this.downloadService = downloadService;
    }

    private string GetQueueIP()
    {
        if (queueInfo is null) return string.Empty;
        if (!queueInfo.IPAddress.StartsWith("127.0.0.1")) return queueInfo.IPAddress;

        return Microsoft.Maui.Devices.DeviceInfo.Platform == DevicePlatform.Android ? "10.0.2.2" : "127.0.0.1";
    }

    public Task StartListeningAsync(QueueInfo queueInfo, Guid registrationId) => Task.Run(() => StartConsuming(queueInfo, registrationId));

    public void StopListening() => StopConsuming();

    public void StartConsuming(QueueInfo queueInfo, Guid registrationId)
    {
        this.queueInfo = queueInfo;

        factory = new ConnectionFactory() {
            ClientProvidedName = $"Mobile {registrationId:N}",
            HostName = GetQueueIP(),
            UserName = queueInfo.UserName,
            Password = queueInfo.UserPassword,
            VirtualHost = queueInfo.VirtualHost,
            AutomaticRecoveryEnabled = true,
            NetworkRecoveryInterval = TimeSpan.FromSeconds(10),
        };

        this.registrationId = registrationId;
        // Format N drops the hyphens, so the queue name is "q-" followed by the registration id's
        // 32 hex digits.
        this.queueName = $"q-{registrationId:N}";

        ConnectAndConsume();
    }

    private void ConnectAndConsume() 
    {
        // The check and set happen under the lock, so concurrent reconnect requests start at most
        // one loop.
        lock (connectLock)
        {
            if (isRunning) return;
            isRunning = true;
        }

        var backgroundTask = Task.Run(async () => {
            while (isRunning && !isStopped)
            {
                try {
                    connection = factory.CreateConnection();
                    channel = connection.CreateModel();

                    consumer = new RabbitMQ.Client.Events.EventingBasicConsumer(channel);
                    consumer.Received += ConsumeMessageAsync;

                    consumerTag = channel.BasicConsume(queue: queueName, autoAck: false, consumer);

                    // Leaving the loop hands over to the continuation, which hooks shutdown on the
                    // new connection and clears isRunning so that later checks may reconnect.
                    break;
                }
                catch (Exception) {
                    try { connection?.Dispose(); } catch { }
                    connection = null;
                    await Task.Delay(TimeSpan.FromSeconds(10));
                }
            }
            return;
        }).ContinueWith(_ => { 
            if (connection is not null) connection.ConnectionShutdown += OnConnectionShutdown;
            isRunning = false;
        });
    }

    private async void OnConnectionShutdown(object sender, ShutdownEventArgs e)
    {
        if (!isStopped) Reconnect();
    }

    public void CheckConnection()
    {
        if (isRunning) return;
        // Skipped while a connect loop is running; otherwise a missing or closed connection or
        // channel starts one.
        if (connection is null || !connection.IsOpen || channel is null || !channel.IsOpen) Reconnect();
    }

    private void Reconnect()
    {
        // The old channel and connection are closed only when no loop is running, so a loop in
        // progress keeps the objects it is creating.
        if (!isRunning)
        {
            try
            {
                channel?.Close();
                channel?.Dispose();
                connection?.Close();
                connection?.Dispose();
            }
            catch { }
        }

        if (!isStopped) ConnectAndConsume();
    }

    private async void ConsumeMessageAsync(object? model, BasicDeliverEventArgs args)
    {
        // While paused, deliveries return without an ack, so they stay unacknowledged on the
        // channel instead of being processed.
        if (args is null || isPaused) return;

        var receivedProperties = args.BasicProperties;
        var receivedTag = args.DeliveryTag;
        var receivedMessage = args.Body.ToArray();

        QueueMessage? message = QueueMessage.Get(receivedMessage, receivedProperties, receivedTag);

        if (message is null)
        {
            // A delivery that QueueMessage.Get cannot turn into a message is acknowledged at once,
            // so the broker does not redeliver it.
            channel?.BasicAck(receivedTag, false);
            return;
        }

        if (message.DownloadRequired)
        {
            // Messages whose body is held elsewhere are fetched from BodyDownloadURL and
            // deserialized to ObjectType. A failed download leaves DataObject null, and the
            // message is still processed.
            var dataObject = await downloadService.DownloadFileAsObjectAsync(message.BodyDownloadURL, message.ObjectType, CancellationToken.None, true);
            message.DataObject = dataObject;
        }

        await ProcessMessage(message);
    }

    private async Task ProcessMessage(QueueMessage message)
    {
        TaskCompletionSource<ProcessMessageEventArgs> processMessageTask = new();

        var handler = ProcessMessageHandler;
        // With no subscriber, the task completes at once with Success false and the message is
        // still acknowledged; Success is not read before the ack.
        if (handler is null) processMessageTask.TrySetResult(new ProcessMessageEventArgs { Success = false });
        else handler.Invoke(message, processMessageTask);

        var processMessageEventArgs = await processMessageTask.Task;

        // If the channel closed while the handler ran, the ack is skipped, since AMQP delivery
        // tags belong to the channel that delivered them.
        if (channel is null || channel.IsClosed) return;

        channel?.BasicAck(message.DeliveryTag, false);
    }

    public void PauseConsuming()
    {
        isPaused = true;
    }

    public void ResumeConsuming()
    {
        if (!isStopped) isPaused = false;
    }

    public async void StopConsuming()
    {
        isStopped = true;
        isRunning = false;

        if (consumer is not null) consumer.Received -= ConsumeMessageAsync;

        try
        {
            channel?.Close();
            channel?.Dispose();
            connection?.Close();
            connection?.Dispose();
        }
        catch { }
    }
}

public class ProcessMessageEventArgs : EventArgs
{
    public bool Success { get; set; }
    public string? Text { get; set; }
}
