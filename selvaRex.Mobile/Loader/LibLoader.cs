/*
 * Keeps a replaceable library assembly up to date and loads it into the app. CheckForUpdateAsync
 * asks the update API whether a newer library exists and downloads its zip. ExtractLibFile then
 * copies the current lib folder into libtmp as a backup and unpacks the zip into lib. Load picks
 * the lib folder, the libtmp backup, or the library bundled with the app, obtains an ILib export
 * through System.Composition, and lets it fill the service container. All state is static and
 * shared, and SetLogger must run first because the logging calls never check the logger for null.
 */
using System;
using System.Composition.Hosting;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Runtime.Loader;
using System.Text.Json;
using System.Threading.Tasks;
using selvaRex.Mobile.Abstractions;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

namespace selvaRex.Mobile.Loader
{
    public class LibLoader
    {
        /// <summary>
        /// Assigned by Load when the composition container yields an ILib export; a failed export
        /// leaves any earlier value in place.
        /// </summary>
        public static ILib lib;
        /// <summary>
        /// When non-null, GetLibVersion reports this assembly's version instead of reading the DLL
        /// on disk, and Load skips the bundled-library fallback.
        /// </summary>
        public static Assembly Assembly { get; private set; } = null;
        private static IFileLogger logger;

        public static void SetLogger(IFileLogger logger)
        {
            LibLoader.logger = logger;
        }
        /// <summary>
        /// Prefers the library version and falls back to the installed app version. For example,
        /// with no lib folder and no loaded Assembly, GetLibVersion returns null and the app
        /// version is used.
        /// </summary>
        public static Version GetAppVersion()
        {
            Version version = GetLibVersion();

            if (version == null)
                version = new Version(VersionTracking.CurrentVersion);

            return version;
        }

        /// <summary>
        /// Removes the lib folder recursively and swallows every failure, including a missing
        /// folder; the libtmp backup is left untouched.
        /// </summary>
        public static void DeleteLibFile()
        {
            try
            {
                Directory.Delete(libPath, true);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// lib is the active folder that Load reads; libtmp holds the copy of the previous lib
        /// taken just before a new zip is extracted.
        /// </summary>
        static string libPath => Path.Combine(FileSystem.Current.AppDataDirectory, "lib");
        static string libtmpPath => Path.Combine(FileSystem.Current.AppDataDirectory, "libtmp");

        /// <summary>
        /// Loads every DLL in lib. The main library always gets a new AssemblyLoadContext named
        /// after its path; other DLLs go into the default context only when no assembly of that
        /// name is already there. A failure on one file is logged and the loop goes on, so Assembly
        /// can still be null afterwards.
        /// </summary>
        private static async Task LoadLibAssemblies()
        {
            string[] assemblies = Directory.GetFiles(libPath, "*.dll");
            string libFilename = Path.Combine(libPath, "selvaRex.Mobile.Lib.dll");

            foreach (string file in assemblies)
            {
                try
                {
                    // The main library file is never treated as already loaded, so this is always
                    // false for it.
                    var exists = file != libFilename && AssemblyLoadContext.Default.Assemblies.Any(x => x.GetName().Name == Path.GetFileNameWithoutExtension(file));
                    await logger.LogAsync($"{Path.GetFileNameWithoutExtension(file)} => Exists ({exists}), File => {file}");
                    if (!exists)
                    {
                        var assembly = (file == libFilename ? new AssemblyLoadContext(file) : AssemblyLoadContext.Default).LoadFromAssemblyPath(file);
                        // Lets the default context return this assembly when something requests it
                        // by exactly this full name; any other name returns null and is left to
                        // other handlers.
                        AssemblyLoadContext.Default.Resolving += (_, name) => name.FullName == assembly.FullName ? assembly : null;
                        if (file == libFilename)
                            Assembly = assembly;
                    }
                    else
                    {
                        if (file == libFilename)
                            Assembly = AssemblyLoadContext.Default.Assemblies.FirstOrDefault(x => x.GetName().Name == Path.GetFileNameWithoutExtension(file));
                    }
                }
                catch (Exception ex)
                {
                    await logger.LogAsync("loading " + file + " => exception : " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Resets the container first so services from an earlier load do not survive. Disk copies
        /// are tried only when their version is unknown or newer than the app, and the bundled
        /// library is the last fallback.
        /// </summary>
        public static async Task Load(ServiceContainer serviceContainer, IAppSettings appSettings)
        {
            await logger.LogAsync("Start Loading Lib");
            serviceContainer.Reset();

            // For example, with app 2.0.0 and a lib DLL at 2.1.0, 2.0.0 < 2.1.0, so disk is used.
            // A 1.9.0 DLL is raised to 2.0.0 by GetLibVersion, the test fails, and the bundled
            // library loads.
            if (GetLibVersion() == null || new Version(VersionTracking.CurrentVersion) < GetLibVersion())
            {
                if (LibExists(libPath))
                {
                    await logger.LogAsync("Lib Founded");
                    await LoadLibAssemblies();
                    // The extracted library failed to load, so the backup is restored into lib and
                    // loading is retried; the backup is cleared only after a successful retry.
                    if (Assembly == null && LibExists(libtmpPath))
                    {
                        ClearDirectory(libPath);
                        CopyDirectory(libtmpPath, libPath);
                        await LoadLibAssemblies();
                        if (Assembly != null)
                            ClearDirectory(libtmpPath);
                    }
                }
                else
                {
                    // There is no main DLL in lib, but a backup exists, so it is restored before
                    // loading.
                    if (LibExists(libtmpPath))
                    {
                        ClearDirectory(libPath);
                        CopyDirectory(libtmpPath, libPath);
                        await LoadLibAssemblies();
                        if (Assembly != null)
                            ClearDirectory(libtmpPath);
                    }
                }
            }

            if (Assembly == null)
            {
                await logger.LogAsync("Loading the original lib");
                // This call is outside the try block, so if the bundled assembly cannot be found
                // the exception reaches the caller.
                Assembly = Assembly.Load("selvaRex.Mobile.Lib");
                await logger.LogAsync("The original lib loaded");
            }

            try
            {
                await logger.LogAsync($"loading lib version {Assembly.GetName().Version}");
                // The container is built from this one assembly only; if it has no ILib export,
                // GetExport throws and the exception is logged below.
                var container = new ContainerConfiguration().WithAssembly(Assembly);
                var alc = AssemblyLoadContext.GetLoadContext(Assembly);

                lib = container.CreateContainer().GetExport<ILib>();
            }
            catch (Exception e)
            {
                await logger.LogExceptionAsync(e);
            }

            if (lib != null)
            {
                await logger.LogAsync("Lib loaded");
                // Services must be registered before BuildContainer runs.
                lib.ConfigureServices(serviceContainer, appSettings);
                serviceContainer.BuildContainer();
            }
            else
                await logger.LogAsync("Unable to load lib");
        }

        /// <summary>
        /// Downloads the zip to a random file in the cache folder, then extracts it. The random
        /// query value between 0 and 99 varies the URL from call to call. A non-success status
        /// throws before any file is created, and a failed write deletes the partial file and
        /// rethrows.
        /// </summary>
        private static async Task DownloadLibAsync(string url)
        {
            await logger.LogAsync("Downloading lib ...");

            string tempFilePath = Path.Combine(FileSystem.CacheDirectory, $"{Path.GetRandomFileName()}.zip");

            using HttpClient client = new HttpClient();
            var rnd = new Random();
            using var response = await client.GetAsync($"{url}?v={rnd.Next(100)}");
            response.EnsureSuccessStatusCode();
            try
            {
                using (var fileStream = new FileStream(tempFilePath, FileMode.Create))
                    await response.Content.CopyToAsync(fileStream);
            }
            catch (Exception)
            {
                File.Delete(tempFilePath);
                throw;
            }
            await ExtractLibFile(tempFilePath);
            await logger.LogAsync("ExtractLibFile Ok");
        }

        private static Version GetAssemblyVersion(string filePath)
        {
            using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var peReader = new PEReader(fileStream);
            MetadataReader metadataReader = peReader.GetMetadataReader();
            AssemblyDefinition assemblyDefinition = metadataReader.GetAssemblyDefinition();
            return new Version(assemblyDefinition.Version.ToString(3));
        }

        /// <summary>
        /// Returns the loaded Assembly's version if there is one, otherwise the lib DLL's version
        /// raised to at least the app version. A missing file or a read error gives null.
        /// </summary>
        private static Version GetLibVersion()
        {
            if (Assembly != null)
                return Assembly.GetName().Version;

            Version version = null;
            var dllFilename = Path.Combine(libPath, "selvaRex.Mobile.Lib.dll");
            if (File.Exists(dllFilename))
                try
                {
                    version = GetAssemblyVersion(dllFilename);
                    if (version == null || new Version(VersionTracking.CurrentVersion) > version)
                        version = new Version(VersionTracking.CurrentVersion);
                }
                catch (Exception ex)
                {
                }

            return version;
        }
        private static string GetApiUrl(IAppSettings settings)
        {
            string result;
            if (settings.ApiServiceBaseURL.Contains("localhost"))
            {
                result = DeviceInfo.Platform == DevicePlatform.Android ? "http://10.0.2.2" : settings.ApiServiceBaseURL ?? "";
            }
            else
            {
                result = settings.ApiServiceBaseURL ?? "";
            }

            if (settings.ApiServicePort.HasValue)
                result += $":{settings.ApiServicePort}/";
            else
                result += "/";

            return result;
        }
        /// <summary>
        /// Returns a fixed local address on port 5003, using the emulator host alias on Android.
        /// </summary>
        private static string GetLocalApiUrl(IAppSettings settings)
        {
            return DeviceInfo.Platform == DevicePlatform.Android ? "http://10.0.2.2:5003/" : "localhost:5003/";
        }


        /// <summary>
        /// Reports the stored registration Id together with the app and library versions. It
        /// returns silently when no registration exists or it has no Id. Every error is swallowed,
        /// and the response is not checked.
        /// </summary>
        public static async Task NotifyUpdatedAsync(IAppSettings settings)
        {
            try
            {
                var json = Preferences.Get("registration", null);
                if (json == null)
                    return;

                var registration = JsonConvert.DeserializeObject<RegistrationInfo>(json);
                if (registration == null || !registration.Id.HasValue)
                    return;

                var request = new UpdateInfoRequest(registration.Id.Value, new Version(VersionTracking.CurrentVersion), GetLibVersion());

                var url = GetApiUrl(settings);
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri($"{url}api/update/");
                    client.DefaultRequestHeaders.Add("api-version", "1.0");
                    client.DefaultRequestHeaders.Add("x-api-key", settings.ApiKey);
                    await client.PostAsJsonAsync($"appupdated", request);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns Ok without contacting the server when there is no internet access. A store
        /// update takes priority over a library update. LibUpdated means new files are in lib, but
        /// they are not used until Load runs again.
        /// </summary>
        public static async Task<AppUpdateResult> CheckForUpdateAsync(IAppSettings settings)
        {
            Version version = GetAppVersion();

            if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
                return AppUpdateResult.Ok;

            await logger.LogAsync("Checking for update");
            try
            {
                // Guid.Empty is sent as the Id, so this check does not depend on registration.
                var request = new UpdateInfoRequest(Guid.Empty, new Version(VersionTracking.CurrentVersion), version);

                var url = GetApiUrl(settings);
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri($"{url}api/update/");
                    client.DefaultRequestHeaders.Add("api-version", "1.0");
                    client.DefaultRequestHeaders.Add("x-api-key", settings.ApiKey);
                    using HttpResponseMessage response = await client.PostAsJsonAsync($"checkupdate", request);
                    if (response.IsSuccessStatusCode)
                    {
                        UpdateInfoResponse result = await response.Content.ReadAsAsync<UpdateInfoResponse>();
                        if (result != null)
                        {
                            await logger.LogAsync($"new version {result.PluginsVersion}");

                            if (result.UpdateFromStoreRequired)
                            {
                                return AppUpdateResult.UpdateFromStoreRequired;
                            }

                            if (result.PluginsVersion > version)
                            {
                                // Every platform other than Android is mapped to "ios". For
                                // example, version 2.1.3 requests {base}/android/Lib_2.1.3.zip.
                                string OS = DeviceInfo.Platform == DevicePlatform.Android ? "android" : "ios";
                                await DownloadLibAsync($"{result.PluginsDownloadBaseUrl}/{OS}/Lib_{result.PluginsVersion.ToString(3)}.zip");
                                return AppUpdateResult.LibUpdated;
                            }

                        }
                    }

                    return AppUpdateResult.Ok;
                }
            }
            catch (Exception ex)
            {
                await logger.LogExceptionAsync(ex);
                // Error is returned only when no version was found; otherwise a failed check still
                // lets the app continue with Ok.
                if (version == null)
                    return AppUpdateResult.Error;
                return AppUpdateResult.Ok;
            }
        }

        /// <summary>
        /// Copies recursively and overwrites matching files, but never removes extra files from the
        /// destination, which is why callers clear it first.
        /// </summary>
        static void CopyDirectory(string sourceDir, string destinationDir)
        {
            if (!Directory.Exists(destinationDir))
            {
                Directory.CreateDirectory(destinationDir);
            }

            foreach (string file in Directory.GetFiles(sourceDir))
            {
                string fileName = Path.GetFileName(file);
                string destinationFile = Path.Combine(destinationDir, fileName);

                File.Copy(file, destinationFile, true);
            }

            foreach (string directory in Directory.GetDirectories(sourceDir))
            {
                string subDirectoryName = Path.GetFileName(directory);
                string destinationSubDirectory = Path.Combine(destinationDir, subDirectoryName);

                CopyDirectory(directory, destinationSubDirectory);
            }
        }

        /// <summary>
        /// Empties the directory but keeps it, creating it if missing, so callers can rely on it
        /// existing afterwards.
        /// </summary>
        static void ClearDirectory(string dir)
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
                return;
            }

            foreach (var file in Directory.GetFiles(dir))
            {
                File.Delete(file);
            }
            foreach (var directory in Directory.GetDirectories(dir))
            {
                Directory.Delete(directory, true);
            }
        }

        /// <summary>
        /// The presence of the main library DLL alone decides whether a folder counts as holding a
        /// library.
        /// </summary>
        static bool LibExists(string dir)
        {
            return File.Exists(Path.Combine(dir, "selvaRex.Mobile.Lib.dll"));
        }
        /// <summary>
        /// Runs the synchronous file work on another thread. A missing zip is ignored. On failure
        /// lib is restored from the backup, libtmp is cleared, and the exception is rethrown. On
        /// success libtmp keeps the previous library, so Load can fall back to it. The zip is
        /// deleted either way.
        /// </summary>
        private static async Task ExtractLibFile(string zipFilePath)
        {
            await Task.Factory.StartNew(() =>
            {
                if (!File.Exists(zipFilePath))
                    return;

                try
                {
                    if (!Directory.Exists(libPath))
                    {
                        Directory.CreateDirectory(libPath);
                    }

                    ClearDirectory(libtmpPath);
                    CopyDirectory(libPath, libtmpPath);

                    ClearDirectory(libPath);
                    // This ExtractToDirectory overload throws if a target file already exists, so
                    // lib was emptied just before.
                    ZipFile.ExtractToDirectory(zipFilePath, libPath);
                }
                catch (Exception ex)
                {
                    ClearDirectory(libPath);
                    CopyDirectory(libtmpPath, libPath);
                    ClearDirectory(libtmpPath);
                    throw;
                }
                finally
                {
                    if (File.Exists(zipFilePath))
                        File.Delete(zipFilePath);
                }
            });
        }
    }
}
