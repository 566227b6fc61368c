// Stand-in for the Android implementations of MAUI Essentials: state kept in files under HostPlatform.DataFolder, outside apps printed.
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Host;

static class Essentials
{
    internal static void Install()
    {
        var device = new Device();
        var outside = new Outside();
        void Set(Type type, object impl) =>
            (type.GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static) ?? type.GetMethod("SetCurrent", BindingFlags.NonPublic | BindingFlags.Static))!.Invoke(null, [impl]);
        Set(typeof(Preferences), new Prefs(new Store("preferences.json")));
        Set(typeof(SecureStorage), new Secure(new Store("securestorage.json")));
        foreach (var t in new[] { typeof(AppInfo), typeof(DeviceInfo), typeof(FileSystem), typeof(Connectivity) }) Set(t, device);
        foreach (var t in new[] { typeof(Clipboard), typeof(Launcher), typeof(Browser), typeof(Share), typeof(Map), typeof(Email), typeof(PhoneDialer), typeof(FilePicker), typeof(MediaPicker) }) Set(t, outside);
        // The portable Essentials throws in these platform members (FilePickerFileType's type initializer, FileResult.OpenReadAsync): Android's in their place.
        var harmony = new HarmonyLib.Harmony("Host");
        foreach (var n in new[] { "Image", "Png", "Jpeg", "Video", "Pdf" })
            harmony.Patch(typeof(FilePickerFileType).GetMethod($"Platform{n}FileType", BindingFlags.NonPublic | BindingFlags.Static), new(typeof(Essentials), nameof(FileTypes)));
        harmony.Patch(typeof(FileBase).GetMethod("PlatformOpenReadAsync", BindingFlags.NonPublic | BindingFlags.Instance), new(typeof(Essentials), nameof(OpenRead)));
    }

    static bool FileTypes(MethodBase __originalMethod, ref FilePickerFileType __result)
    {
        string[] types = __originalMethod.Name switch
        {
            "PlatformImageFileType" => ["image/png", "image/jpeg"], "PlatformPngFileType" => ["image/png"], "PlatformJpegFileType" => ["image/jpeg"],
            "PlatformVideoFileType" => ["video/*"], _ => ["application/pdf"]
        };
        __result = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>> { [DevicePlatform.Android] = types });
        return false;
    }

    static bool OpenRead(FileBase __instance, ref Task<Stream> __result)
    {
        __result = Task.FromResult<Stream>(File.OpenRead(__instance.FullPath));
        return false;
    }
}

sealed class Store(string name)
{
    readonly string file = Path.Combine(HostPlatform.DataFolder, name);
    Dictionary<string, Dictionary<string, string>>? data;

    Dictionary<string, string> Shared(string? shared)
    {
        data ??= File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file))! : new();
        return data.TryGetValue(shared ?? "", out var d) ? d : data[shared ?? ""] = new();
    }

    public T Get<T>(string? shared, string key, T fallback)
    {
        lock (this)
            try { return Shared(shared).TryGetValue(key, out var v) ? JsonSerializer.Deserialize<T>(v)! : fallback; }
            catch (JsonException) { return fallback; }
    }

    public bool Contains(string? shared, string key) { lock (this) return Shared(shared).ContainsKey(key); }

    public bool Change(string? shared, Func<Dictionary<string, string>, bool> change)
    {
        lock (this)
        {
            var changed = change(Shared(shared));
            File.WriteAllText(file, JsonSerializer.Serialize(data));
            return changed;
        }
    }
}

sealed class Prefs(Store store) : IPreferences
{
    public bool ContainsKey(string key, string? sharedName = null) => store.Contains(sharedName, key);
    public void Remove(string key, string? sharedName = null) => store.Change(sharedName, d => d.Remove(key));
    public void Clear(string? sharedName = null) => store.Change(sharedName, d => { d.Clear(); return true; });
    /// <summary>
    /// Any type that JSON can read is accepted, and a stored value that fails to parse gives the
    /// default, where Android's Preferences throw for types they do not support.
    /// </summary>
    public T Get<T>(string key, T defaultValue, string? sharedName = null) => store.Get(sharedName, key, defaultValue);
    public void Set<T>(string key, T value, string? sharedName = null) =>
        store.Change(sharedName, d => value == null ? d.Remove(key) : (d[key] = JsonSerializer.Serialize(value)) != null);
}

sealed class Secure(Store store) : ISecureStorage
{
    public Task<string?> GetAsync(string key) => Task.FromResult(store.Get<string?>(null, key, null));
    public Task SetAsync(string key, string value) { store.Change(null, d => (d[key] = JsonSerializer.Serialize(value)) != null); return Task.CompletedTask; }
    public bool Remove(string key) => store.Change(null, d => d.Remove(key));
    public void RemoveAll() => store.Change(null, d => { d.Clear(); return true; });
}

sealed class Device : IAppInfo, IDeviceInfo, IFileSystem, IConnectivity
{
    static Version AppVersion => HostPlatform.AppAssembly.GetName().Version ?? new Version(1, 0, 0);
    static string Dir(string name) => Directory.CreateDirectory(Path.Combine(HostPlatform.DataFolder, name)).FullName;

    public string PackageName => HostPlatform.AppAssembly.GetName().Name!.ToLowerInvariant();
    string IAppInfo.Name => HostPlatform.AppAssembly.GetName().Name!;
    string IAppInfo.VersionString => AppVersion.ToString(3);
    Version IAppInfo.Version => AppVersion;
    public string BuildString => Math.Max(AppVersion.Revision, 0).ToString();
    public void ShowSettingsUI() => HostPlatform.Print("(settings of the app)");
    /// <summary>
    /// Always Light, where Android follows the system's dark or light setting.
    /// </summary>
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    public string Model => "TextScreen";
    public string Manufacturer => "Host";
    string IDeviceInfo.Name => Environment.MachineName;
    string IDeviceInfo.VersionString => "14";
    Version IDeviceInfo.Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Physical;

    public string CacheDirectory => Dir("cache");
    public string AppDataDirectory => Dir("files");
    /// <summary>
    /// Reads from the program's base folder, where Android reads the app package's assets.
    /// </summary>
    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));

    public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.WiFi];
    /// <summary>
    /// Offline is chosen by a file named airplane-mode in the data folder, and ConnectivityChanged
    /// never fires because its accessors drop each handler, where Android raises it when the
    /// network changes.
    /// </summary>
    public NetworkAccess NetworkAccess => File.Exists(Path.Combine(HostPlatform.DataFolder, "airplane-mode")) ? NetworkAccess.None : NetworkAccess.Internet;
    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged { add { } remove { } }
}

sealed class Outside : IClipboard, ILauncher, IBrowser, IShare, IMap, IEmail, IPhoneDialer, IFilePicker, IMediaPicker
{
    static string ClipFile => Path.Combine(HostPlatform.DataFolder, "clipboard.txt");
    static Task<bool> Show(string what) { HostPlatform.Print("(open " + what + ")"); return Task.FromResult(true); }
    /// <summary>
    /// Every picker ignores its options and returns the file named by SELVAREX_PICK, or nothing
    /// when that is unset, and the capture calls return that same file instead of using a camera.
    /// </summary>
    static FileResult? Picked => Environment.GetEnvironmentVariable("SELVAREX_PICK") is { Length: > 0 } p ? new FileResult(Path.GetFullPath(p), MimeOf(p)) : null;
    // Android's MimeTypeMap by extension (the portable FileResult has no content type of its own).
    static string MimeOf(string p) => Path.GetExtension(p).ToLowerInvariant() switch
    {
        ".pdf" => "application/pdf", ".png" => "image/png", ".jpg" or ".jpeg" => "image/jpeg", ".txt" => "text/plain", _ => "application/octet-stream"
    };

    public bool HasText => File.Exists(ClipFile);
    public event EventHandler<EventArgs>? ClipboardContentChanged;
    public Task SetTextAsync(string? text)
    {
        if (text == null) File.Delete(ClipFile); else File.WriteAllText(ClipFile, text);
        ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }
    public Task<string?> GetTextAsync() => Task.FromResult(HasText ? File.ReadAllText(ClipFile) : null);

    /// <summary>
    /// Always true, where Android's launcher checks that some app can handle the URI; opening only
    /// prints a line.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) => Show(uri.ToString());
    public Task<bool> OpenAsync(OpenFileRequest request) => Show("file " + request.File?.FullPath);
    public Task<bool> TryOpenAsync(Uri uri) => Show(uri.ToString());
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Show("browser " + uri);

    public Task RequestAsync(ShareTextRequest request) => Show($"share {request.Title} {request.Text} {request.Uri}".TrimEnd());
    public Task RequestAsync(ShareFileRequest request) => Show("share file " + request.File?.FullPath);
    public Task RequestAsync(ShareMultipleFilesRequest request) => Show("share files " + string.Join(", ", request.Files?.Select(f => f.FullPath) ?? []));

    public Task OpenAsync(double latitude, double longitude, MapLaunchOptions options) => Show($"map {latitude},{longitude} {options?.Name}".TrimEnd());
    public Task OpenAsync(Placemark placemark, MapLaunchOptions options) => Show($"map {placemark.Thoroughfare} {placemark.Locality}");
    public Task<bool> TryOpenAsync(double latitude, double longitude, MapLaunchOptions options) => Show($"map {latitude},{longitude} {options?.Name}".TrimEnd());
    public Task<bool> TryOpenAsync(Placemark placemark, MapLaunchOptions options) => Show($"map {placemark.Thoroughfare} {placemark.Locality}");

    public bool IsComposeSupported => true;
    public Task ComposeAsync(EmailMessage? message) => Show($"email to {string.Join(", ", message?.To ?? [])}: {message?.Subject}");

    public bool IsSupported => true;
    public void Open(string? number) => Show("dialer " + number);

    public Task<FileResult?> PickAsync(PickOptions? options = null) => Task.FromResult(Picked);
    public Task<IEnumerable<FileResult?>> PickMultipleAsync(PickOptions? options = null) => Task.FromResult<IEnumerable<FileResult?>>(Picked is { } f ? [f] : []);

    public bool IsCaptureSupported => true;
    public Task<FileResult?> PickPhotoAsync(MediaPickerOptions? options = null) => Task.FromResult(Picked);
    public Task<FileResult?> CapturePhotoAsync(MediaPickerOptions? options = null) => Task.FromResult(Picked);
    public Task<FileResult?> PickVideoAsync(MediaPickerOptions? options = null) => Task.FromResult(Picked);
    public Task<FileResult?> CaptureVideoAsync(MediaPickerOptions? options = null) => Task.FromResult(Picked);
    public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions? options = null) => Task.FromResult<List<FileResult>>(Picked is { } f ? [f] : []);
    public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions? options = null) => Task.FromResult<List<FileResult>>(Picked is { } f ? [f] : []);
}
