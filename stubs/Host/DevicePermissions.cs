// Stand-in for Android's runtime permissions: the portable Essentials throws in each permission's check and request; this device has granted the app each one it asks for.
using HarmonyLib;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace Host;

static class DevicePermissions
{
    internal static void Install()
    {
        var harmony = new Harmony("Host.Permissions");
        foreach (var name in new[] { nameof(BasePermission.CheckStatusAsync), nameof(BasePermission.RequestAsync) })
            harmony.Patch(typeof(BasePlatformPermission).GetMethod(name), new(typeof(DevicePermissions), nameof(Granted)));
    }

    static bool Granted(ref Task<PermissionStatus> __result)
    {
        __result = Task.FromResult(PermissionStatus.Granted);
        return false;
    }
}
