/*
 * Packs a device's identity, push token, app and plugin versions and subscription ids into one
 * immutable request, and derives a Fingerprint hash from the device identity fields alone.
 * Changing RegistrationId, DeviceToken, versions or Subscriptions leaves the fingerprint
 * unchanged.
 */
namespace selvaRex.Mobile.Lib.Models
{
    using Nexsoft.Core.Utilities.Fingerprint;

    public record CheckRegistrationRequest
    {
        /// <summary>
        /// The device argument is dereferenced for each of its fields, so it must not be null;
        /// token and subs may be.
        /// </summary>
        public CheckRegistrationRequest(
            Guid registrationId,
            DeviceInfo device,
            string? token,
            string appVersion,
            string pluginsVersion,
            Guid[]? subs)
        {
            RegistrationId = registrationId;
            Id = device.Id;
            Model = device.Model;
            Manufacturer = device.Manufacturer;
            Name = device.Name;
            OSVersion = device.OSVersion;
            Idiom = device.Idiom;
            Platform = device.Platform;
            IsVirtual = device.IsVirtual;
            DeviceToken = token;
            AppVersion = appVersion;
            PluginsVersion = pluginsVersion;
            Subscriptions = subs;
        }

        public Guid RegistrationId { get; init; }

        public string Id { get; init; }

        public string Model { get; init; }

        public string Manufacturer { get; init; }

        public string Name { get; init; }

        public string OSVersion { get; init; }

        public string Idiom { get; init; }

        public string Platform { get; init; }

        public bool IsVirtual { get; init; }

        public string? DeviceToken { get; init; }

        public string AppVersion { get; init; }

        public string PluginsVersion { get; init; }

        public Guid[]? Subscriptions { get; init; }

        /// <summary>
        /// Recomputed on every read, so a with-expression that alters any device field yields a
        /// different fingerprint.
        /// </summary>
        public string Fingerprint => fingerprintBuilder(this);

        /// <summary>
        /// Static and built once for the type, then shared by all instances; the hash covers these
        /// eight properties with SHA1 selected.
        /// </summary>
        private static readonly Func<CheckRegistrationRequest, string> fingerprintBuilder =
            FingerprintBuilder<CheckRegistrationRequest>.Builder()
                .For(x => x.Id)
                .For(x => x.Model)
                .For(x => x.Manufacturer)
                .For(x => x.Name)
                .For(x => x.OSVersion)
                .For(x => x.Idiom)
                .For(x => x.Platform)
                .For(x => x.IsVirtual)
                .Build(Algorithms.SHA1);
    }
}
