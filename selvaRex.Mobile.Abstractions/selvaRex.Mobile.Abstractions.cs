/*
 * Shared contracts and data shapes for a mobile client. They cover a dependency-injection
 * container built on Microsoft.Extensions.DependencyInjection, app settings, file logging, a
 * pluggable library and a notification service. Alongside them sit records for a message-queue
 * connection, a device registration, an update check, and a push payload parsed from a string
 * dictionary. RegistrationStatus ties these together: ILib.Process returns it and RegistrationInfo
 * stores it. No behaviour lives here except record construction and the push-payload parsing.
 */
#pragma warning disable 1591

namespace selvaRex.Mobile {
    /// <summary>
    /// Wraps a service collection. The Add methods hand back the underlying IServiceCollection, so
    /// further registrations can be chained on it. BuildContainer and GetService are the read side
    /// of the same container.
    /// </summary>
    public interface IServiceContainer
    {
        void Reset();
        Microsoft.Extensions.DependencyInjection.IServiceCollection Add(Microsoft.Extensions.DependencyInjection.ServiceDescriptor service);
        Microsoft.Extensions.DependencyInjection.IServiceCollection AddTransient<TService>() where TService : class;
        Microsoft.Extensions.DependencyInjection.IServiceCollection AddTransient<TService, TImplementation>() where TService : class where TImplementation : class, TService;
        /// <summary>
        /// The parameter named TImplementation is an instance of TService, not a type argument, so
        /// this overload registers an already-built object.
        /// </summary>
        Microsoft.Extensions.DependencyInjection.IServiceCollection AddSingleton<TService>(TService TImplementation) where TService : class;
        Microsoft.Extensions.DependencyInjection.IServiceCollection AddSingleton<TService>() where TService : class;
        Microsoft.Extensions.DependencyInjection.IServiceCollection AddSingleton<TService, TImplementation>() where TService : class where TImplementation : class, TService;
        Microsoft.Extensions.DependencyInjection.IServiceCollection AddScoped<TService>() where TService : class;
        Microsoft.Extensions.DependencyInjection.IServiceCollection AddScoped<TService, TImplementation>() where TService : class where TImplementation : class, TService;
        /// <summary>
        /// Returns IHttpClientBuilder rather than the collection, so client-specific configuration
        /// can continue on the result.
        /// </summary>
        Microsoft.Extensions.DependencyInjection.IHttpClientBuilder AddHttpClient<TService>(System.Action<System.Net.Http.HttpClient> configureClient) where TService : class;
        void BuildContainer();
        TService GetService<TService>();
        object? GetService(System.Type serviceType);
        static IServiceContainer Current { get; } = default!;
    }
    /// <summary>
    /// Written-out equivalent of a positional record, so equality compares all five properties by
    /// value.
    /// </summary>
    public record QueueInfo
    {
        public QueueInfo(string IPAddress, string UserName, string UserPassword, string VirtualHost, int Port)
        {
            this.IPAddress = IPAddress;
            this.UserName = UserName;
            this.UserPassword = UserPassword;
            this.VirtualHost = VirtualHost;
            this.Port = Port;
        }
        public string IPAddress { get; init; }
        public string UserName { get; init; }
        public string UserPassword { get; init; }
        public string VirtualHost { get; init; }
        public int Port { get; init; }
        /// <summary>
        /// The out parameters follow the constructor's order, so `var (ip, user, password, host,
        /// port) = info;` gets the values back in the order they were passed in.
        /// </summary>
        public void Deconstruct(out string IPAddress, out string UserName, out string UserPassword, out string VirtualHost, out int Port)
        {
            IPAddress = this.IPAddress;
            UserName = this.UserName;
            UserPassword = this.UserPassword;
            VirtualHost = this.VirtualHost;
            Port = this.Port;
        }
    }
    /// <summary>
    /// Id is nullable because the status-only and parameterless constructors never assign it.
    /// </summary>
    public record RegistrationInfo
    {
        public System.Nullable<System.Guid> Id { get; init; }
        public System.DateTime Date { get; init; }
        public string DeviceUId { get; init; }
        public string DeviceToken { get; init; }
        /// <summary>
        /// Status is the only property with a setter, so it can change after construction while the
        /// others stay init-only.
        /// </summary>
        public RegistrationStatus Status { get; set; }
        public RegistrationInfo() {  }
        public RegistrationInfo(System.Guid id, string deviceUId, string deviceToken, RegistrationStatus status)
        {
            Id = id;
            // DateTime.Now stamps local time, so Date has Kind Local rather than UTC.
            Date = System.DateTime.Now;
            DeviceUId = deviceUId;
            DeviceToken = deviceToken;
            Status = status;
        }
        /// <summary>
        /// Leaves Id null and DeviceUId and DeviceToken unassigned; only Date and Status carry
        /// values.
        /// </summary>
        public RegistrationInfo(RegistrationStatus status)
        {
            Date = System.DateTime.Now;
            Status = status;
        }
    }
}
namespace selvaRex.Mobile.Abstractions {
    /// <summary>
    /// Messenger message whose Value is the parsed payload. Parsing runs inside the
    /// base-constructor argument, so a malformed payload throws before the message exists.
    /// </summary>
    public class PushNotificationReceived : CommunityToolkit.Mvvm.Messaging.Messages.ValueChangedMessage<PushNotificationData>
    {
        public PushNotificationReceived(System.Collections.Generic.IDictionary<string, string> data) : base(new PushNotificationData(data)) {  }
    }
    public class PushNotificationData
    {
        /// <summary>
        /// "reg" is mandatory: if it is missing the dictionary indexer throws, and if it is not a
        /// GUID Guid.Parse throws. The optional keys use TryParse, so bad values become null
        /// instead of throwing. For example, {"reg": a valid GUID, "typ": "abc"} yields MessageType
        /// null.
        /// </summary>
        public PushNotificationData(System.Collections.Generic.IDictionary<string, string> data)
        {
            RegistrationId = System.Guid.Parse(data["reg"]);
            if (data.ContainsKey("sub") && System.Guid.TryParse(data["sub"], out var subscriptionId))
            {
                SubscriptionId = subscriptionId;
            }
            if (data.ContainsKey("std") && System.Guid.TryParse(data["std"], out var studentId))
            {
                StudentId = studentId;
            }
            if (data.ContainsKey("typ") && int.TryParse(data["typ"], out var messageType))
            {
                MessageType = messageType;
            }
            // When "key" or "ext" is absent, these default to string.Empty rather than null.
            Key = data.ContainsKey("key") ? data["key"] : string.Empty;
            Extra = data.ContainsKey("ext") ? data["ext"] : string.Empty;
        }
        public System.Guid RegistrationId { get; init; }
        public System.Nullable<System.Guid> SubscriptionId { get; init; }
        public System.Nullable<System.Guid> StudentId { get; init; }
        public System.Nullable<int> MessageType { get; init; }
        public string Key { get; init; } = default!;
        public string Extra { get; init; } = default!;
    }
    /// <summary>
    /// Carries the registration id with the installed app and plugins versions as System.Version,
    /// which compare component by component.
    /// </summary>
    public record UpdateInfoRequest
    {
        public UpdateInfoRequest(System.Guid RegistrationId, System.Version AppVersion, System.Version PluginsVersion)
        {
            this.RegistrationId = RegistrationId;
            this.AppVersion = AppVersion;
            this.PluginsVersion = PluginsVersion;
        }
        public System.Guid RegistrationId { get; init; }
        public System.Version AppVersion { get; init; }
        public System.Version PluginsVersion { get; init; }
        public void Deconstruct(out System.Guid RegistrationId, out System.Version AppVersion, out System.Version PluginsVersion)
        {
            RegistrationId = this.RegistrationId;
            AppVersion = this.AppVersion;
            PluginsVersion = this.PluginsVersion;
        }
    }
    /// <summary>
    /// Reports the available versions, whether a store update is needed, and the base URL for
    /// plugin downloads.
    /// </summary>
    public record UpdateInfoResponse
    {
        public UpdateInfoResponse(System.Version AppVersion, System.Version PluginsVersion, bool UpdateFromStoreRequired, string PluginsDownloadBaseUrl)
        {
            this.AppVersion = AppVersion;
            this.PluginsVersion = PluginsVersion;
            this.UpdateFromStoreRequired = UpdateFromStoreRequired;
            this.PluginsDownloadBaseUrl = PluginsDownloadBaseUrl;
        }
        public System.Version AppVersion { get; init; }
        public System.Version PluginsVersion { get; init; }
        public bool UpdateFromStoreRequired { get; init; }
        public string PluginsDownloadBaseUrl { get; init; }
        public void Deconstruct(out System.Version AppVersion, out System.Version PluginsVersion, out bool UpdateFromStoreRequired, out string PluginsDownloadBaseUrl)
        {
            AppVersion = this.AppVersion;
            PluginsVersion = this.PluginsVersion;
            UpdateFromStoreRequired = this.UpdateFromStoreRequired;
            PluginsDownloadBaseUrl = this.PluginsDownloadBaseUrl;
        }
    }
}namespace selvaRex.Mobile {
    /// <summary>
    /// ApiServicePort and ServiceLifetime are nullable, so a value can be left unset.
    /// </summary>
    public interface IAppSettings
    {
        string ApiServiceBaseURL { get; }
        int? ApiServicePort { get; }
        string ApiKey { get; }
        string ClientName { get; }
        string Logo { get; }
        string EmailAddress { get; }
        string ApplicationId { get; }
        string AppleStoreId { get; }
        string OldApplicationId { get; }
        int? ServiceLifetime { get; }
    }
    /// <summary>
    /// HasException, GetContent, Clear and ToClipboard work on what the Log methods have
    /// accumulated.
    /// </summary>
    public interface IFileLogger
    {
        System.Threading.Tasks.Task LogAsync(string message);
        System.Threading.Tasks.Task LogExceptionAsync(System.Exception ex);
        System.Threading.Tasks.Task LogExceptionAsync(string message, System.Exception ex);
        bool HasException { get; }
        System.Threading.Tasks.Task<string> GetContent();
        void Clear();
        System.Threading.Tasks.Task ToClipboard();
    }
    /// <summary>
    /// ConfigureServices receives both the container and the settings, so a library can register
    /// its own services. Process reports its outcome as a RegistrationStatus.
    /// </summary>
    public interface ILib {
        void ConfigureServices(IServiceContainer serviceContainer, IAppSettings appSettings);
        Microsoft.Maui.Controls.Shell AppShell { get; }
        System.Threading.Tasks.Task<RegistrationStatus> Process();
        System.Threading.Tasks.Task<bool> DatabaseInitialize();
    }
    public interface INotificationService
    {
        void Register();
        void ShowPage(Abstractions.PushNotificationData message);
    }
    /// <summary>
    /// NotSet is the first member and therefore zero, so it is the default value, for example on a
    /// RegistrationInfo built with the parameterless constructor.
    /// </summary>
    public enum RegistrationStatus
    {
        NotSet,
        Authorized,
        Unauthorized,
        InternetNotAvailable,
        ServerError,
        ErrorOccured
    }
}
