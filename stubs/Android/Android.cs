// Stand-in for the Android device (Mono.Android, AndroidX, MAUI's Android activity): only the members the app calls.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Host;

namespace Android.OS
{
    public class Bundle { }

    public interface IBinder { }
}

namespace Android.Util
{
    // Android's log: written to the host's error output.
    public static class Log
    {
        /// <summary>
        /// Writes to the host's error output and returns 0, unlike Android, which logs to logcat
        /// and returns the bytes written.
        /// </summary>
        public static int Error(string tag, string msg) { Console.Error.WriteLine($"E/{tag}: {msg}"); return 0; }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.ReturnValue | AttributeTargets.Parameter)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Density = 0x1000,
    }

    [Flags]
    public enum PackageInfoFlags : long { MatchAll = 0x20000 }

    public class PackageInfo
    {
        public string? PackageName { get; init; }
    }

    public class PackageManager
    {
        public class NameNotFoundException(string name) : Exception(name) { }

        // Only the app itself is installed on this device.
        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            string? own = null;
            try { own = AppInfo.Current.PackageName; } catch (Exception) { }
            return packageName == own ? new PackageInfo { PackageName = packageName } : throw new NameNotFoundException(packageName);
        }
    }
}

namespace Android.Content
{
    public class ContentResolver { }

    public class Context
    {
        static readonly PackageManager packageManager = new();
        static readonly ContentResolver contentResolver = new();

        public virtual PackageManager PackageManager => packageManager;
        public virtual ContentResolver ContentResolver => contentResolver;

        public void StartService(Intent service) => Android.App.Service.Start(service);
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        public Intent(Context packageContext, Type type) => Component = type;

        internal Type Component { get; }
        public string? Action { get; set; }

        public Intent SetAction(string? action)
        {
            Action = action;
            return this;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";
            static readonly object gate = new();

            public static string? GetString(ContentResolver resolver, string name)
            {
                // Names other than AndroidId give null here, unlike Android; the id is a random
                // hex value kept in a host data file.
                if (name != AndroidId) return null;
                var path = Path.Combine(HostPlatform.DataFolder, "android-id");
                lock (gate)
                {
                    if (!File.Exists(path)) File.WriteAllText(path, Random.Shared.NextInt64().ToString("x16"));
                    return File.ReadAllText(path).Trim();
                }
            }
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string? Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public bool Exported { get; set; }
        public bool ResizeableActivity { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute(string[] actions) : Attribute
    {
        public string[] Actions { get; } = actions;
        public string[]? Categories { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public void PerformCreate(Bundle? savedInstanceState) => OnCreate(savedInstanceState!);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
    }

    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public abstract class Service : Context
    {
        static readonly Dictionary<Type, Service> running = [];
        int lastStartId;

        // As Android does: one instance per service class, created on the first start, gone once it stops itself.
        internal static void Start(Intent intent)
        {
            Service service;
            int startId;
            lock (running)
            {
                if (!running.TryGetValue(intent.Component, out service!))
                    running[intent.Component] = service = (Service)Activator.CreateInstance(intent.Component)!;
                startId = ++service.lastStartId;
            }
            // Runs OnStartCommand at once on the caller's thread with flags 0, unlike Android,
            // which delivers it later on the main thread.
            service.OnStartCommand(intent, 0, startId);
        }

        public abstract IBinder OnBind(Intent intent);

        [return: GeneratedEnum]
        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        /// <summary>
        /// Empty here, unlike Android, which takes the service out of the foreground state and may
        /// remove the notification.
        /// </summary>
        public void StopForeground(bool removeNotification) { }

        public bool StopSelfResult(int startId)
        {
            lock (running)
            {
                if (startId != lastStartId) return false;
                running.Remove(GetType());
                return true;
            }
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity { }

    public static class AppCompatDelegate
    {
        public const int ModeNightNo = 1;
        static int mode;

        public static int DefaultNightMode
        {
            get => mode;
            set
            {
                mode = value;
                // Only ModeNightNo acts here, setting MAUI's light theme; AppCompat applies every
                // mode to its activities.
                if (value == ModeNightNo && Microsoft.Maui.Controls.Application.Current is { } app)
                    app.UserAppTheme = AppTheme.Light;
            }
        }
    }
}

namespace Microsoft.Maui
{
    public class MauiAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HostPlatform.ShowWindow();
        }
    }
}

namespace _Microsoft.Android.Resource.Designer
{
    public class Resource { }
}

// Namespaces the app imports without using a member from them.
namespace Android.Media { internal static class Unused { } }
namespace AndroidX.Core.App { internal static class Unused { } }
