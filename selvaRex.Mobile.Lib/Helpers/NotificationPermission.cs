/*
 * Lists the Android wake-lock, boot-completed and post-notifications permissions for a MAUI
 * platform permission type.
 */
using Microsoft.Maui.ApplicationModel;

namespace selvaRex.Mobile.Lib.Helpers
{
    internal class NotificationPermission : Permissions.BasePlatformPermission
    {
        public (string androidPermission, bool isRuntime)[] RequiredPermissions
        {
            get
            {
                // Every entry is flagged as a runtime permission. The list is built anew and
                // copied into an array on each read.
                List<(string androidPermission, bool isRuntime)> result = new List<(string androidPermission, bool isRuntime)>()
                {
                    ( "android.permission.WAKE_LOCK", true ),
                    ("android.permission.RECEIVE_BOOT_COMPLETED", true ),
                    ("android.permission.POST_NOTIFICATIONS", true )
                };
                return [.. result];
            }
        }
    }
}
