// Stand-in for the Plugin.LocalNotification package (not served here): shows notifications on the text screen; `notification N` taps one.
using Host;

namespace Plugin.LocalNotification;

public class NotificationRequest
{
    public int NotificationId { get; set; }
    public string Title { get; set; } = "";
    public string Subtitle { get; set; } = "";
    public string Description { get; set; } = "";
    public string ReturningData { get; set; } = "";
}

public class NotificationActionEventArgs : EventArgs
{
    public NotificationRequest Request { get; init; } = new();
    public bool IsTapped { get; init; }
    public bool IsDismissed { get; init; }
}

public delegate void NotificationActionTappedEventHandler(NotificationActionEventArgs e);

public interface INotificationService
{
    event NotificationActionTappedEventHandler NotificationActionTapped;
    Task<bool> Show(NotificationRequest request);
    Task<bool> AreNotificationsEnabled();
    Task<bool> RequestNotificationPermission();
}

internal sealed class NotificationService : INotificationService
{
    readonly List<NotificationRequest> shown = [];

    public event NotificationActionTappedEventHandler? NotificationActionTapped;

    public Task<bool> Show(NotificationRequest request)
    {
        lock (shown)
        {
            shown.RemoveAll(x => x.NotificationId == request.NotificationId);
            shown.Add(request);
        }
        // Prints a line instead of posting a system notification; the notification command later
        // raises NotificationActionTapped with IsTapped set.
        HostPlatform.Print($"Notification {request.NotificationId}: {request.Title} — {request.Description}");
        return Task.FromResult(true);
    }

    /// <summary>
    /// Always true here without asking, whereas the plugin reports and requests the system's
    /// notification permission.
    /// </summary>
    public Task<bool> AreNotificationsEnabled() => Task.FromResult(true);

    public Task<bool> RequestNotificationPermission() => Task.FromResult(true);

    internal Task Tap(string id)
    {
        NotificationRequest? request;
        lock (shown)
        {
            request = shown.FirstOrDefault(x => x.NotificationId.ToString() == id.Trim());
            if (request != null) shown.Remove(request);
        }
        if (request == null)
            HostPlatform.Print($"No notification {id}");
        else
            NotificationActionTapped?.Invoke(new NotificationActionEventArgs { Request = request, IsTapped = true });
        return Task.CompletedTask;
    }
}

public static class LocalNotificationCenter
{
    public static INotificationService Current { get; } = new NotificationService();

    public static MauiAppBuilder UseLocalNotification(this MauiAppBuilder builder)
    {
        HostPlatform.RegisterCommand("notification", ((NotificationService)Current).Tap);
        return builder;
    }
}
