/*
 * Sets the library up inside a host app. ConfigureServices fills the given container with the
 * settings, services, repositories, typed HTTP clients, one SQLite connection and the
 * page/view-model pairs, and keeps the container in a static field that every other member reads.
 * DatabaseInitialize then turns on write-ahead logging on that registered connection and runs the
 * schema initializer. Process resolves the session, re-checks registration unless it is already
 * authorized, and on authorization registers notifications and initializes the session.
 * ConfigureServices must therefore run before AppShell, DatabaseInitialize or Process are used.
 */
using selvaRex.Mobile.Lib.Services;
using selvaRex.Mobile.Lib.ViewControls.Common;
using Microsoft.Maui.Networking;
using Microsoft.Extensions.DependencyInjection;
using Plugin.Maui.CalendarStore;
using Polly;
using SQLite;
using Syncfusion.Maui.Core.Localization;
using static Syncfusion.Maui.PdfViewer.PdfViewer;
using System.Net;
using System.Composition;
using selvaRex.Mobile.Lib.IServices;
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.Repositories;

namespace selvaRex.Mobile.Lib;

/// <summary>
/// Exported through System.Composition under ILib so a host can discover the implementation.
/// </summary>
[Export(typeof(ILib))]
public class LibImpl : ILib
{
    /// <summary>
    /// Stays null until ConfigureServices runs; after that it is shared by every instance of this
    /// class.
    /// </summary>
    internal static IServiceContainer ServiceContainer;

    /// <summary>
    /// Each read builds a new AppShell instead of returning a cached one.
    /// </summary>
    public Shell AppShell => new Views.AppShell(ServiceContainer);

    public void ConfigureServices(IServiceContainer serviceContainer, IAppSettings appSettings)
    {
        // Stored before any registration so the static members see the same container the host
        // passes in.
        ServiceContainer = serviceContainer;

        // Initialize resource manager
        LocalizationResourceManager.Initialize();

        // Points Syncfusion controls at the app's resource set for their localized strings.
        LocalizationResourceAccessor.ResourceManager = Resources.AppResources.ResourceManager;
        LocalizationResourceAccessor.ResourceManager = Resources.AppResources.ResourceManager;

        // Register the app settings singleton. It will be available in the constructor of any view model that uses it.
        serviceContainer.AddSingleton(appSettings);

        // Register services
        serviceContainer.AddTransient<IDeviceIdProvider, DeviceIdProvider>();
        serviceContainer.AddSingleton<INotificationService, NotificationService>();
        // The current platform connectivity object is registered as a ready instance rather than a
        // type to construct.
        serviceContainer.AddSingleton<IConnectivity>(Connectivity.Current);
        serviceContainer.AddSingleton<QueueMessageHandlerService>();

        // Repositories
        serviceContainer.AddScoped<UtilsRepository>();
        // Scoped registrations give each DI scope its own repository instance.
        serviceContainer.AddScoped<SubscriptionsRepository>();
        serviceContainer.AddScoped<ParamsRepository>();
        serviceContainer.AddScoped<LinksRepository>();
        serviceContainer.AddScoped<CircularRepository>();
        serviceContainer.AddScoped<InvoicesRepository>();
        serviceContainer.AddScoped<AttendanceRepository>();
        serviceContainer.AddScoped<NoticeRepository>();
        serviceContainer.AddScoped<NoteRepository>();
        serviceContainer.AddScoped<TranscriptRepository>();
        serviceContainer.AddScoped<EDTRepository>();
        serviceContainer.AddScoped<EventsRepository>();
        serviceContainer.AddScoped<TextbookRepository>();
        serviceContainer.AddScoped<SchoolbagRepository>();
        serviceContainer.AddScoped<MessageRepository>();
        serviceContainer.AddScoped<NewsRepository>();

        // Token strategies
        serviceContainer.AddSingleton<ITokenProvider, TokenProvider>();
        // Transient because the HTTP client factory builds a new handler chain each time a handler
        // lifetime expires, and a delegating handler cannot belong to two chains.
        serviceContainer.AddTransient<TokenAuthHeaderHandler>();

        // Repository Factory
        serviceContainer.AddSingleton<RepositoriesFactory>();
        // file download
        serviceContainer.AddSingleton<IDownloadFileService, FileDownloadService>();

        // Sessions
        serviceContainer.AddSingleton<Session>();
        serviceContainer.AddSingleton<SchoolQueueService>();
        // The plugin's default calendar store is registered as a ready instance.
        serviceContainer.AddSingleton<ICalendarStore>(CalendarStore.Default);
        // Configure HTTP clients
        var settings = serviceContainer.GetService<IAppSettings>();
        // ServiceLifetime is read in seconds and falls back to 120 when it is null, so each
        // client's primary handler is recycled every two minutes by default.
        var lifeTime = TimeSpan.FromSeconds(settings?.ServiceLifetime ?? 120);
        // One 5-second timeout is shared by all four API clients.
        var timeout = TimeSpan.FromSeconds(5);

        string apiUrl;

        if (settings.ApiServiceBaseURL.Contains("localhost"))
            apiUrl = $"{(Microsoft.Maui.Devices.DeviceInfo.Platform == DevicePlatform.Android ? "http://10.0.2.2" : settings.ApiServiceBaseURL ?? "")}";
        else
            apiUrl = $"{settings.ApiServiceBaseURL ?? ""}";

        // The port is appended with a trailing slash, and with no port only the slash is added, so
        // the service segments below can be joined by plain concatenation.
        if (settings.ApiServicePort != null)
            apiUrl += $":{settings.ApiServicePort}/";
        else
            apiUrl += $"/";

        // Configure specific service clients
        serviceContainer.AddHttpClient<RegistrationService>(client =>
        {
            // Each base address ends in "/" so that relative request paths resolve under the
            // service segment instead of replacing its last part.
            client.BaseAddress = new Uri(apiUrl + "api/registration/");
            client.DefaultRequestHeaders.Add("api-version", "1.0");
            // The API key from settings is sent as a default header on every request of this
            // client.
            client.DefaultRequestHeaders.Add("x-api-key", settings.ApiKey);
            client.Timeout = timeout;
        }).SetHandlerLifetime(lifeTime);

        serviceContainer.AddHttpClient<CheckForUpdateService>(client =>
        {
            client.BaseAddress = new Uri(apiUrl + "api/update/");
            client.DefaultRequestHeaders.Add("api-version", "1.0");
            client.DefaultRequestHeaders.Add("x-api-key", settings.ApiKey);
            client.Timeout = timeout;
        }).SetHandlerLifetime(lifeTime);

        // Unlike the registration and update clients, this client also gets token handling: the
        // refresh policy is the outer handler and TokenAuthHeaderHandler the inner one, so a
        // retried request passes through the header handler again after the token has been
        // refreshed.
        serviceContainer.AddHttpClient<SubscriptionService>(client =>
        {
            client.BaseAddress = new Uri(apiUrl + "api/subscription/");
            client.DefaultRequestHeaders.Add("api-version", "1.0");
            client.DefaultRequestHeaders.Add("x-api-key", settings.ApiKey);
            client.Timeout = timeout;
        })
        .SetHandlerLifetime(lifeTime)
        .AddPolicyHandler((sp, request) => GetTokenRefresher(sp, request))
        .AddHttpMessageHandler<TokenAuthHeaderHandler>();

        // Same token handling as the subscription client, rooted at the mobile API segment.
        serviceContainer.AddHttpClient<DataService>(client =>
        {
            client.BaseAddress = new Uri(apiUrl + "api/mobile/");
            client.DefaultRequestHeaders.Add("api-version", "1.0");
            client.DefaultRequestHeaders.Add("x-api-key", settings.ApiKey);
            client.Timeout = timeout;
        })
        .SetHandlerLifetime(lifeTime)
        .AddPolicyHandler((sp, request) => GetTokenRefresher(sp, request))
        .AddHttpMessageHandler<TokenAuthHeaderHandler>();

        serviceContainer.AddSingleton<ServicesFactory>();


        // A single connection is created here, at configuration time, on data.db3 in the app data
        // directory with DateTime values stored as ticks and a key argument; DatabaseInitialize
        // later works on this same instance.
        var connection = new SQLiteAsyncConnection(new SQLiteConnectionString(
                        Path.Combine(FileSystem.AppDataDirectory, "data.db3"),
                        true, "<database-key>", null, null, null));
        serviceContainer.AddSingleton(connection);

        // Configure ViewModels and Pages
        // Pages with ViewModels
        serviceContainer.AddTransientPage<Views.PublicPage, ViewModels.PublicPageViewModel>();
        // Pages are registered through AddTransientPage, which pairs each page with its view
        // model.
        serviceContainer.AddTransientPage<Views.MainPage, ViewModels.MainPageViewModel>();
        // The shortcut bar and its view model are plain transients rather than a page pair.
        serviceContainer.AddTransient<ShortcutBarViewModel>();
        serviceContainer.AddTransient<ShortcutBar>();
        serviceContainer.AddTransientPage<Views.ShowNewsPage, ViewModels.ShowNewsPageViewModel>();
        serviceContainer.AddTransientPage<Views.HtmlViewerPage, ViewModels.HtmlViewerPageViewModel>();
        serviceContainer.AddTransientPage<Views.LoginPage, ViewModels.LoginPageViewModel>();
        serviceContainer.AddTransientPage<Views.NewAccountPage, ViewModels.NewAccountPageViewModel>();

        // Register pages
        serviceContainer.AddTransientPage<Views.AccountPage, ViewModels.AccountPageViewModel>();
        serviceContainer.AddTransientPage<Views.ChildrenPage, ViewModels.ChildrenPageViewModel>();
        serviceContainer.AddTransientPage<Views.NewsPage, ViewModels.NewsPageViewModel>();
        serviceContainer.AddTransientPage<Views.LinksPage, ViewModels.LinksPageViewModel>();
        serviceContainer.AddTransientPage<Views.InfoPage, ViewModels.InfoPageViewModel>();
        serviceContainer.AddTransientPage<Views.SettingsPage, ViewModels.SettingsPageViewModel>();
        serviceContainer.AddTransientPage<Views.TeachersPage, ViewModels.TeachersPageViewModel>();
        serviceContainer.AddTransientPage<Views.EDTPage, ViewModels.EDTPageViewModel>();
        serviceContainer.AddTransientPage<Views.AttendancePage, ViewModels.AttendancePageViewModel>();
        serviceContainer.AddTransientPage<Views.MessagesPage, ViewModels.MessagesPageViewModel>();
        serviceContainer.AddTransientPage<Views.ShowMessagePage, ViewModels.ShowMessagePageViewModel>();
        serviceContainer.AddTransientPage<Views.ShowOutboxMessagePage, ViewModels.ShowOutboxMessagePageViewModel>();
        serviceContainer.AddTransientPage<Views.NewMessagePage, ViewModels.NewMessagePageViewModel>();
        serviceContainer.AddTransientPage<Views.NewRequestDocumentPage, ViewModels.NewRequestDocumentPageViewModel>();
        serviceContainer.AddTransientPage<Views.NewMakeAppointmentPage, ViewModels.NewMakeAppointmentPageViewModel>();
        serviceContainer.AddTransientPage<Views.CircularsPage, ViewModels.CircularsPageViewModel>();
        serviceContainer.AddTransientPage<Views.NoticesPage, ViewModels.NoticesPageViewModel>();
        serviceContainer.AddTransientPage<Views.ShowNoticePage, ViewModels.ShowNoticePageViewModel>();
        serviceContainer.AddTransientPage<Views.AgendaPage, ViewModels.AgendaPageViewModel>();
        serviceContainer.AddTransientPage<Views.SchoolbagPage, ViewModels.SchoolbagPageViewModel>();
        serviceContainer.AddTransientPage<Views.SchoolbagMatierePage, ViewModels.SchoolbagMatierePageViewModel>();
        serviceContainer.AddTransientPage<Views.ShowSchoolbagPage, ViewModels.ShowSchoolbagPageViewModel>();
        serviceContainer.AddTransientPage<Views.TextbookPage, ViewModels.TextbookPageViewModel>();
        serviceContainer.AddTransientPage<Views.ShowTextbookPage, ViewModels.ShowTextbookPageViewModel>();
        serviceContainer.AddTransientPage<Views.NotesPage, ViewModels.NotesPageViewModel>();
        serviceContainer.AddTransientPage<Views.TranscriptsPage, ViewModels.TranscriptsPageViewModel>();
        serviceContainer.AddTransientPage<Views.ShowTranscriptPage, ViewModels.ShowTranscriptPageViewModel>();
        serviceContainer.AddTransientPage<Views.PaymentPage, ViewModels.PaymentPageViewModel>();
        serviceContainer.AddTransientPage<Views.PaymentOnlinePage, ViewModels.PaymentOnlinePageViewModel>();
        serviceContainer.AddTransientPage<Views.GalleryPage, ViewModels.GalleryPageViewModel>();
        serviceContainer.AddTransientPage<Views.CanteenPage, ViewModels.CanteenPageViewModel>();
        serviceContainer.AddTransientPage<Views.TransportPage, ViewModels.TransportPageViewModel>();
        serviceContainer.AddTransientPage<Views.MeetPage, ViewModels.MeetPageViewModel>();
        serviceContainer.AddTransientPage<Views.ShowCircularPage, ViewModels.ShowCircularPageViewModel>();          
    }

    /// <summary>
    /// Returns true only when both WAL and the schema initializer finish; any exception is caught
    /// and reported as false. Needs ConfigureServices first, since the connection comes from the
    /// stored container.
    /// </summary>
    public async Task<bool> DatabaseInitialize()
    {
        try
        {
            string path = Path.Combine(FileSystem.AppDataDirectory, "data.db3");
            // Takes the connection registered in ConfigureServices, not a newly opened one.
            var database = ServiceContainer.GetService<SQLiteAsyncConnection>();
            
            // Enable WAL mode for better concurrency
            await database.EnableWriteAheadLoggingAsync().ConfigureAwait(false);

            // Initialize the database
            await DatabaseInitializer.Initialize(database).ConfigureAwait(false);
            return true;
        }
        catch (Exception ex)
        {
            // Only the exception message is written, without a trailing newline and without the
            // stack trace.
            System.Console.Write(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Returns the session's registration status after at most one registration check. Example: a
    /// session already Authorized returns at once, with no check, no second notification
    /// registration and no second session initialization.
    /// </summary>
    public async Task<RegistrationStatus> Process()
    {
        var Session = ServiceContainer.GetService<Session>();

        // Without a registered session there is nothing to check, so NotSet is returned.
        if (Session == null)
            return RegistrationStatus.NotSet;

        if (Session.RegistrationStatus == RegistrationStatus.Authorized)
            return RegistrationStatus.Authorized;

        // The check updates Session.RegistrationStatus, which is read again below.
        await Session.CheckRegistrationAsync();

        if (Session.RegistrationStatus == RegistrationStatus.Authorized)
        {
            var notificationService = ServiceContainer.GetService<INotificationService>();

            // The notification service is optional here; a missing one is skipped without error.
            notificationService?.Register();
            // The session is initialized only once registration has turned out to be authorized.
            await Session.Initialize();
        }

        // Any status the check leaves, authorized or not, is passed to the caller.
        return Session.RegistrationStatus;
    }

    /// <summary>
    /// Built per request by the client factory. Only 401 responses are handled, and RetryAsync with
    /// no count retries once: the token provider refreshes the token and the request is sent again.
    /// A second 401 is returned to the caller as is, and exceptions pass through without retry.
    /// </summary>
    private static Polly.IAsyncPolicy<HttpResponseMessage> GetTokenRefresher(IServiceProvider provider, HttpRequestMessage request)
        => Polly.Policy.HandleResult<HttpResponseMessage>(response => response.StatusCode == HttpStatusCode.Unauthorized)
            .RetryAsync(async (_, __) => 
            { 
                // Resolved from the provider the factory passes in, so the singleton token
                // provider is used.
                var tokenService = provider.GetRequiredService<ITokenProvider>();
                await tokenService.RefreshTokenAsync();
                // Gives the request a fresh, empty Polly context before it is sent again.
                request.SetPolicyExecutionContext(new Polly.Context()); 
            });
}
