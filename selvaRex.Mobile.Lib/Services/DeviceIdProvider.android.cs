/*
 * Android source of identifiers: the device id comes from Settings.Secure AndroidId, and the
 * installation id is read from Preferences under a fixed key. The installation id is null when
 * nothing was stored there.
 */
using Android.Provider;
using selvaRex.Mobile.Lib.IServices;
using Microsoft.Maui.Storage;
using Application = Android.App.Application;

namespace selvaRex.Mobile.Lib.Services;

public class DeviceIdProvider : IDeviceIdProvider
{
    /// <summary>
    /// Whatever writes the installation id must use this same key, or GetInstallationId returns
    /// null.
    /// </summary>
    internal const string InstallationIdKey = "selvaRex.DeviceId.InstallationId";

    public string GetDeviceId()
    {
        var deviceId = Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);

        return deviceId;
    }

    public string GetInstallationId()
    {
        return Preferences.Get(InstallationIdKey, null);
    }
}
