// Stand-in for the banditoth.MAUI.DeviceId package (not served here): a stable id kept in the host's data folder.
using banditoth.MAUI.DeviceId.Interfaces;
using Host;

namespace banditoth.MAUI.DeviceId.Interfaces
{
    public interface IDeviceIdProvider
    {
        string GetDeviceId();
    }
}

namespace banditoth.MAUI.DeviceId
{
    internal sealed class FileDeviceIdProvider : IDeviceIdProvider
    {
        static readonly object gate = new();

        public string GetDeviceId()
        {
            var path = Path.Combine(HostPlatform.DataFolder, "device-id");
            lock (gate)
            {
                if (!File.Exists(path)) File.WriteAllText(path, Guid.NewGuid().ToString("N"));
                return File.ReadAllText(path).Trim();
            }
        }
    }

    public static class DeviceIdExtensions
    {
        public static MauiAppBuilder ConfigureDeviceIdProvider(this MauiAppBuilder builder)
        {
            builder.Services.AddSingleton<IDeviceIdProvider, FileDeviceIdProvider>();
            return builder;
        }
    }
}
