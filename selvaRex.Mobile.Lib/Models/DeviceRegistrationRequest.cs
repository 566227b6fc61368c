/*
 * Carries a device's details, its push token and the app and plugin versions for registration,
 * plus a SHA1 fingerprint of the device fields.
 */
using Nexsoft.Core.Utilities.Fingerprint;
using System.Text.Json;

namespace selvaRex.Mobile.Lib.Models
{
    

    public record DeviceRegistrationRequest (string Id, string Model, string Manufacturer, string Name,
       string OSVersion, string Idiom, string Platform, bool IsVirtual, string DeviceToken, string AppVersion,
       string PluginsVersion)
    {
        /// <summary>
        /// Copies every DeviceInfo field in order and appends the token and the two version
        /// strings.
        /// </summary>
        public DeviceRegistrationRequest(DeviceInfo device, string token, string appVersion, string pluginsVersion)
             : this(device.Id, device.Model, device.Manufacturer, device.Name,device.OSVersion, device.Idiom, device.Platform,
                   device.IsVirtual, token, appVersion, pluginsVersion)
        {
           
        }
        /// <summary>
        /// Computed again on each read rather than stored.
        /// </summary>
        public string Fingerprint => fingerprintBuilder(this);
        /// <summary>
        /// Built once for the type from the eight device fields only; the token and both versions
        /// are left out, so a new token or app version keeps the same fingerprint.
        /// </summary>
        private static readonly Func<DeviceRegistrationRequest, string> fingerprintBuilder = FingerprintBuilder<DeviceRegistrationRequest>.Builder()
                .For<string>(x => x.Id)
                .For<string>(x => x.Model)
                .For<string>(x => x.Manufacturer)
                .For<string>(x => x.Name)
                .For<string>(x => x.OSVersion)
                .For<string>(x => x.Idiom)
                .For<string>(x => x.Platform)
                .For<bool>(x => x.IsVirtual)
                .Build(Algorithms.SHA1);
    }
}
