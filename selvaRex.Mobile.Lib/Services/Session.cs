/*
 * Keeps the device's server registration and the signed-in subscription, and applies data updates
 * that arrive from a message queue to local repositories. CheckRegistrationAsync restores the
 * registration from Preferences, or re-checks or creates it on the server, storing tokens, queue
 * connection details and client settings along the way. Initialize must run after a successful
 * check: it pushes the stored device token, reloads the subscription ids and starts queue
 * consumption, either through a registered background service or directly. Each queued message
 * enters ProcessMessage, which dispatches by type to a Process method that writes to a repository;
 * ProcessMessage then recounts unread items, raises DataChanged and may show a local notification.
 * LogIn and Logout switch CurrentSubscription and raise StatusChanged, and the subscriptions list
 * mirrors the stored subscription ids.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Mail;

using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;

using selvaRex.Mobile.Lib.IServices;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Repositories;
using selvaRex.Mobile.Lib.Views;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

using Newtonsoft.Json;

using Plugin.Maui.CalendarStore;

using SQLite;

using Syncfusion.Maui.Data;
using Syncfusion.Pdf.Barcode;


namespace selvaRex.Mobile.Lib.Services;

/// <summary>
/// Holds session state shared by the whole app. Disposing stops queue consumption the same way
/// Initialize started it: through the background service if one is registered, otherwise directly.
/// </summary>
public class Session : IDisposable
{
    private readonly IConnectivity connectivity;
    private readonly SQLiteAsyncConnection database;
    private readonly IDeviceIdProvider deviceProvider;
    private readonly IDownloadFileService downloadService;
    /// <summary>
    /// Source of incoming queue messages; the constructor attaches ProcessMessage to it, and
    /// Initialize and Dispose start and stop its consumption.
    /// </summary>
    private readonly QueueMessageHandlerService queueMessageService;
    private readonly RepositoriesFactory repositories;
    private readonly ServicesFactory services;
    /// <summary>
    /// Incremented before each local notification is shown, so the first notification gets id 1;
    /// the same value is passed to GetItems so the notification's returning data carries that id.
    /// </summary>
    private int notificationId = 0;
    private string refreshToken;
    /// <summary>
    /// Null until CheckRegistrationAsync runs; each change made there is also written as JSON under
    /// the "registration" preference, which is where the next check reads it back.
    /// </summary>
    private RegistrationInfo registration;
    private string token;

    /// <summary>
    /// Connection details for the queue, received from the server and cached as JSON under
    /// "queue-info". Initialize does nothing while this is null.
    /// </summary>
    public QueueInfo QueueInfo { get; private set; }

    /// <summary>
    /// Handlers receive true after a successful LogIn and false after Logout.
    /// </summary>
    public delegate void SessionStatusChangedEventHandler(bool loggedIn);
    /// <summary>
    /// In-memory copy of the stored subscription ids. Initialize replaces its contents from the
    /// repository, AddSubscriptionAsync adds to it, and the removal paths take ids out.
    /// </summary>
    private List<Guid> subscriptions = new List<Guid>();

    /// <summary>
    /// Only stores the dependencies and wires the two event sources; no registration or network
    /// work happens until CheckRegistrationAsync and Initialize are called.
    /// </summary>
    public Session(ServicesFactory service, IDeviceIdProvider deviceProvider, IConnectivity connectivity,
        RepositoriesFactory repositories, IDownloadFileService downloadService, SQLiteAsyncConnection database, QueueMessageHandlerService queueMessageService)
    {
        this.services = service;
        this.deviceProvider = deviceProvider;
        this.connectivity = connectivity;
        this.repositories = repositories;
        this.downloadService = downloadService;
        this.database = database;
        this.queueMessageService = queueMessageService;
        // Every message the queue service delivers is routed to ProcessMessage, which reports its
        // outcome through the TaskCompletionSource it is given.
        queueMessageService.ProcessMessageHandler += ProcessMessage;

        // Any ValueChangedMessage<string> sent on the default messenger is treated as a new device
        // token and sent to the server under the current registration id. The messenger holds this
        // recipient weakly.
        WeakReferenceMessenger.Default.Register<ValueChangedMessage<string>>(this, async (r, m) =>
        {
            // Without a registration id there is nothing to attach the token to; in that case the
            // token is picked up later from the "device-token" preference by
            // CheckRegistrationAsync or Initialize.
            if (services == null || services.Registration == null || RegistrationId is null || m is null || m.Value is null)
                return;

            var result = await services.Registration.UpdateFCMToken((Guid)RegistrationId!, m.Value);

            if (result is not null && result.Ok)
            {
                // Initialize reads this flag and skips resending the stored token when it is true.
                Microsoft.Maui.Storage.Preferences.Set("device-token-updated", true);
            }
        });
    }

    /// <summary>
    /// Raised after each queue message that is applied with an Ok result, and on demand through the
    /// MakeDataChanged overloads.
    /// </summary>
    public event Action<DataChangedArgs> DataChanged;

    public event SessionStatusChangedEventHandler StatusChanged;

    /// <summary>
    /// Set by LogIn from the student profile or the parent's first child. It is null after Logout
    /// or when the subscription is not found.
    /// </summary>
    public Guid? CurrentChildId { get; set; }

    /// <summary>
    /// Declared non-null through the initializer, but it is null before the first LogIn and after
    /// Logout, so callers check it for null.
    /// </summary>
    public Subscription CurrentSubscription { get; private set; } = null!;

    public string RefreshToken => refreshToken;

    public RegistrationInfo Registration => registration;

    public Guid? RegistrationId => registration?.Id;

    /// <summary>
    /// Reports NotSet while no registration has been loaded or created.
    /// </summary>
    public RegistrationStatus RegistrationStatus => registration?.Status ?? RegistrationStatus.NotSet;

    public IEnumerable<Guid> Subscriptions => subscriptions;

    public string Token => token;

    /// <summary>
    /// Saves the subscription, then logs in to it without refreshing features, records its id and
    /// opens MainPage. Returns false if either the save or the login fails; in that case the id is
    /// not added and no navigation happens.
    /// </summary>
    public async Task<bool> AddSubscriptionAsync(Subscription model)
    {
        if (await repositories.Subscriptions.Update(model).ConfigureAwait(false))
        {
            if (await LogIn(model.Id, false))
            {
                // Prevents a duplicate id when the same subscription is added again.
                if (!subscriptions.Contains(model.Id))
                {
                    subscriptions.Add(model.Id);
                }

                // Navigation is queued on the main thread and not awaited, so true is returned
                // before the page is shown.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Shell.Current.ShowPage<MainPage>(true).ConfigureAwait(false);
                });

                return true;
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Returns the token stored under "device-token", or null when none has been saved.
    /// </summary>
    private async Task<string?> GetDeviceToken()
    {
        var token = Preferences.Get("device-token", null);

        if (token == null && !string.IsNullOrEmpty(token))
        {
            Preferences.Set("device-token", token);
        }

        return token;
    }

    /// <summary>
    /// Follows one of three paths. First, a stored registration with an id whose device token and
    /// queue info are still valid returns at once if Authorized, or asks the server again if
    /// Unauthorized. Second, a stored registration with an id whose token changed or whose queue
    /// info is missing is re-checked on the server. Third, everything else, including stored
    /// statuses such as InternetNotAvailable or ServerError, falls through to a fresh registration
    /// that first wipes the local subscriptions.
    /// </summary>
    public async Task CheckRegistrationAsync()
    {
        // Cleared first so that, until a stored value is read back, RegistrationStatus reports
        // NotSet.
        registration = null;
        var deviceToken = await GetDeviceToken();

        var strInfo = Preferences.Get("registration", null);

        if (strInfo is not null)
        {
            // A stored JSON literal null deserializes to null and leads to a fresh registration.
            registration = JsonConvert.DeserializeObject<RegistrationInfo>(strInfo!);

            if (registration != null)
            {
                if (registration.Id.HasValue)
                {

                    var strQInfo = Preferences.Get("queue-info", null);
                    if (strQInfo is not null)
                    {
                        QueueInfo = JsonConvert.DeserializeObject<QueueInfo>(strQInfo!);
                    }

                    // A re-check is needed when the stored registration holds a different token
                    // than the current one (for example null before and a value now), or when the
                    // queue info is missing or has no IP address.
                    if (registration.DeviceToken != deviceToken || QueueInfo is null || string.IsNullOrEmpty(QueueInfo.IPAddress))
                    {
                        // The last argument is true only when the platform reports a virtual
                        // device.
                        var dInfo = new Models.DeviceInfo(deviceProvider.GetDeviceId(),
                          Microsoft.Maui.Devices.DeviceInfo.Current.Model,
                          Microsoft.Maui.Devices.DeviceInfo.Current.Manufacturer,
                          Microsoft.Maui.Devices.DeviceInfo.Name,
                          Microsoft.Maui.Devices.DeviceInfo.VersionString,
                          Microsoft.Maui.Devices.DeviceInfo.Current.Idiom.ToString(),
                          Microsoft.Maui.Devices.DeviceInfo.Current.Platform.ToString(),
                          Microsoft.Maui.Devices.DeviceInfo.Current.DeviceType == DeviceType.Virtual);

                        // All local subscription ids go to the server with the check, and the
                        // server can answer with SubsToDelete for ids that should no longer exist
                        // locally.
                        var ids = await repositories.Subscriptions.GetAllIdsAsync();

                        //check device informations
                        try
                        {
                            var appVersion = new Version(VersionTracking.CurrentVersion).ToString(2);
                            var dataVer = typeof(Session).Assembly.GetName().Version.ToString(3);

                            var rResult = await services.Registration.CheckDevice(
                                new CheckRegistrationRequest(registration.Id!.Value, dInfo, deviceToken!, appVersion, dataVer, ids));

                            if (rResult != null && rResult.Ok)
                            {
                                // The server's id replaces the stored one, and the registration is
                                // marked Authorized and persisted.
                                registration = new RegistrationInfo(rResult.Value !.Id!.Value,
                                   dInfo.Id,
                                   deviceToken,
                                   RegistrationStatus.Authorized);

                                Microsoft.Maui.Storage.Preferences.Set("registration",
                                      JsonConvert.SerializeObject(registration));

                                // The access and refresh tokens are kept only in Preferences here.
                                Microsoft.Maui.Storage.Preferences.Set("access-token", rResult.Value.Token);
                                Microsoft.Maui.Storage.Preferences.Set("access-refresh-token", rResult.Value.RefreshToken);

                                QueueInfo = rResult.Value.QueueInfo;
                                Microsoft.Maui.Storage.Preferences.Set("queue-info",
                                  JsonConvert.SerializeObject(QueueInfo));

                                // The null-forgiving operator does not stop the value from being
                                // null at runtime, so the check below is still needed.
                                var clientInfo = rResult.Value.ClientInfo!;

                                if (clientInfo != null)
                                {
                                    // Missing URLs are stored as empty strings, so any earlier
                                    // value is overwritten rather than kept.
                                    await repositories.Params.Set("web-site-url", clientInfo.WebSiteUrl ?? string.Empty, false);
                                    await repositories.Params.Set("facebook-page-url", clientInfo.FacebookPageUrl ?? string.Empty, false);
                                    await repositories.Params.Set("instagram-page-url", clientInfo.InstagramPageUrl ?? string.Empty, false);
                                    await repositories.Params.Set("youtube-channel-url", clientInfo.YoutubeChannelUrl ?? string.Empty, false);
                                    await repositories.Params.Set("online-payment-link", clientInfo.OnLinePaymentLink ?? string.Empty, false);

                                    // The location is stored only when both coordinates are
                                    // non-zero; for example (0, 12.5) is skipped and any earlier
                                    // stored location remains.
                                    if (clientInfo.Location != null && clientInfo.Location.Latitude != 0 && clientInfo.Location.Longitude != 0)
                                    {
                                        await repositories.Params.Set("location", clientInfo.Location, false);
                                    }

                                    // Writes one HTML file per language into the "contact" folder.
                                    // Contact must be non-null; an exception here ends the try
                                    // block, so the settings update, the deletions and the token
                                    // flag below would not run.
                                    await StorageService.WriteAllTextAsync("contact", "contact.fr.html", clientInfo.Contact.French);
                                    await StorageService.WriteAllTextAsync("contact", "contact.ar.html", clientInfo.Contact.Arabic);
                                    await StorageService.WriteAllTextAsync("contact", "contact.en.html", clientInfo.Contact.English);
                                    await StorageService.WriteAllTextAsync("contact", "contact.es.html", clientInfo.Contact.Spanish);

                                    await repositories.Params.UpdateSettings(rResult.Value.Settings);
                                }

                                // Deletes the local data of every subscription the server lists as
                                // obsolete.
                                if (rResult.Value.SubsToDelete != null)
                                {
                                    foreach (var id in rResult.Value.SubsToDelete)
                                    {
                                        await repositories.Subscriptions.DeleteSubscriptionAsync(id);
                                    }
                                }

                                // The token went to the server with the check request, so it is
                                // marked as delivered.
                                if (!string.IsNullOrEmpty(deviceToken))
                                {
                                    Microsoft.Maui.Storage.Preferences.Set("device-token-updated", true);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Failures leave the registration as it was read from Preferences and
                            // are not rethrown.
                            Debugger.Break();
                        }
                        // Returns whatever the outcome of the check, so a failed re-check never
                        // falls through to a fresh registration that would wipe the subscriptions.
                        return;
                    }
                    else
                    {
                        //already registred
                        if(registration.Status == RegistrationStatus.Authorized)
                            return;

                        // Asks the server whether an Unauthorized device has since been approved;
                        // on Ok the status becomes Authorized and is persisted. Errors are
                        // ignored, so the status stays Unauthorized until a later call.
                        if (registration.Status == RegistrationStatus.Unauthorized)
                        {
                            try
                            {
                                var rResult = await services.Registration.CheckAuthorization(registration.Id.Value, default);

                                if (rResult is not null && rResult.Ok)
                                {
                                    registration.Status = RegistrationStatus.Authorized;

                                    Microsoft.Maui.Storage.Preferences.Set("registration",
                                    JsonConvert.SerializeObject(registration));
                                }
                            }
                            catch
                            {

                            }

                            // Returns in both cases; an Unauthorized registration is never
                            // re-registered from scratch here.
                            return;
                        }
                    }
                }
            }
        }

        // Without internet, InternetNotAvailable is persisted. That status is neither Authorized
        // nor Unauthorized, so the next call comes back to this point and tries again.
        if (connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            registration = new RegistrationInfo(RegistrationStatus.InternetNotAvailable);
            Microsoft.Maui.Storage.Preferences.Set("registration", JsonConvert.SerializeObject(registration));
            return;
        }

        // remove subscription to force reload from server
        var arr = await repositories.Subscriptions.GetAllIdsAsync();
        // This runs before the server call, so a registration that then fails leaves no local
        // subscriptions behind.
        if (arr is not null)
        {
            foreach (var item in arr)
                await repositories.Subscriptions.DeleteSubscriptionAsync(item);
        }

        // Same formatting as in the re-check, but outside any try block, so an unparseable version
        // string throws to the caller.
        var appVer = new Version(VersionTracking.CurrentVersion).ToString(2);
        var dataVersion = typeof(Session).Assembly.GetName().Version.ToString(3);
        var deviceInfo = new Models.DeviceInfo(deviceProvider.GetDeviceId(),
          Microsoft.Maui.Devices.DeviceInfo.Current.Model,
          Microsoft.Maui.Devices.DeviceInfo.Current.Manufacturer,
          Microsoft.Maui.Devices.DeviceInfo.Name,
          Microsoft.Maui.Devices.DeviceInfo.VersionString,
          Microsoft.Maui.Devices.DeviceInfo.Current.Idiom.ToString(),
          Microsoft.Maui.Devices.DeviceInfo.Current.Platform.ToString(),
          Microsoft.Maui.Devices.DeviceInfo.Current.DeviceType == DeviceType.Virtual);

        try
        {
            //registration
            deviceToken = Microsoft.Maui.Storage.Preferences.Get("device-token", null);

            // The token is read again from Preferences and may be null; the request is sent either
            // way.
            var rResult = await services.Registration.RegisterDevice(new DeviceRegistrationRequest(deviceInfo, deviceToken, appVer, dataVersion));

            if (rResult is not null && rResult.Ok)
            {
                // The server's id becomes the registration id, and the registration is marked
                // Authorized and persisted with the token that was sent.
                registration = new RegistrationInfo(rResult.Value!.Id!.Value,
                  deviceInfo.Id,
                  deviceToken,
                  RegistrationStatus.Authorized);

                Microsoft.Maui.Storage.Preferences.Set("registration",
                      JsonConvert.SerializeObject(registration));

                Microsoft.Maui.Storage.Preferences.Set("access-token", rResult.Value.Token);
                Microsoft.Maui.Storage.Preferences.Set("access-refresh-token", rResult.Value.RefreshToken);

                QueueInfo = rResult.Value.QueueInfo;
                Microsoft.Maui.Storage.Preferences.Set("queue-info",
                  JsonConvert.SerializeObject(QueueInfo));

                // The client info, contact pages and settings are stored exactly as in the
                // re-check path, with the same null and zero-coordinate rules.
                var clientInfo = rResult.Value.ClientInfo!;

                if (clientInfo != null)
                {
                    await repositories.Params.Set("web-site-url", clientInfo.WebSiteUrl ?? string.Empty, false);
                    await repositories.Params.Set("facebook-page-url", clientInfo.FacebookPageUrl ?? string.Empty, false);
                    await repositories.Params.Set("instagram-page-url", clientInfo.InstagramPageUrl ?? string.Empty, false);
                    await repositories.Params.Set("youtube-channel-url", clientInfo.YoutubeChannelUrl ?? string.Empty, false);
                    await repositories.Params.Set("online-payment-link", clientInfo.OnLinePaymentLink ?? string.Empty, false);

                    if (clientInfo.Location != null && clientInfo.Location.Latitude != 0 && clientInfo.Location.Longitude != 0)
                    {
                        await repositories.Params.Set("location", clientInfo.Location, false);
                    }

                    await StorageService.WriteAllTextAsync("contact", "contact.fr.html", clientInfo.Contact.French);
                    await StorageService.WriteAllTextAsync("contact", "contact.ar.html", clientInfo.Contact.Arabic);
                    await StorageService.WriteAllTextAsync("contact", "contact.en.html", clientInfo.Contact.English);
                    await StorageService.WriteAllTextAsync("contact", "contact.es.html", clientInfo.Contact.Spanish);

                    await repositories.Params.UpdateSettings(rResult.Value.Settings);
                }

                // remove subs
                var subs = await repositories.Subscriptions.GetAllIdsAsync();
                // Keeps only the ids the server lists in Subs. For example, local {A, B} with
                // server Subs {B} deletes A; a null Subs deletes both.
                if (subs is not null)
                {
                    foreach (Guid sub in subs)
                    {
                        if (rResult.Value.Subs is null || !rResult.Value.Subs.Contains(sub))
                            await repositories.Subscriptions.DeleteSubscriptionAsync(sub);
                    }
                }

                // A non-empty token was part of the registration request, so it counts as
                // delivered. Otherwise the preference is read once more, and a token stored while
                // the request was in flight is sent through UpdateFCMToken.
                if (!string.IsNullOrEmpty(deviceToken))
                {
                    Microsoft.Maui.Storage.Preferences.Set("device-token-updated", true);
                }
                else
                {
                    deviceToken = Microsoft.Maui.Storage.Preferences.Get("device-token", null);

                    if (!string.IsNullOrEmpty(deviceToken))
                    {
                        var result = await services.Registration.UpdateFCMToken((Guid)RegistrationId!, deviceToken);
                        if (result is not null && result.Ok)
                        {
                            Microsoft.Maui.Storage.Preferences.Set("device-token-updated", true);
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            // Any exception, including from the storage steps after a successful response,
            // replaces the registration with ServerError. Because that status is neither
            // Authorized nor Unauthorized, the next check registers again.
            registration = new RegistrationInfo(RegistrationStatus.ServerError);
            Microsoft.Maui.Storage.Preferences.Set("registration", JsonConvert.SerializeObject(registration));
        }
    }

    /// <summary>
    /// Mirrors the start-up choice in Initialize: the service registered in
    /// LibImpl.ServiceContainer stops the queue consumer if present, otherwise the consumer is
    /// stopped directly.
    /// </summary>
    public void Dispose()
    {
        if (LibImpl.ServiceContainer?.GetService(typeof(IBackgroudService)) is IBackgroudService background)
            background.Stop(queueMessageService);
        else
            queueMessageService.StopConsuming();
    }

    /// <summary>
    /// Requires an Authorized registration and non-null QueueInfo, as left by a successful
    /// CheckRegistrationAsync; otherwise it returns without starting anything.
    /// </summary>
    public async Task Initialize()
    {
        if (RegistrationStatus != RegistrationStatus.Authorized || QueueInfo is null) return;

        try
        {
            // The stored token is sent only when it has not been marked as delivered; a failed or
            // non-Ok update leaves the flag false, so the next Initialize tries again.
            var tokenUpdated = Microsoft.Maui.Storage.Preferences.Get("device-token-updated", false);
            if (!tokenUpdated)
            {
                var deviceToken = Microsoft.Maui.Storage.Preferences.Get("device-token", null);
                if (!string.IsNullOrEmpty(deviceToken))
                {
                    var result = await services.Registration.UpdateFCMToken((Guid)RegistrationId!, deviceToken);
                    if (result is not null && result.Ok)
                    {
                        Microsoft.Maui.Storage.Preferences.Set("device-token-updated", true);
                    }
                }
            }
            // Notification permission is requested once. The flag is set true for any result
            // except Unknown, so an Unknown result causes the request to repeat on the next
            // Initialize.
            if (!Microsoft.Maui.Storage.Preferences.Get(StorageKeys.PermissionNotificationRequested, false))
                Microsoft.Maui.Storage.Preferences.Set(StorageKeys.PermissionNotificationRequested, await Permissions.RequestAsync<NotificationPermission>() != PermissionStatus.Unknown);
        }
        catch
        { }

        //init receciver;
        try
        {
            // The in-memory list is rebuilt from the repository before the consumer starts; an
            // empty or null result leaves it empty.
            var arrIds = await repositories.Subscriptions.GetAllIdsAsync();
            subscriptions.Clear();
            if (arrIds is not null && arrIds.Any())
            {
                subscriptions.AddRange(arrIds);
            }

            // Queue consumption starts through the background service when one is registered,
            // otherwise directly on the queue service, using the cached QueueInfo and the
            // registration id.
            if (LibImpl.ServiceContainer?.GetService(typeof(IBackgroudService)) is IBackgroudService background)
                background.Start(QueueInfo, (Guid)RegistrationId!, queueMessageService);
            else
                queueMessageService.StartConsuming(QueueInfo, (Guid)RegistrationId!);
        }
        catch (Exception)
        {
            // A failure here leaves the consumer stopped, but Initialize continues to load the
            // client settings.
            Debugger.Break();
        }


        try
        {
            // Unlike the earlier steps, errors from loading settings are rethrown to the caller.
            await LoadClientSettings();
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// When called off the main thread it re-queues itself on the main thread and returns, so the
    /// theme is applied later rather than immediately.
    /// </summary>
    public void LoadTheme(AppTheme theme)
    {
        if (!MainThread.IsMainThread)
        {
            MainThread.BeginInvokeOnMainThread(() => LoadTheme(theme));
            return;
        }

        Application.Current!.UserAppTheme = theme;
    }

    /// <summary>
    /// Fetches the subscription's features from the server only when internet access is reported
    /// and stores them locally. A non-Ok response or an exception leaves the stored features
    /// unchanged.
    /// </summary>
    private async Task RefreshFeatures(Guid sub)
    {
        try
        {
            if (connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var rResponse = await services.DataService.GetFeatures(sub, default);

                if (rResponse is not null && rResponse.Ok && rResponse.Value is not null)
                {
                    var features = new SubFeatures(rResponse.Value.Features, rResponse.Value.ChildrenFeatures);

                    await repositories.Subscriptions.UpdateFeatures(features, sub);
                }
            }
        }
        catch (Exception)
        {
            Debugger.Break();
        }
    }

    /// <summary>
    /// Loads the subscription from storage, optionally refreshing its features from the server
    /// first. Returns false and clears CurrentChildId when the subscription is not found.
    /// </summary>
    public async Task<bool> LogIn(Guid id, bool withRefreshFeatures)
    {
        if (withRefreshFeatures)
            await RefreshFeatures(id);

        // CurrentSubscription is replaced even when the lookup returns null, which drops the
        // previous subscription without raising StatusChanged.
        CurrentSubscription = await repositories.Subscriptions.GetSubscriptionAsync(id);

        if (CurrentSubscription is null)
        {
            CurrentChildId = null;
            return false;
        }
        else
        {
            try
            {
                // Any exception from the culture change, the unread counts or the child selection
                // is swallowed and LogIn still returns true; in that case StatusChanged may not
                // have been raised.
                Helpers.LocalizationResourceManager.Instance.SetCulture(CurrentSubscription.Language);
                await UpdateUnreadForCurrentSubscription();

                // A student subscription uses its own student id; any other profile uses the
                // parent's first child, or null when there are no children.
                if (CurrentSubscription.Profile == Profile.Student)
                {
                    CurrentChildId = CurrentSubscription.Student?.Id;
                }
                else
                {
                    CurrentChildId = CurrentSubscription.Parent?.Children?.FirstOrDefault()?.Id;
                }
                StatusChanged?.Invoke(true);
            }
            catch
            {

            }


            return true;
        }
    }

    /// <summary>
    /// Clears the subscription and child and notifies StatusChanged handlers with false.
    /// </summary>
    public void Logout()
    {
        CurrentSubscription = null;
        CurrentChildId = null;
        StatusChanged?.Invoke(false);
    }

    /// <summary>
    /// An event handler declared async void, so the queue service learns the outcome only through
    /// the TaskCompletionSource. Each path through the method sets a result on it exactly once.
    /// </summary>
    public async void ProcessMessage(QueueMessage message, TaskCompletionSource<ProcessMessageEventArgs> args)
    {
        try
        {
            // Each message type maps to one Process method; unknown types produce NoChanges.
            var result = message.Type switch
            {
                MessageType.Absences => await ProcessAbsenceMessage(message),
                MessageType.Retards => await ProcessRetradMessage(message),
                MessageType.EDT => await ProcessEDTMessage(message),
                MessageType.Inbox => await ProcessInboxMessage(message),
                MessageType.Outbox => await ProcessOutboxMessage(message),
                MessageType.Circulars => await ProcessCircularMessage(message),
                MessageType.Notices => await ProcessNoticeMessage(message),
                MessageType.Agenda => await ProcessAgendaMessage(message),
                MessageType.Links => await ProcessLinksMessage(message),
                MessageType.News => await ProcessNewsMessage(message),
                MessageType.Schoolbag => await ProcessSchoolbagMessage(message),
                MessageType.Textbook => await ProcessTextbookMessage(message),
                MessageType.Notes => await ProcessNotesMessage(message),
                MessageType.Bulletins => await ProcessBulletinsMessage(message),
                MessageType.Payment => await ProcessPaymentsMessage(message),
                MessageType.UpdateMessageCategories => await ProcessMessageReceiversMessage(message),
                MessageType.UpdateSettings => await ProcessSettingsMessage(message),
                MessageType.UpdateFeatures => await ProcessFeaturesMessage(message),
                MessageType.MessageResponse => await ProcessMessageResponse(message),
                MessageType.Subscription => await ProcessSubscriptionMessage(message),
                MessageType.UpdateUnread => await ProcessUpdateUnreadMessage(message),
                _ => MessageProcessResult.NoChanges
            };


            // Only an Ok result triggers the unread recount and the DataChanged event.
            if (result.Ok)
            {
                // Unread counts are recomputed only when the message names a subscription, the
                // result reports unread changes and the type maps to a feature; UpdateUnread then
                // acts only if that subscription is the current one.
                if (message.SubscriptionId.HasValue && result.UnreadChanges != UnreadChanges.None)
                {
                    var f = message.Type.GetFeature();
                    if (f is not null)
                    {
                        await UpdateUnread(f.Value, message.SubscriptionId.Value);
                    }
                }

                // For UpdateUnread messages, listeners receive the type carried in Extra rather
                // than UpdateUnread itself, so they refresh the list that actually changed.
                var type = message.Type == MessageType.UpdateUnread ? message.GetExtraMessageType() : message.Type;

                DataChanged?.Invoke(new DataChangedArgs()
                {
                    Type = type,
                    Operation = message.Operation,
                    Key = message.Key,
                    Subscription = message.SubscriptionId,
                    Student = message.StudentId,
                    Tag = result.Tag
                });
            }

            // Success here means the message was handled without an exception, not that data
            // changed. Text is the current subscription's title for the feature and can be null.
            var done = new ProcessMessageEventArgs() { Success = true, Text = CurrentSubscription?.GetFeatureTitle(message.Type.GetFeature()) };
            // A local notification is shown only for an Ok result on a message that carries
            // Notification. The title falls back from the notification's title to the feature
            // title, then to an empty string.
            if (result.Ok && message.Notification is { } n)
                await Plugin.LocalNotification.LocalNotificationCenter.Current.Show(new() { NotificationId = ++notificationId, Title = n.Title?.ToString() ?? done.Text ?? "", Subtitle = n.Subtitle ?? "", Description = n.Description ?? "", ReturningData = message.GetItems(notificationId) });
            args.SetResult(done);
        }
        catch (Exception ex)
        {
            // Exceptions from any Process method, including failed parses in message keys, are
            // reported as a failed result carrying the exception message.
            args.SetResult(new ProcessMessageEventArgs() { Success = false, Text = ex.Message });
        }
    }

    /// <summary>
    /// Does nothing without a current subscription; otherwise the event is raised for that
    /// subscription with Operation.None.
    /// </summary>
    public void MakeDataChanged(MessageType type, string key)
    {
        if (CurrentSubscription is not null)
        {
            DataChanged?.Invoke(new DataChangedArgs()
            {
                Type = type,
                Operation = Operation.None,
                Key = key,
                Subscription = CurrentSubscription.Id
            });
        }
    }

    /// <summary>
    /// Raised even when sub or student is null, so handlers must accept null values here.
    /// </summary>
    public void MakeDataChanged(MessageType type, string key, Guid? sub, Guid? student)
    {
        DataChanged?.Invoke(new DataChangedArgs()
        {
            Type = type,
            Operation = Operation.None,
            Key = key,
            Subscription = sub,
            Student = student
        });
    }

    /// <summary>
    /// Remove subscription and all local data
    /// </summary>
    /// <returns></returns>
    public async Task RemoveCurrentSubscription()
    {
        try
        {
            if (CurrentSubscription != null)
            {
                await services.Subscription.DeleteSubscription(CurrentSubscription.Id, default);

                await repositories.Subscriptions.DeleteSubscriptionAsync(CurrentSubscription.Id);

                if (subscriptions.Contains(CurrentSubscription.Id))
                {
                    subscriptions.Remove(CurrentSubscription.Id);
                }
            }
        }
        catch (Exception)
        {
            Debugger.Break();
        }

        Logout();
    }

    /// <summary>
    /// Clears protection and the password both in memory and in storage for the current
    /// subscription.
    /// </summary>
    public async Task RemoveProtectedForCurrentSubscription()
    {
        if (CurrentSubscription != null)
        {
            CurrentSubscription.Protected = false;
            CurrentSubscription.Password = null;

            await repositories.Subscriptions.UpdateProtectedAsync(CurrentSubscription.Id, false, null);
        }
    }

    /// <summary>
    /// The in-memory language changes before the repository call, so a storage failure propagates
    /// with the object already changed.
    /// </summary>
    public async Task SetLanguageForCurrentSubscription(string lng)
    {
        if (CurrentSubscription != null)
        {
            CurrentSubscription.Language = lng;

            await repositories.Subscriptions.UpdateLanguageAsync(CurrentSubscription.Id, lng);
        }
    }

    /// <summary>
    /// Keeps the current Protected flag and replaces only the password, in memory first and then in
    /// storage.
    /// </summary>
    public async Task SetPasswordForCurrentSubscription(string password)
    {
        if (CurrentSubscription != null)
        {
            CurrentSubscription.Password = password;

            await repositories.Subscriptions.UpdateProtectedAsync(CurrentSubscription.Id, CurrentSubscription.Protected, password);
        }
    }

    /// <summary>
    /// Turns protection on with the given password, in memory first and then in storage.
    /// </summary>
    public async Task SetProtectedForCurrentSubscription(string password)
    {
        if (CurrentSubscription != null)
        {
            CurrentSubscription.Protected = true;
            CurrentSubscription.Password = password;

            await repositories.Subscriptions.UpdateProtectedAsync(CurrentSubscription.Id, true, password);
        }
    }

    private string GetQueueIP()
    {
        if (QueueInfo == null)
        {
            return string.Empty;
        }
        if (!QueueInfo.IPAddress.StartsWith("127.0.0.1"))
        {
            return QueueInfo.IPAddress;
        }

        if (Microsoft.Maui.Devices.DeviceInfo.Platform == DevicePlatform.Android)
        {
            return "10.0.2.2";
        }
        else
        {
            return "127.0.0.1";
        }
    }

    /// <summary>
    /// Each flag is read from the Params repository with a default of true, so a key that was never
    /// stored counts as enabled, and the value is then pushed into ClientSettings.
    /// </summary>
    public async Task LoadClientSettings()
    {
        var key = ClientSettings.ShowPhotoStudent;
        var b = await repositories.Params.Get(ClientSettings.ShowPhotoStudent, true);
        ClientSettings.SetValue(key, b);

        key = ClientSettings.ShowPhotoTeacher;
        b = await repositories.Params.Get(ClientSettings.ShowPhotoTeacher, true);
        ClientSettings.SetValue(key, b);

        key = ClientSettings.ShowTeacherName;
        b = await repositories.Params.Get(ClientSettings.ShowTeacherName, true);
        ClientSettings.SetValue(key, b);

        key = ClientSettings.ShowArabicName;
        b = await repositories.Params.Get(ClientSettings.ShowArabicName, true);
        ClientSettings.SetValue(key, b);

        key = ClientSettings.ShowStudentMatricule;
        b = await repositories.Params.Get(ClientSettings.ShowStudentMatricule, true);
        ClientSettings.SetValue(key, b);

        key = ClientSettings.ShowStudentNiveau;
        b = await repositories.Params.Get(ClientSettings.ShowStudentNiveau, true);
        ClientSettings.SetValue(key, b);

        key = ClientSettings.ShowPrivicy;
        b = await repositories.Params.Get(ClientSettings.ShowPrivicy, true);
        ClientSettings.SetValue(key, b);

        key = ClientSettings.ShowEDTMatiereCount;
        b = await repositories.Params.Get(ClientSettings.ShowEDTMatiereCount, true);
        ClientSettings.SetValue(key, b);

        key = ClientSettings.UseTextbookDone;
        b = await repositories.Params.Get(ClientSettings.UseTextbookDone, true);
        ClientSettings.SetValue(key, b);

        key = ClientSettings.ShowPaymentSummeries;
        b = await repositories.Params.Get(ClientSettings.ShowPaymentSummeries, true);
        ClientSettings.SetValue(key, b);

        key = ClientSettings.ShowPaymentPeriodes;
        b = await repositories.Params.Get(ClientSettings.ShowPaymentPeriodes, true);
        ClientSettings.SetValue(key, b);

        key = ClientSettings.ShowPaymentDetails;
        b = await repositories.Params.Get(ClientSettings.ShowPaymentDetails, true);
        ClientSettings.SetValue(key, b);

        key = ClientSettings.ShowPaymentAmounts;
        b = await repositories.Params.Get(ClientSettings.ShowPaymentAmounts, true);
        ClientSettings.SetValue(key, b);

        key = ClientSettings.ShowPaymentAmounts;   
        b = await repositories.Params.Get(ClientSettings.ShowPaymentAmounts, true);
        ClientSettings.SetValue(key, b);
    }

    /// <summary>
    /// Recounts unread items for one feature from its repository, but only when sub is the current
    /// subscription. Features not listed in the switch are left unchanged.
    /// </summary>
    private async Task UpdateUnread(FeatureEnum f, Guid sub)
    {
        if (CurrentSubscription is not null && CurrentSubscription.Id == sub)
        {
            switch (f)
            {
                case FeatureEnum.Circulars:
                    CurrentSubscription.UpdateUnread(f, await repositories.Circular.UnreadsCount(CurrentSubscription.Id));
                    break;
                case FeatureEnum.Attendance:
                    CurrentSubscription.UpdateUnread(f, await repositories.Attendances.UnreadCount(CurrentSubscription.Id));
                    break;
                case FeatureEnum.Messages:
                    CurrentSubscription.UpdateUnread(f, await repositories.Messages.UnreadCount(CurrentSubscription.Id));
                    break;
                case FeatureEnum.Notices:
                    CurrentSubscription.UpdateUnread(f, await repositories.Notices.UnreadCount(CurrentSubscription.Id));
                    break;
                case FeatureEnum.Transcripts:
                    CurrentSubscription.UpdateUnread(f, await repositories.Transcripts.UnreadCount(CurrentSubscription.Id));
                    break;
                case FeatureEnum.Textbook:
                    CurrentSubscription.UpdateUnread(f, await repositories.Textbook.UnreadCount(CurrentSubscription.Id));
                    break;
                case FeatureEnum.Schoolbag:
                    CurrentSubscription.UpdateUnread(f, await repositories.Schoolbag.UnreadCount(CurrentSubscription.Id));
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Recounts all seven tracked features; CurrentSubscription must be non-null when this is
    /// called.
    /// </summary>
    private async Task UpdateUnreadForCurrentSubscription()
    {
        CurrentSubscription.UpdateUnread(FeatureEnum.Circulars, await repositories.Circular.UnreadsCount(CurrentSubscription.Id));
        CurrentSubscription.UpdateUnread(FeatureEnum.Attendance, await repositories.Attendances.UnreadCount(CurrentSubscription.Id));
        CurrentSubscription.UpdateUnread(FeatureEnum.Messages, await repositories.Messages.UnreadCount(CurrentSubscription.Id));
        CurrentSubscription.UpdateUnread(FeatureEnum.Notices, await repositories.Notices.UnreadCount(CurrentSubscription.Id));
        CurrentSubscription.UpdateUnread(FeatureEnum.Transcripts, await repositories.Transcripts.UnreadCount(CurrentSubscription.Id));
        CurrentSubscription.UpdateUnread(FeatureEnum.Textbook, await repositories.Textbook.UnreadCount(CurrentSubscription.Id));
        CurrentSubscription.UpdateUnread(FeatureEnum.Schoolbag, await repositories.Schoolbag.UnreadCount(CurrentSubscription.Id));
    }

    #region Processes

    /// <summary>
    /// Requires both a subscription and a student id. DeleteAll clears absences for the whole
    /// subscription and does not use the student id.
    /// </summary>
    private async Task<MessageProcessResult> ProcessAbsenceMessage(QueueMessage message)
    {
        if (message == null || !message.SubscriptionId.HasValue || !message.StudentId.HasValue)
        {
            return await Task.FromResult(MessageProcessResult.NoChanges);
        }

        switch (message.Operation)
        {
            case Operation.DeleteAll:
                return await repositories.Attendances.DeleteAllAbsences(message.SubscriptionId.Value);

            case Operation.Delete:

                if (string.IsNullOrEmpty(message.Key))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                // The key must have exactly three dot-separated parts. The first part gets a slash
                // inserted after its fourth character, for example "1234567" becomes "1234/567",
                // and the third part must parse as a long.
                var ks = message.Key.Split('.');

                if (ks.Length != 3)
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                // A first part shorter than four characters makes Substring throw; ProcessMessage
                // reports that as a failed result.
                var dt = ks[0].Substring(0, 4) + "/" + ks[0].Substring(4, ks[0].Length - 4);

                if (!long.TryParse(ks[2], out var time))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                return await repositories.Attendances.DeleteAbsence(message.SubscriptionId.Value,
                    message.StudentId.Value, dt, time);

            case Operation.Add:
            case Operation.Update:

                var absence = message.DataObject as Absence;

                if (absence is null)
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                // An Unread value carried by the message overrides the one in the payload before
                // it is stored.
                if (message.Unread is not null)
                {
                    absence.Unread = message.Unread.Value;
                }

                return await repositories.Attendances.UpdateAbsence(absence, message.SubscriptionId.Value, message.StudentId.Value);

            default:

                return await Task.FromResult(MessageProcessResult.NoChanges);
        }
    }

    /// <summary>
    /// Agenda items are scoped to the subscription only, and a delete key must parse as a Guid.
    /// </summary>
    private async Task<MessageProcessResult> ProcessAgendaMessage(QueueMessage message)
    {
        if (message == null || !message.SubscriptionId.HasValue)
        {
            return await Task.FromResult(MessageProcessResult.NoChanges);
        }

        switch (message.Operation)
        {
            case Operation.DeleteAll:

                return await repositories.Events.DeleteAll(message.SubscriptionId.Value);

            case Operation.Delete:

                if (string.IsNullOrEmpty(message.Key))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                if (!Guid.TryParse(message.Key, out var evtId))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                return await repositories.Events.Delete(message.SubscriptionId.Value, evtId);

            case Operation.Add:
            case Operation.Update:

                var evt = message.DataObject as Event;

                if (evt is null)
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                if (message.Unread is not null)
                {
                    evt.Unread = message.Unread.Value;
                }

                return await repositories.Events.Update(message.SubscriptionId.Value, evt);

            default:

                return await Task.FromResult(MessageProcessResult.NoChanges);
        }
    }

    /// <summary>
    /// Transcripts are scoped to both subscription and student.
    /// </summary>
    private async Task<MessageProcessResult> ProcessBulletinsMessage(QueueMessage message)
    {
        if (message == null || !message.SubscriptionId.HasValue || !message.StudentId.HasValue)
        {
            return await Task.FromResult(MessageProcessResult.NoChanges);
        }

        switch (message.Operation)
        {
            case Operation.DeleteAll:
                return await repositories.Transcripts.DeleteAll(message.SubscriptionId.Value, message.StudentId.Value);

            case Operation.Delete:

                if (string.IsNullOrEmpty(message.Key))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                // The key is dot-separated with at least five parts, and the delete uses the
                // reformatted date from the first part and the period from the second. Parse
                // throws on too few parts or non-numeric fields, and ProcessMessage reports that
                // as a failure.
                var ks = message.Key.Split('.');

                var dt = ks[0].Substring(0, 4) + "/" + ks[0].Substring(4, ks[0].Length - 4);
                var period = int.Parse(ks[1]);
                var userBulletin = int.Parse(ks[2]);
                var time = long.Parse(ks[3]);
                var classId = ks[4];

                return await repositories.Transcripts.Delete(message.SubscriptionId.Value,
                    message.StudentId.Value, dt, period);

            case Operation.Add:
            case Operation.Update:

                var transcript = message.DataObject as Transcript;

                if (transcript is null)
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }
                // A missing download URL is stored as an empty string.
                transcript.DownloadUrl = message.BodyDownloadURL ?? string.Empty;

                if (message.Unread is not null)
                {
                    transcript.Unread = message.Unread.Value;
                }

                return await repositories.Transcripts.Update(message.SubscriptionId.Value, message.StudentId.Value, transcript);

            default:

                return await Task.FromResult(MessageProcessResult.NoChanges);
        }
    }

    /// <summary>
    /// Circulars are scoped to the subscription only, and a delete key must parse as an int.
    /// </summary>
    private async Task<MessageProcessResult> ProcessCircularMessage(QueueMessage message)
    {
        if (message == null || !message.SubscriptionId.HasValue)
        {
            return await Task.FromResult(MessageProcessResult.NoChanges);
        }

        switch (message.Operation)
        {
            case Operation.DeleteAll:

                return await repositories.Circular.DeleteAll(message.SubscriptionId.Value);

            case Operation.Delete:

                if (string.IsNullOrEmpty(message.Key))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                if (!int.TryParse(message.Key, out var recep))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                return await repositories.Circular.Delete(message.SubscriptionId.Value, recep);

            case Operation.Add:
            case Operation.Update:

                var circular = message.DataObject as Circular;

                if (circular is null)
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }
                circular.DownloadUrl = message.BodyDownloadURL ?? string.Empty;

                if (message.Unread is not null)
                {
                    circular.Unread = message.Unread.Value;
                }

                return await repositories.Circular.Update(message.SubscriptionId.Value, circular);

            default:

                return await Task.FromResult(MessageProcessResult.NoChanges);
        }
    }

    /// <summary>
    /// Requires subscription and student, but DeleteAll passes only the subscription.
    /// </summary>
    private async Task<MessageProcessResult> ProcessEDTMessage(QueueMessage message)
    {
        if (message == null || !message.SubscriptionId.HasValue || !message.StudentId.HasValue)
        {
            return await Task.FromResult(MessageProcessResult.NoChanges);
        }

        switch (message.Operation)
        {
            case Operation.DeleteAll:

                return await repositories.EDT.Delete(message.SubscriptionId.Value);

            case Operation.Delete:

                // The first '@'-separated segment gets a slash after its fourth character, as with
                // absences. A null key or a first segment shorter than four characters throws and
                // is reported as a failure.
                var ks = message.Key.Split('@');

                if (ks.Length < 1)
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                var dt = ks[0].Substring(0, 4) + "/" + ks[0].Substring(4, ks[0].Length - 4);

                return await repositories.EDT.Delete(message.SubscriptionId.Value,
                    message.StudentId.Value, dt);

            case Operation.Add:
            case Operation.Update:

                // Unlike the other handlers, a null or mistyped payload is not rejected here; it
                // is passed to the repository as null.
                var edt = message.DataObject as EDT;

                if (edt is not null && message.Unread is not null)
                {
                    edt.Unread = message.Unread.Value;
                }

                return await repositories.EDT.Update(message.SubscriptionId.Value, message.StudentId.Value, edt);

            default:

                return await Task.FromResult(MessageProcessResult.NoChanges);
        }
    }

    /// <summary>
    /// Only Add and Update are handled. A successful update for the current subscription is
    /// followed by a new LogIn, so the culture, unread counts, child and StatusChanged are
    /// refreshed from the new features.
    /// </summary>
    private async Task<MessageProcessResult> ProcessFeaturesMessage(QueueMessage message)
    {
        if (message is null || !message.SubscriptionId.HasValue)
        {
            return await Task.FromResult(MessageProcessResult.NoChanges);
        }

        switch (message.Operation)
        {
            case Operation.Add:
            case Operation.Update:
                var features = message.DataObject as SubFeatures;

                if (features is null)
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                var result = await repositories.Subscriptions.UpdateFeatures(features, message.SubscriptionId.Value);

                if (result.Ok)
                {
                    if (CurrentSubscription?.Id == message.SubscriptionId)
                    {
                        await LogIn(message.SubscriptionId.Value, false);
                    }
                }

                return result;

            default:

                return await Task.FromResult(MessageProcessResult.NoChanges);
        }
    }

    /// <summary>
    /// Inbox messages are scoped to the subscription. For the Reregistration category with Extra
    /// present, Extra is parsed as a list of reregistrations and stored with the message; the
    /// message's Unread value goes to the repository as it is.
    /// </summary>
    private async Task<MessageProcessResult> ProcessInboxMessage(QueueMessage message)
    {
        if (message == null || !message.SubscriptionId.HasValue)
        {
            return await Task.FromResult(MessageProcessResult.NoChanges);
        }

        switch (message.Operation)
        {
            case Operation.DeleteAll:

                return await repositories.Messages.DeleteAllInbox(message.SubscriptionId.Value);

            case Operation.Delete:

                if (string.IsNullOrEmpty(message.Key))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                if (!Guid.TryParse(message.Key, out var msgInboxId))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                return await repositories.Messages.DeleteInbox(message.SubscriptionId.Value, msgInboxId);

            case Operation.Add:
            case Operation.Update:
                var inbox = message.DataObject as MessageInbox;

                if (inbox is null)
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }
                inbox.DownloadUrl = message.BodyDownloadURL ?? string.Empty;

                IEnumerable<StudentReregistration>? res = null;

                if (inbox is not null && inbox.Type == MessageCategory.Reregistration && message.Extra is not null)
                {
                    res = JsonConvert.DeserializeObject<IEnumerable<StudentReregistration>>(message.Extra!);
                }

                return await repositories.Messages.UpdateInbox(message.SubscriptionId.Value, inbox, res, message.Unread);

            default:

                return await Task.FromResult(MessageProcessResult.NoChanges);
        }
    }

    /// <summary>
    /// The payload is cast without a null check, so a missing or mistyped payload reaches the
    /// repository as null.
    /// </summary>
    private async Task<MessageProcessResult> ProcessMessageResponse(QueueMessage message)
    {
        if (message == null || !message.SubscriptionId.HasValue)
        {
            return await Task.FromResult(MessageProcessResult.NoChanges);
        }

        switch (message.Operation)
        {
            case Operation.Add:
            case Operation.Update:
                var msgResponse = message.DataObject as MessageResponse;

                return await repositories.Messages.UpdateResponse(message.SubscriptionId.Value, msgResponse);

            default:

                return await Task.FromResult(MessageProcessResult.NoChanges);
        }
    }

    /// <summary>
    /// Links are scoped to the subscription only, and a delete key must parse as an int.
    /// </summary>
    private async Task<MessageProcessResult> ProcessLinksMessage(QueueMessage message)
    {
        if (message == null || !message.SubscriptionId.HasValue)
        {
            return await Task.FromResult(MessageProcessResult.NoChanges);
        }

        switch (message.Operation)
        {
            case Operation.DeleteAll:

                return await repositories.Links.DeleteAll(message.SubscriptionId.Value);

            case Operation.Delete:

                if (string.IsNullOrEmpty(message.Key))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                if (!int.TryParse(message.Key, out var linkId))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                return await repositories.Links.Delete(message.SubscriptionId.Value, linkId);

            case Operation.Add:
            case Operation.Update:

                var link = message.DataObject as LinkModel;

                if (link is null)
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                if (message.Unread is not null)
                {
                    link.Unread = message.Unread.Value;
                }

                return await repositories.Links.Update(message.SubscriptionId.Value, link);

            default:

                return await Task.FromResult(MessageProcessResult.NoChanges);
        }
    }

    /// <summary>
    /// Message recipients are deleted by the raw key string, without parsing.
    /// </summary>
    private async Task<MessageProcessResult> ProcessMessageReceiversMessage(QueueMessage message)
    {
        if (message == null || !message.SubscriptionId.HasValue)
        {
            return await Task.FromResult(MessageProcessResult.NoChanges);
        }

        switch (message.Operation)
        {
            case Operation.DeleteAll:

                return await repositories.Messages.DeleteAllUsers(message.SubscriptionId.Value);

            case Operation.Delete:

                if (string.IsNullOrEmpty(message.Key))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                return await repositories.Messages.DeleteUser(message.SubscriptionId.Value, message.Key);

            case Operation.Add:
            case Operation.Update:
                var user = message.DataObject as MessageUser;

                if (user is null)
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                return await repositories.Messages.UpdateUser(user, message.SubscriptionId.Value);

            default:

                return await Task.FromResult(MessageProcessResult.NoChanges);
        }
    }

    /// <summary>
    /// News is handled without the subscription guard: DeleteAll clears every news item, and the
    /// nullable SubscriptionId is passed straight to the repository.
    /// </summary>
    private async Task<MessageProcessResult> ProcessNewsMessage(QueueMessage message)
    {
        switch (message.Operation)
        {
            case Operation.DeleteAll:

                return await repositories.News.DeleteAll();

            case Operation.Delete:

                if (string.IsNullOrEmpty(message.Key))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                if (!Guid.TryParse(message.Key, out var newsId))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                return await repositories.News.Delete(message.SubscriptionId, newsId);

            case Operation.Add:
            case Operation.Update:

                var news = message.DataObject as News;

                if (news is null)
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                if (message.Unread is not null)
                {
                    news.Unread = message.Unread.Value;
                }

                return await repositories.News.Update(message.SubscriptionId, news);

            default:

                return await Task.FromResult(MessageProcessResult.NoChanges);
        }
    }

    /// <summary>
    /// The delete passes the whole key together with the message Tag to the repository. Add and
    /// Update expect a collection of notes, and an empty or missing collection produces NoChanges.
    /// </summary>
    private async Task<MessageProcessResult> ProcessNotesMessage(QueueMessage message)
    {
        if (message == null || !message.SubscriptionId.HasValue || !message.StudentId.HasValue)
        {
            return await Task.FromResult(MessageProcessResult.NoChanges);
        }

        switch (message.Operation)
        {
            case Operation.DeleteAll:

                return await repositories.Notes.DeleteAll(message.SubscriptionId.Value, message.StudentId.Value);

            case Operation.Delete:

                if (string.IsNullOrEmpty(message.Key))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                var ks = message.Key.Split('.');


                return await repositories.Notes.Delete(message.SubscriptionId.Value, message.StudentId.Value, message.Key, message.Tag);

            case Operation.Add:
            case Operation.Update:

                var notes = message.DataObject as IEnumerable<Note>;

                if (notes is null || !notes.Any())
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                return await repositories.Notes.Update(message.SubscriptionId.Value, message.StudentId.Value, notes, message.Unread);

            default:

                return await Task.FromResult(MessageProcessResult.NoChanges);
        }
    }

    private async Task<MessageProcessResult> ProcessNoticeMessage(QueueMessage message)
    {
        if (message == null || !message.SubscriptionId.HasValue || !message.StudentId.HasValue)
        {
            return await Task.FromResult(MessageProcessResult.NoChanges);
        }

        switch (message.Operation)
        {
            case Operation.DeleteAll:

                return await repositories.Notices.DeleteAll(message.SubscriptionId.Value, message.StudentId.Value);

            case Operation.Delete:

                if (string.IsNullOrEmpty(message.Key))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                // The notice id is the second dot-separated part, for example "x.42" gives 42; a
                // key with fewer than two parts or a non-numeric id throws and is reported as a
                // failure.
                var ks = message.Key.Split('.');
                var noticeId = int.Parse(ks[1]);

                return await repositories.Notices.Delete(message.SubscriptionId.Value, message.StudentId.Value, noticeId);

            case Operation.Add:
            case Operation.Update:

                var notice = message.DataObject as Notice;

                if (notice is null)
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                if (message.Unread is not null)
                {
                    notice.Unread = message.Unread.Value;
                }

                return await repositories.Notices.Update(message.SubscriptionId.Value, message.StudentId.Value, notice);

            default:

                return await Task.FromResult(MessageProcessResult.NoChanges);
        }
    }

    /// <summary>
    /// Outbox messages are stored through AddMessage for both Add and Update, with the message's
    /// Unread value passed along.
    /// </summary>
    private async Task<MessageProcessResult> ProcessOutboxMessage(QueueMessage message)
    {
        if (message == null || !message.SubscriptionId.HasValue)
        {
            return await Task.FromResult(MessageProcessResult.NoChanges);
        }

        switch (message.Operation)
        {
            case Operation.DeleteAll:

                return await repositories.Messages.DeleteAllOutbox(message.SubscriptionId.Value);

            case Operation.Delete:

                if (string.IsNullOrEmpty(message.Key))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                if (!Guid.TryParse(message.Key, out var msgId))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                return await repositories.Messages.DeleteOutbox(message.SubscriptionId.Value, msgId);

            case Operation.Add:
            case Operation.Update:
                var outbox = message.DataObject as MessageOutbox;

                if (outbox is null)
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }
                outbox.DownloadUrl = message.BodyDownloadURL ?? string.Empty;

                return await repositories.Messages.AddMessage(message.SubscriptionId.Value, outbox, message.Unread);

            default:

                return await Task.FromResult(MessageProcessResult.NoChanges);
        }
    }

    /// <summary>
    /// Delete and DeleteAll both clear the subscription's invoices. Add and Update accept either a
    /// Payments aggregate or a single Payment, checked in that order.
    /// </summary>
    private async Task<MessageProcessResult> ProcessPaymentsMessage(QueueMessage message)
    {
        if (message == null || !message.SubscriptionId.HasValue)
        {
            return await Task.FromResult(MessageProcessResult.NoChanges);
        }

        switch (message.Operation)
        {
            case Operation.Delete:
            case Operation.DeleteAll:
                return await repositories.Invoices.Delete(message.SubscriptionId.Value, true);

            case Operation.Add:
            case Operation.Update:
                var payments = message.DataObject as Payments;

                if (payments is null)
                {
                    var payment2 = message.DataObject as Payment;
                    if (payment2 is null)
                    {
                        return await Task.FromResult(MessageProcessResult.NoChanges);
                    }

                    return await repositories.Invoices.Update(message.SubscriptionId.Value, payment2, message.Unread);
                }


                return await repositories.Invoices.Update(message.SubscriptionId.Value, payments, message.Unread);

            default:

                return await Task.FromResult(MessageProcessResult.NoChanges);
        }
    }

    /// <summary>
    /// DeleteAll clears lateness records for the whole subscription.
    /// </summary>
    private async Task<MessageProcessResult> ProcessRetradMessage(QueueMessage message)
    {
        if (message == null || !message.SubscriptionId.HasValue || !message.StudentId.HasValue)
        {
            return await Task.FromResult(MessageProcessResult.NoChanges);
        }

        switch (message.Operation)
        {
            case Operation.DeleteAll:

                return await repositories.Attendances.DeleteAllRetards(message.SubscriptionId.Value);

            case Operation.Delete:

                if (string.IsNullOrEmpty(message.Key))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                // The key must have exactly three semicolon-separated parts. The first is used as
                // the date unchanged, unlike absences, and the third must parse as an int; for
                // example "d;x;15" gives date "d" and time 15.
                var ks = message.Key.Split(';');

                if (ks.Length != 3)
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                var dt = ks[0];

                if (!int.TryParse(ks[2], out var time))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                return await repositories.Attendances.DeleteRetard(message.SubscriptionId.Value, message.StudentId.Value, dt, time);

            case Operation.Add:
            case Operation.Update:

                var retard = message.DataObject as Retard;

                if (retard is null)
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                if (message.Unread is not null)
                {
                    retard.Unread = message.Unread.Value;
                }

                return await repositories.Attendances.UpdateRetard(retard, message.SubscriptionId.Value, message.StudentId.Value);

            default:

                return await Task.FromResult(MessageProcessResult.NoChanges);
        }
    }

    /// <summary>
    /// Schoolbag items are scoped to subscription and student, and a delete key must parse as a
    /// Guid.
    /// </summary>
    private async Task<MessageProcessResult> ProcessSchoolbagMessage(QueueMessage message)
    {
        if (message == null || !message.SubscriptionId.HasValue || !message.StudentId.HasValue)
        {
            return await Task.FromResult(MessageProcessResult.NoChanges);
        }

        switch (message.Operation)
        {
            case Operation.DeleteAll:

                return await repositories.Schoolbag.DeleteAll(message.SubscriptionId.Value, message.StudentId.Value);

            case Operation.Delete:

                if (string.IsNullOrEmpty(message.Key))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                if (!Guid.TryParse(message.Key, out var cid))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                return await repositories.Schoolbag.Delete(message.SubscriptionId.Value, message.StudentId.Value, cid);

            case Operation.Add:
            case Operation.Update:

                var data = message.DataObject as Schoolbag;

                if (data is null)
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                data.DownloadUrl = message.BodyDownloadURL ?? string.Empty;

                if (message.Unread is not null)
                {
                    data.Unread = message.Unread.Value;
                }

                var res = await repositories.Schoolbag.Update(message.SubscriptionId.Value, message.StudentId.Value, data);

                // The subject code is attached as the result's tag, and ProcessMessage forwards it
                // as DataChangedArgs.Tag.
                if (data.Matiere is not null)
                {
                    res.SetTag(data.Matiere.Code);
                }

                return res;

            default:

                return await Task.FromResult(MessageProcessResult.NoChanges);
        }
    }

    /// <summary>
    /// Settings are not tied to a subscription. DeleteAll only reloads the settings from storage;
    /// Delete and Update change storage and reload only when the key is one of the three photo or
    /// teacher-name flags. Each handled case returns Zero.
    /// </summary>
    private async Task<MessageProcessResult> ProcessSettingsMessage(QueueMessage message)
    {
        if (message == null)
        {
            return await Task.FromResult(MessageProcessResult.NoChanges);
        }

        var settings = message.DataObject as ClientSettings;

        switch (message.Operation)
        {
            case Operation.DeleteAll:
                await LoadClientSettings();
                return await Task.FromResult(MessageProcessResult.Zero);

            case Operation.Delete:

                if (string.IsNullOrEmpty(message.Key))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                await repositories.Params.Delete(message.Key);

                if (message.Key == ClientSettings.ShowTeacherName || message.Key == ClientSettings.ShowPhotoTeacher || message.Key== ClientSettings.ShowPhotoStudent)
                {
                    await LoadClientSettings();
                }

                return await Task.FromResult(MessageProcessResult.Zero);

            case Operation.Add:
            case Operation.Update:

                if (settings is null)
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                await repositories.Params.UpdateSettings(settings);

                if (settings.Key == ClientSettings.ShowTeacherName || settings.Key == ClientSettings.ShowPhotoTeacher || settings.Key == ClientSettings.ShowPhotoStudent)
                {
                    await LoadClientSettings();
                }

                return await Task.FromResult(MessageProcessResult.Zero);

            default:

                return await Task.FromResult(MessageProcessResult.NoChanges);
        }
    }

    /// <summary>
    /// Textbook entries are scoped to subscription and student; a delete key must parse as a Guid,
    /// and a missing download URL is stored as empty.
    /// </summary>
    private async Task<MessageProcessResult> ProcessTextbookMessage(QueueMessage message)
    {
        if (message == null || !message.SubscriptionId.HasValue || !message.StudentId.HasValue)
        {
            return await Task.FromResult(MessageProcessResult.NoChanges);
        }

        switch (message.Operation)
        {
            case Operation.DeleteAll:

                return await repositories.Textbook.DeleteAll(message.SubscriptionId.Value, message.StudentId.Value);

            case Operation.Delete:

                if (string.IsNullOrEmpty(message.Key))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                if (!Guid.TryParse(message.Key, out var id))
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                return await repositories.Textbook.Delete(message.SubscriptionId.Value, message.StudentId.Value, id);

            case Operation.Add:
            case Operation.Update:

                var data = message.DataObject as Textbook;

                if (data is null)
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                data.DownloadUrl = message.BodyDownloadURL ?? string.Empty;

                if (message.Unread is not null)
                {
                    data.Unread = message.Unread.Value;
                }

                return await repositories.Textbook.Update(message.SubscriptionId.Value, message.StudentId.Value, data);

            default:

                return await Task.FromResult(MessageProcessResult.NoChanges);
        }
    }

    /// <summary>
    /// DeleteAll is acknowledged without doing anything. Delete removes the local subscription and
    /// its list entry, and logs out if it was the current one. Update stores the payload without
    /// changing the list or the current session.
    /// </summary>
    private async Task<MessageProcessResult> ProcessSubscriptionMessage(QueueMessage message)
    {
        if (message == null || !message.SubscriptionId.HasValue)
        {
            return await Task.FromResult(MessageProcessResult.NoChanges);
        }

        switch (message.Operation)
        {
            case Operation.DeleteAll:
                return MessageProcessResult.Zero;

            case Operation.Delete:
                if (await repositories.Subscriptions.DeleteSubscriptionAsync(message.SubscriptionId.Value))
                {
                    if (subscriptions.Contains(message.SubscriptionId.Value))
                    {
                        subscriptions.Remove(message.SubscriptionId.Value);
                    }

                    if (message.SubscriptionId == CurrentSubscription?.Id)
                        Logout();
                }

                return MessageProcessResult.Zero;

            case Operation.Add:
            case Operation.Update:
                var sub = message.DataObject as Subscription;

                if (sub is null)
                {
                    return await Task.FromResult(MessageProcessResult.NoChanges);
                }

                await repositories.Subscriptions.Update(sub);

                return MessageProcessResult.Zero;

            default:

                return await Task.FromResult(MessageProcessResult.NoChanges);
        }
    }

    /// <summary>
    /// Extra names the type whose item was read, and the key identifies the item. The matching
    /// repository marks it read and may report how many unread items that removed.
    /// </summary>
    private async Task<MessageProcessResult> ProcessUpdateUnreadMessage(QueueMessage message)
    {
        if (message is null || !message.SubscriptionId.HasValue ||
            message.Extra is null)
        {
            return await Task.FromResult(MessageProcessResult.NoChanges);
        }

        var type = message.GetExtraMessageType();

        if (type == MessageType.None)
        {
            return await Task.FromResult(MessageProcessResult.NoChanges);
        }

        MessageProcessResult res = type switch
        {
            MessageType.Circulars => await repositories.Circular.UpdateUnread(message.SubscriptionId, message.Key),
            MessageType.Absences => await repositories.Attendances.UpdateUnread(message.SubscriptionId, message.Key),
            MessageType.Links => await repositories.Links.UpdateUnread(message.SubscriptionId, message.Key),
            MessageType.Bulletins => await repositories.Transcripts.UpdateUnread(message.SubscriptionId, message.Key),
            MessageType.EDT => await repositories.EDT.UpdateUnread(message.SubscriptionId, message.Key),
            MessageType.Inbox => await repositories.Messages.UpdateInboxUnread(message.SubscriptionId, message.Key),
            MessageType.Outbox => await repositories.Messages.UpdateOutboxUnread(message.SubscriptionId, message.Key),
            MessageType.Payment => await repositories.Invoices.UpdateUnread(message.SubscriptionId, message.Key),
            MessageType.Schoolbag => await repositories.Schoolbag.UpdateUnread(message.SubscriptionId, message.Key),
            MessageType.Textbook => await repositories.Textbook.UpdateUnread(message.SubscriptionId, message.Key),
            MessageType.Notices => await repositories.Notices.UpdateUnread(message.SubscriptionId, message.Key),
            MessageType.Notes => await repositories.Notes.UpdateUnread(message.SubscriptionId, message.Key),
            _ => await Task.FromResult(MessageProcessResult.NoChanges)
        };

        var f = type.GetFeature();

        // When the repository reports a count, it is subtracted from the current subscription's
        // counter for the mapped feature.
        if (CurrentSubscription is not null && res.Ok && f is not null)
        {
            if (res.Unreads.HasValue)
                CurrentSubscription.UpdateUnreadMinus(f.Value, res.Unreads.Value);
        }

        return await Task.FromResult(MessageProcessResult.NoChanges);
    }

    #endregion
}
