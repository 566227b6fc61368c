/*
 * Routes push notifications and taps on local notifications to the matching app page. Register
 * subscribes to PushNotificationReceived messages and turns a tapped local notification back into
 * that same message, so both paths end in ShowPage. ShowPage runs one navigation at a time and
 * checks that the notification belongs to this device's registration and to a stored subscription.
 * It logs into that subscription when it differs from the current one, then opens the page chosen
 * by the message type.
 */
using selvaRex.Mobile.Lib.Views;

namespace selvaRex.Mobile.Lib.Services;

public sealed class NotificationService : INotificationService
{
    private readonly Session session;
    private readonly RepositoriesFactory repositories;
    private readonly QueueMessageHandlerService queueService;

    /// <summary>
    /// Static, so navigations from every instance are serialized; a second notification waits until
    /// the first one's page push has completed.
    /// </summary>
    private static readonly SemaphoreSlim _semaphore = new(1, 1);

    public NotificationService(Session session, RepositoriesFactory repositories, QueueMessageHandlerService queueService)
    {
        this.session = session;
        this.repositories = repositories;
        this.queueService = queueService;
    }

    public void Register()
    {
        WeakReferenceMessenger.Default.Register<PushNotificationReceived>(this, (r, m) =>
        {
            ShowPage(m.Value);
        });
        // A tap carries the QueueMessageItem as JSON in ReturningData. It is rebuilt as the
        // dictionary a push notification carries, with the message type as its integer value under
        // "typ" and the current session's registration id under "reg".
        Plugin.LocalNotification.LocalNotificationCenter.Current.NotificationActionTapped += e =>
        {
            var item = System.Text.Json.JsonSerializer.Deserialize<QueueMessageItem>(e.Request.ReturningData);
            WeakReferenceMessenger.Default.Send(new PushNotificationReceived(new Dictionary<string, string> { ["reg"] = $"{session.RegistrationId}", ["sub"] = $"{item.SubscriptionId}", ["std"] = $"{item.StudentId}", ["typ"] = $"{(int)item.Type}", ["key"] = item.Key }));
        };
    }

    /// <summary>
    /// async void, so callers cannot await it, and any exception stays inside; the catch below
    /// writes it to the debug output.
    /// </summary>
    public async void ShowPage(PushNotificationData? message)
    {
        try
        {
            await _semaphore.WaitAsync();

            // Runs before the guards, so every incoming notification also prompts the queue
            // service to reconnect if its connection has dropped.
            queueService.CheckConnection();

            if (message is null || session is null || repositories is null) return;

            // Notifications addressed to another registration are ignored, as are those without a
            // subscription or a message type.
            if (message.RegistrationId != session.RegistrationId) return;

            if (message.SubscriptionId is null) return;

            if (message.MessageType is null) return;

            if (!await repositories.Subscriptions.SubscriptionsExistsAsync(message.SubscriptionId.Value)) return;

            // Opening another subscription's data requires switching the session first; LogIn is
            // awaited so the page opens with the new subscription active.
            if (message.SubscriptionId != session.CurrentSubscription?.Id)
                await session.LogIn(message.SubscriptionId.Value, true);

            // Types without a case, and keyed types with an empty key, fall through without
            // opening any page.
            switch ((MessageType)message.MessageType.Value)
            {
                case MessageType.Absences:
                case MessageType.Retards:
                    await Microsoft.Maui.Controls.Shell.Current.ShowPage<AttendancePage>(true);
                    break;
                case MessageType.EDT:
                    await Microsoft.Maui.Controls.Shell.Current.ShowPage<EDTPage>(true);
                    break;
                case MessageType.Inbox:
                    // The key must parse as a Guid; otherwise Guid.Parse throws FormatException,
                    // which lands in the catch block and no page opens.
                    if (!string.IsNullOrEmpty(message.Key))
                        await Microsoft.Maui.Controls.Shell.Current.ShowPage<ShowMessagePage>(
                            QueryParams.Set("Id", Guid.Parse(message.Key)),
                            true);
                    break;
                case MessageType.Outbox:
                    if (!string.IsNullOrEmpty(message.Key))
                        await Microsoft.Maui.Controls.Shell.Current.ShowPage<ShowOutboxMessagePage>(message.Key, true);
                    break;
                case MessageType.Circulars:
                    if (!string.IsNullOrEmpty(message.Key))
                        await Microsoft.Maui.Controls.Shell.Current.ShowPage<ShowCircularPage>(message.Key, true);
                    break;
                case MessageType.Notices:
                    if (!string.IsNullOrEmpty(message.Key))
                        await Microsoft.Maui.Controls.Shell.Current.ShowPage<ShowNoticePage>(message.Key, true);
                    break;
                case MessageType.Agenda:
                    await Microsoft.Maui.Controls.Shell.Current.ShowPage<AgendaPage>(true);
                    break;
                case MessageType.Links:
                    await Microsoft.Maui.Controls.Shell.Current.ShowPage<LinksPage>(true);
                    break;
                case MessageType.News:
                    if (!string.IsNullOrEmpty(message.Key))
                        await Microsoft.Maui.Controls.Shell.Current.ShowPage<ShowNewsPage>(message.Key, true);
                    break;
                case MessageType.Schoolbag:
                    // Schoolbag and Textbook pages need both the item's Guid key and the student
                    // id; if either is missing, nothing opens.
                    if (!string.IsNullOrEmpty(message.Key) && message.StudentId is not null)
                        await Microsoft.Maui.Controls.Shell.Current.ShowPage<ShowSchoolbagPage>(
                            QueryParams.Set("UId", Guid.Parse(message.Key))
                                       .Add("StudentId", message.StudentId),
                            true);
                    break;
                case MessageType.Textbook:
                    if (!string.IsNullOrEmpty(message.Key) && message.StudentId is not null)
                        await Microsoft.Maui.Controls.Shell.Current.ShowPage<ShowTextbookPage>(
                            QueryParams.Set("UId", Guid.Parse(message.Key))
                                       .Add("StudentId", message.StudentId),
                            true);
                    break;
                case MessageType.Notes:
                    await Microsoft.Maui.Controls.Shell.Current.ShowPage<NotesPage>(true);
                    break;
                case MessageType.Bulletins:
                    await Microsoft.Maui.Controls.Shell.Current.ShowPage<TranscriptsPage>(true);
                    break;
                case MessageType.Payment:
                    await Microsoft.Maui.Controls.Shell.Current.ShowPage<PaymentPage>(true);
                    break;
            }

            return;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine(ex);
        }
        finally
        {
            _semaphore.Release(); // Release the semaphore in finally block to ensure it's always released
        }
    }
}
