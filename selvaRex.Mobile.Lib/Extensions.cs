/*
 * Registers page and view-model pairs and opens pages in a Shell, wiring each view model through
 * reflection. It also bundles assorted helpers: school-year and week calendars, feature-to-page
 * and unread-count mappings, resource and colour lookups, JSON checking and streaming, an HTTP
 * token retry, message-header reading and display formatting. AddTransientPage or AddSingletonPage
 * must run first, filling the static page map that every ShowPage overload reads. ShowPage then
 * resolves both objects from the container, binds them, injects session and factories, pushes or
 * re-roots the page, and only then runs the view model's initialisation hooks. RunAddin prepares
 * localisation and the local database at startup.
 */
using ViewModelBase = Nexsoft.Mobile.Framework.MVVM.ViewModelBase;
using Syncfusion.Maui.Core.Localization;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Polly;

namespace selvaRex.Mobile.Lib;

public static class Extensions
{
    /// <summary>
    /// A composite format with one slot, {0}, which HTMLWebSource fills with body markup; the
    /// viewport meta sizes the page to the device width.
    /// </summary>
    private const string HtmlPage = "<!DOCTYPE html><html><head><meta name='viewport' content='width=device-width, initial-scale=1' /></head><body>{0}</body></html>";

    /// <summary>
    /// Maps page type to view-model type and is shared by all ShowPage overloads; registering the
    /// same page again overwrites its view-model type.
    /// </summary>
    private static Dictionary<Type, Type> registredPages = [];
    /// <summary>
    /// Read from LibImpl on every use rather than cached here, so ShowPage always sees LibImpl's
    /// current container.
    /// </summary>
    private static IServiceContainer ServiceContainer => LibImpl.ServiceContainer;

    /// <summary>
    /// Startup order: localisation first, then a one-time removal of any existing database file,
    /// then WAL mode and schema setup on the container's SQLite connection. The awaits use
    /// ConfigureAwait(false), so the code after them may continue off the UI thread.
    /// </summary>
    internal static async Task RunAddin(IServiceContainer serviceProvider)
    {
        LocalizationResourceManager.Initialize();

        LocalizationResourceAccessor.ResourceManager = Resources.AppResources.ResourceManager;

        LocalizationResourceAccessor.ResourceManager = Resources.AppResources.ResourceManager;

        var db = Path.Combine(FileSystem.AppDataDirectory, "data.db3");
        // DBFirstStart defaults to true, so the first launch that finds a file deletes it. Every
        // path below stores false, so the deletion happens at most once per preference store.
        if (File.Exists(db))
        {
            bool firstStart = Preferences.Get("DBFirstStart", true);
            if (firstStart)
            {
                try
                {
                    File.Delete(db);
                }
                catch (Exception)
                {
                    // A failed delete is swallowed after Debugger.Break, and the flag below is
                    // still cleared, so the file is kept and the delete is not retried.
                    Debugger.Break();
                }
                Preferences.Set("DBFirstStart", false);
            }
        }
        else
        {
            Preferences.Set("DBFirstStart", false);
        }

        SQLiteAsyncConnection database = (SQLiteAsyncConnection)serviceProvider.GetService<SQLiteAsyncConnection>();
        // WAL mode is switched on before DatabaseInitializer runs, so initialisation already works
        // in that journal mode.
        await database.EnableWriteAheadLoggingAsync().ConfigureAwait(false);
        await DatabaseInitializer.Initialize(database).ConfigureAwait(false);
    }

    /// <summary>
    /// Records the pair for ShowPage and registers both types as transient, so each ShowPage call
    /// gets a fresh page and a fresh view model.
    /// </summary>
    public static IServiceContainer AddTransientPage<TPage, TViewModel>(this IServiceContainer services) where TViewModel : AppViewModelBase where TPage : Page
    {
        registredPages[typeof(TPage)] = typeof(TViewModel);
        services.AddTransient<TViewModel>();
        services.AddTransient<TPage>();
        return services;
    }

    /// <summary>
    /// Singleton variant: ShowPage reuses one page and one view model. It still reassigns their
    /// links and reruns both initialisation hooks on every navigation, so those hooks must tolerate
    /// repeated calls.
    /// </summary>
    public static IServiceContainer AddSingletonPage<TPage, TViewModel>(this IServiceContainer services) where TViewModel : AppViewModelBase where TPage : Page
    {
        registredPages[typeof(TPage)] = typeof(TViewModel);
        services.AddSingleton<TViewModel>();
        services.AddSingleton<TPage>();
        return services;
    }

    /// <summary>
    /// Leaves page as the only entry above the stack's first entry, either by a plain push or by
    /// inserting it low in the stack and removing everything above it.
    /// </summary>
    private static async Task ShowToRoot(this Shell shell, Page page)
    {
        var root = shell.Navigation.NavigationStack.First();
        // The page is simply pushed only when the first entry is null and nothing else is on the
        // stack; off the UI thread, that push is posted to it.
        if (root == null && shell.Navigation.NavigationStack.Count <= 1)
        {
            if (MainThread.IsMainThread)
            {
                await shell.Navigation.PushAsync(page, true);
            }
            else
            {
                // Posted and not awaited: the caller's await completes before the push happens.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await shell.Navigation.PushAsync(page, true);
                });
            }
        }
        else
        {
            // Also posted without awaiting, so ShowPage may run the view model's initialisation
            // before the stack is rebuilt. Example: stack [root, A, B, C] becomes [root, P, A, B,
            // C] after the insert; indexes 4, 3 and 2 are then removed, leaving [root, P].
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var root = shell.Navigation.NavigationStack[1];
                shell.Navigation.InsertPageBefore(page, root);
                var stack = shell.Navigation.NavigationStack.ToArray();
                // Removes entries from the top down over a snapshot and stops above index 1, so
                // the first entry and the inserted page stay.
                for (int i = stack.Length - 1; i > 1; i--)
                {
                    shell.Navigation.RemovePage(stack[i]);
                }
            });
        }
    }

    /// <summary>
    /// Opens a page given its runtime type. The view model is bound, and its Page, Session,
    /// Services and Repositories are injected, before navigation. OnInitializedAsync and then
    /// OnInitialized run only after the page is pushed or re-rooted. The isInitialized field is set
    /// last, so an exception in either hook leaves it false while the page stays shown.
    /// </summary>
    public static async Task ShowPage(this Shell shell, Type tPage, bool clearNavigationHistory = false)
    {
        if (!registredPages.ContainsKey(tPage))
            throw new Exception($"{tPage.Name} not registred!");

        // The page comes from the container, not from the map; a registered type that the
        // container cannot build, or that is not a Page, fails here.
        if (ServiceContainer.GetService(tPage) is not Page page)
            throw new Exception($"Name cant be created!");

        Type tViewModel = registredPages[tPage];
        object viewModel = ServiceContainer.GetService(tViewModel);
        if (viewModel == null)
            throw new Exception($"{tViewModel.Name} cant be created!");

        page.BindingContext = viewModel;
        // Assigning Page through its setter hooks the page's Unloaded event to the view model's
        // OnUnloaded and detaches any earlier page.
        viewModel.SetPrivatePropertyValue("Page", page);
        // These names are looked up by reflection on the view model's runtime type; if one is
        // missing, SetPrivatePropertyValue throws ArgumentOutOfRangeException.
        if (viewModel is AppViewModelBase bw)
        {
            bw.SetPrivatePropertyValue("Session", ServiceContainer.GetService<Session>());
            bw.SetPrivatePropertyValue("Services", ServiceContainer.GetService<ServicesFactory>());
            bw.SetPrivatePropertyValue("Repositories", ServiceContainer.GetService<RepositoriesFactory>());
        }
        if (clearNavigationHistory)
        {
            await ShowToRoot(shell, page);
        }
        else
        {
            await shell.Navigation.PushAsync(page, true);
        }
        // The page is already visible while OnInitializedAsync runs; OnInitialized follows only
        // once that task completes.
        await ((ViewModelBase)viewModel).OnInitializedAsync();
        ((ViewModelBase)viewModel).OnInitialized();
        // The field, found by walking base types, is written directly, so no PropertyChanged is
        // raised for IsInitialized.
        viewModel.SetPrivateFieldValue("isInitialized", true);
    }

    /// <summary>
    /// Generic form of the Type overload, with the same order of steps; the page is resolved as
    /// TPage itself.
    /// </summary>
    public static async Task ShowPage<TPage>(this Shell shell, bool clearNavigationHistory = false) where TPage : Page
    {
        if (!registredPages.ContainsKey(typeof(TPage)))
            throw new Exception("TPage not registred!");

        if (ServiceContainer.GetService<TPage>() is not TPage page)
            throw new Exception($"TPage cant be created!");

        Type tViewModel = registredPages[typeof(TPage)];
        object viewModel = ServiceContainer.GetService(tViewModel);
        if (viewModel == null)
            throw new Exception($"{tViewModel.Name} cant be created!");

        page.BindingContext = viewModel;
        viewModel.SetPrivatePropertyValue("Page", page);
        if (viewModel is AppViewModelBase bw)
        {
            bw.SetPrivatePropertyValue("Session", ServiceContainer.GetService<Session>());
            bw.SetPrivatePropertyValue("Services", ServiceContainer.GetService<ServicesFactory>());
            bw.SetPrivatePropertyValue("Repositories", ServiceContainer.GetService<RepositoriesFactory>());
        }

        if (clearNavigationHistory)
        {
            await ShowToRoot(shell, page);
        }
        else
        {
            await shell.Navigation.PushAsync(page, true);
        }
        await ((ViewModelBase)viewModel).OnInitializedAsync();
        ((ViewModelBase)viewModel).OnInitialized();
        viewModel.SetPrivateFieldValue("isInitialized", true);
    }

    /// <summary>
    /// One-argument variant: a non-null param is stored in the view model's Param property.
    /// ApplyParameters runs before navigation whether or not param was given. With a singleton view
    /// model, passing null keeps the Param from the previous navigation.
    /// </summary>
    public static async Task ShowPage<TPage>(this Shell shell, object param, bool clearNavigationHistory = false) where TPage : Page
    {
        if (!registredPages.ContainsKey(typeof(TPage)))
            throw new Exception($"{nameof(TPage)} not registred!");

        if (ServiceContainer.GetService<TPage>() is not TPage page)
            throw new Exception($"{nameof(TPage)} cant be created!");

        Type tViewModel = registredPages[typeof(TPage)];
        // Resolving the view model as AppViewModelBase lets ApplyParameters and the hooks be
        // called without casts; any other type fails here with the "cant be created" exception.
        if (ServiceContainer.GetService(tViewModel) is not AppViewModelBase viewModel)
            throw new Exception($"{tViewModel.Name} cant be created!");

        page.BindingContext = viewModel;
        viewModel.SetPrivatePropertyValue("Page", page);
        if (viewModel is AppViewModelBase bw)
        {
            bw.SetPrivatePropertyValue("Session", ServiceContainer.GetService<Session>());
            bw.SetPrivatePropertyValue("Services", ServiceContainer.GetService<ServicesFactory>());
            bw.SetPrivatePropertyValue("Repositories", ServiceContainer.GetService<RepositoriesFactory>());
        }

        if (param is not null)
        {
            viewModel.SetPrivatePropertyValue("Param", param);
        }

        viewModel.ApplyParameters();

        if (clearNavigationHistory)
        {
            await ShowToRoot(shell, page);
        }
        else
        {
            await shell.Navigation.PushAsync(page, true);
        }
        await viewModel.OnInitializedAsync();
        viewModel.OnInitialized();
        viewModel.SetPrivateFieldValue("isInitialized", true);
    }

    public static async Task ShowPage<TPage>(this Shell shell, QueryParams @params, bool clearNavigationHistory = false) where TPage : Page
    {
        if (!registredPages.ContainsKey(typeof(TPage)))
            throw new Exception($"{nameof(TPage)} not registred!");

        if (ServiceContainer.GetService<TPage>() is not TPage page)
            throw new Exception($"{nameof(TPage)} cant be created!");

        Type tViewModel = registredPages[typeof(TPage)];
        if (ServiceContainer.GetService(tViewModel) is not AppViewModelBase viewModel)
            throw new Exception($"{tViewModel.Name} cant be created!");

        page.BindingContext = viewModel;
        if (viewModel is AppViewModelBase bw)
        {
            bw.SetPrivatePropertyValue("Session", ServiceContainer.GetService<Session>());
            bw.SetPrivatePropertyValue("Services", ServiceContainer.GetService<ServicesFactory>());
            bw.SetPrivatePropertyValue("Repositories", ServiceContainer.GetService<RepositoriesFactory>());
        }
        // Here Page is set after the factories are injected, the reverse of the other overloads;
        // both steps still come before navigation.
        viewModel.SetPrivatePropertyValue("Page", page);

        if (@params is not null)
        {
            // Read by reflection from the QueryParams field named "parameters"; if no such field
            // exists, GetPrivateFieldValue throws ArgumentOutOfRangeException.
            var @parameters = @params.GetPrivateFieldValue<Dictionary<string, object>>("parameters");
            if (@parameters is not null)
            {
                foreach (var p in @parameters)
                {
                    // Each key must name a property on the view model's runtime type, and each
                    // value must fit that property's type, or the reflective set throws.
                    viewModel.SetPrivatePropertyValue(p.Key, p.Value);
                }
            }
            viewModel.ApplyParameters();
        }

        if (clearNavigationHistory)
        {
            await ShowToRoot(shell, page);
        }
        else
        {
            await shell.Navigation.PushAsync(page, true);
        }
        await viewModel.OnInitializedAsync();
        viewModel.OnInitialized();
        viewModel.SetPrivateFieldValue("isInitialized", true);
    }


    /// <summary>
    /// Reads a property of any accessibility by name, from the runtime type only. A missing name,
    /// or a private property declared in a base class, throws ArgumentOutOfRangeException. The
    /// value is cast to T, which throws InvalidCastException on a mismatch.
    /// </summary>
    public static T GetPrivatePropertyValue<T>(this object obj, string propName)
    {
        if (obj == null) throw new ArgumentNullException("obj");
        var pi = obj.GetType().GetProperty(propName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (pi == null) throw new ArgumentOutOfRangeException("propName", string.Format("Property {0} was not found in Type {1}", propName, obj.GetType().FullName));
        return (T)pi.GetValue(obj, null);
    }

    /// <summary>
    /// Unlike the property reader, this climbs from the runtime type through each base type until a
    /// field of that name turns up, so private fields of base classes are reachable; the most
    /// derived match wins.
    /// </summary>
    public static T GetPrivateFieldValue<T>(this object obj, string propName)
    {
        if (obj == null) throw new ArgumentNullException("obj");
        Type t = obj.GetType();
        FieldInfo fi = null;
        while (fi == null && t != null)
        {
            fi = t.GetField(propName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            t = t.BaseType;
        }
        if (fi == null) throw new ArgumentOutOfRangeException("propName", string.Format("Field {0} was not found in Type {1}", propName, obj.GetType().FullName));
        return (T)fi.GetValue(obj);
    }

    /// <summary>
    /// Checks for the property on the runtime type, then sets it through InvokeMember with
    /// non-public binding, which lets ShowPage assign properties whose setters are not public.
    /// </summary>
    public static void SetPrivatePropertyValue<T>(this object obj, string propName, T val)
    {
        Type t = obj.GetType();
        if (t.GetProperty(propName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) == null)
            throw new ArgumentOutOfRangeException("propName", string.Format("Property {0} was not found in Type {1}", propName, obj.GetType().FullName));
        t.InvokeMember(propName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.SetProperty, null, obj, new object[] { val });
    }

    /// <summary>
    /// Uses the same base-type walk as GetPrivateFieldValue; FieldInfo.SetValue writes the field
    /// directly, bypassing any property logic or change notification.
    /// </summary>
    public static void SetPrivateFieldValue<T>(this object obj, string propName, T val)
    {
        if (obj == null) throw new ArgumentNullException("obj");
        Type t = obj.GetType();
        FieldInfo fi = null;
        while (fi == null && t != null)
        {
            fi = t.GetField(propName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            t = t.BaseType;
        }
        if (fi == null) throw new ArgumentOutOfRangeException("propName", string.Format("Field {0} was not found in Type {1}", propName, obj.GetType().FullName));
        fi.SetValue(obj, val);
    }

    /// <summary>
    /// Builds a Polly policy for one request. A 401 response triggers one token refresh through
    /// ITokenProvider and exactly one retry; any other status, or a second 401, is returned
    /// unchanged. Exceptions are not handled by this policy.
    /// </summary>
    public static IAsyncPolicy<HttpResponseMessage> GetTokenRefresher(IServiceProvider provider, HttpRequestMessage request)
    {
        return Policy
            .HandleResult<HttpResponseMessage>(response => response.StatusCode == HttpStatusCode.Unauthorized)
            .RetryAsync(1, onRetryAsync: async (_, _) =>
            {
                await provider.GetRequiredService<ITokenProvider>()
                              .RefreshTokenAsync();

                // Attaches a new, empty Polly Context to the request before it is resent.
                request.SetPolicyExecutionContext(new Context());
            });
    }

    /// <summary>
    /// The year here runs from August 1 to July 31. In months 9 to 12 it starts in the current
    /// year, and in months 1 to 8 in the previous one. Example: in month 3 of year Y, the start is
    /// August 1 of Y−1.
    /// </summary>
    public static DateTime StartOfYear()
    {
        return DateTime.Now.Month > 8 ? new DateTime(DateTime.Now.Year, 8, 1) : new DateTime(DateTime.Now.Year - 1, 8, 1);
    }

    /// <summary>
    /// The matching end: July 31 of the following year from month 9 on, otherwise July 31 of the
    /// current year.
    /// </summary>
    public static DateTime EndOfYear()
    {
        return DateTime.Now.Month > 8 ? new DateTime(DateTime.Now.Year + 1, 7, 31) : new DateTime(DateTime.Now.Year, 7, 31);
    }

    /// <summary>
    /// Returns the Sunday on or before dt, at midnight. diff equals the DayOfWeek number, 0 to 6: a
    /// Wednesday (3) goes back three days, and a Sunday (0) stays.
    /// </summary>
    public static DateTime StartOfWeek(this DateTime dt)
    {
        int diff = (7 + (dt.DayOfWeek - DayOfWeek.Sunday)) % 7;
        return dt.AddDays(-1 * diff).Date;
    }

    /// <summary>
    /// Returns Saturday of the same Sunday-based week at midnight, so any later time that Saturday
    /// compares as after the end.
    /// </summary>
    public static DateTime EndOfWeek(this DateTime dt)
    {
        return StartOfWeek(dt).AddDays(6);
    }

    /// <summary>
    /// Returns day 1 of dt's month; the time of day is dropped.
    /// </summary>
    public static DateTime StartOfMonth(this DateTime dt)
    {
        return new DateTime(dt.Year, dt.Month, 1);
    }

    /// <summary>
    /// Takes the first of the next month and subtracts one day, at midnight: February of a leap
    /// year gives the 29th.
    /// </summary>
    public static DateTime EndOfMonth(this DateTime dt)
    {
        var m = dt.StartOfMonth();
        m = m.AddMonths(1);
        return m.AddDays(-1);
    }

    /// <summary>
    /// Numbers the weeks of the current school year. StartOfWeek of September 1 always lands on a
    /// Sunday, which is then moved to the next Monday. So week 1 runs Monday to Saturday and every
    /// later week Sunday to Saturday, with the last one cut at July 31. Only the year of dateStart
    /// is used.
    /// </summary>
    public static IEnumerable<WeekModel> GetWeeks()
    {
        var list = new List<WeekModel>();
        var dateEnd = EndOfYear();
        var dateStart = StartOfYear();

        var date = new DateTime(dateStart.Year, 9, 1).StartOfWeek();
        if (date.DayOfWeek == DayOfWeek.Sunday)
            date = date.AddDays(1);
        if (date.DayOfWeek == DayOfWeek.Saturday)
            date = date.AddDays(2);

        int n = 0;
        while (date <= dateEnd)
        {
            var end = date.EndOfWeek();
            // end < dateEnd keeps the final week inside the range; n numbers the weeks from 1.
            list.Add(new WeekModel(date, end < dateEnd ? end : dateEnd, ++n));
            date = end.AddDays(1);
        }
        return list;
    }

    /// <summary>
    /// Gives a relative label for a past moment. The same day gives the time as HH:mm; fewer than 8
    /// whole days ago gives the weekday name in the current culture; anything older, or in the
    /// future, gives the short date. Example: three days ago at 10:00 gives the weekday name.
    /// </summary>
    public static string ToStr(this DateTime dt)
    {
        var d = DateTime.Now - dt;
        if (d.TotalSeconds >= 0)
        {
            if (dt.Date == DateTime.Now.Date)
                return dt.ToString("HH:mm");
            if (d.Days <= 7)
                return dt.ToString("dddd");
        }
        return dt.ToShortDateString();
    }

    public static string ToStr(this DateTime? dt)
    {
        return dt?.ToStr() ?? string.Empty;
    }

    /// <summary>
    /// French yes/no text for display.
    /// </summary>
    public static string Text(this bool value)
    {
        return value ? "Oui" : "Non";
    }

    /// <summary>
    /// Copies a stream's bytes into an array. A seekable stream is read from position 0 and
    /// restored to its old position afterwards; a non-seekable one is read from where it stands.
    /// null gives an empty array, never null.
    /// </summary>
    public static byte[]? ReadToEnd(this Stream? stream)
    {
        if (stream == null)
        {
            return [];
        }

        long originalPosition = 0;

        if (stream.CanSeek)
        {
            originalPosition = stream.Position;
            stream.Position = 0;
        }

        try
        {
            byte[] readBuffer = new byte[4096];

            int totalBytesRead = 0;
            int bytesRead;

            // Reads into the unused tail of the buffer. When the buffer fills, one byte is probed:
            // if more data exists, the buffer doubles (4096 to 8192) and keeps the probed byte.
            // Otherwise the next Read asks for zero bytes, gets 0, and ends the loop.
            while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
            {
                totalBytesRead += bytesRead;

                if (totalBytesRead == readBuffer.Length)
                {
                    int nextByte = stream.ReadByte();
                    if (nextByte != -1)
                    {
                        byte[] temp = new byte[readBuffer.Length * 2];
                        Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                        Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                        readBuffer = temp;
                        totalBytesRead++;
                    }
                }
            }

            byte[] buffer = readBuffer;
            // The result is trimmed to the exact length; a stream of exactly 4096 bytes returns
            // the working buffer itself without copying.
            if (readBuffer.Length != totalBytesRead)
            {
                buffer = new byte[totalBytesRead];
                Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
            }
            return buffer;
        }
        finally
        {
            if (stream.CanSeek)
            {
                stream.Position = originalPosition;
            }
        }
    }

    /// <summary>
    /// There are ICollection and IEnumerable overloads for both the empty and the non-empty test.
    /// Strings go through the IEnumerable form, as in ValidFileName. Any() may begin enumerating a
    /// lazy sequence.
    /// </summary>
    public static bool IsNullOrEmpty<TSource>(this ICollection<TSource>? list)
    {
        return list is null || !list.Any();
    }

    public static bool IsNullOrEmpty<TSource>(this IEnumerable<TSource>? list)
    {
        return list is null || !list.Any();
    }

    public static bool IsNotNullOrEmpty<TSource>(this ICollection<TSource>? list)
    {
        return list is not null && list.Any();
    }

    public static bool IsNotNullOrEmpty<TSource>(this IEnumerable<TSource>? list)
    {
        return list is not null && list.Any();
    }

    /// <summary>
    /// Groups features for display; any unlisted feature, such as PhotoAlbum, Canteen or Transport,
    /// falls into Other.
    /// </summary>
    public static FeatureCategoryEnum Category(this FeatureEnum feature)
    {
        return feature switch
        {
            FeatureEnum.EDT => FeatureCategoryEnum.Events,
            FeatureEnum.Agenda => FeatureCategoryEnum.Events,

            FeatureEnum.Attendance => FeatureCategoryEnum.Pedagogy,
            FeatureEnum.Notices => FeatureCategoryEnum.Pedagogy,
            FeatureEnum.Schoolbag => FeatureCategoryEnum.Pedagogy,
            FeatureEnum.Textbook => FeatureCategoryEnum.Pedagogy,
            FeatureEnum.Notes => FeatureCategoryEnum.Pedagogy,
            FeatureEnum.Transcripts => FeatureCategoryEnum.Pedagogy,

            FeatureEnum.Messages => FeatureCategoryEnum.Communication,
            FeatureEnum.Circulars => FeatureCategoryEnum.Communication,
            FeatureEnum.Meet => FeatureCategoryEnum.Communication,

            FeatureEnum.Payment => FeatureCategoryEnum.Finance,
            FeatureEnum.PaymentOnline => FeatureCategoryEnum.Finance,

            FeatureEnum.Profile => FeatureCategoryEnum.Info,
            FeatureEnum.Childern => FeatureCategoryEnum.Info,
            FeatureEnum.Teachers => FeatureCategoryEnum.Info,
            _ => FeatureCategoryEnum.Other,
        };
    }

    /// <summary>
    /// Groups features by category, keeping each group in ascending Order; null or empty input
    /// gives an empty dictionary. Features share a list only when FeatureCategory.Get returns equal
    /// keys for them.
    /// </summary>
    public static Dictionary<FeatureCategory, List<UserFeature>> GetCategories(this IEnumerable<UserFeature>? features)
    {
        var dic = new Dictionary<FeatureCategory, List<UserFeature>>();
        if (features.IsNotNullOrEmpty())
        {
            foreach (var feature in features.OrderBy(x => x.Order))
            {
                var cat = FeatureCategory.Get(feature.Enum.Category());
                if (dic.ContainsKey(cat))
                    dic[cat].Add(feature);
                else
                    dic.Add(cat, new List<UserFeature> { feature });
            }
        }
        return dic;
    }

    /// <summary>
    /// null or empty names become "X". Otherwise each character the current platform forbids in
    /// file names becomes '_', so the result depends on the platform. Example: where '/' and ':'
    /// are invalid, "a/b:c" becomes "a_b_c".
    /// </summary>
    public static string ValidFileName(this string filename)
    {
        if (filename.IsNullOrEmpty())
            return "X";
        var invalidChars = Path.GetInvalidFileNameChars();
        foreach (char invalidChar in invalidChars)
        {
            filename = filename.Replace(invalidChar, '_');
        }
        return filename;
    }

    /// <summary>
    /// The factory opens a new MemoryStream over the same array on each call, so the image can be
    /// loaded more than once; null or empty input gives null.
    /// </summary>
    public static ImageSource ToImage(this byte[]? arrayBytes)
    {
        if (arrayBytes.IsNullOrEmpty())
            return null;
        try
        {
            return ImageSource.FromStream(() => new MemoryStream(arrayBytes));
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Only Meet counts as a link; GetLink supplies its address.
    /// </summary>
    public static bool IsLink(this FeatureEnum feature)
    {
        return feature switch
        {
            FeatureEnum.Meet => true,
            _ => false,
        };
    }

    /// <summary>
    /// Only Meet has a link, read from the parameter store under "VirtualClassroomUrl"; every other
    /// feature returns null without touching repo.
    /// </summary>
    public static async Task<string> GetLink(this FeatureEnum feature, ParamsRepository repo)
    {
        return feature switch
        {
            FeatureEnum.Meet => await repo.Get<string>("VirtualClassroomUrl"),
            _ => null,
        };
    }

    /// <summary>
    /// A null feature gives null; otherwise this defers to the non-nullable overload.
    /// </summary>
    public static FeaturePage? Page(this FeatureEnum? feature)
    {
        if (!feature.HasValue)
            return null;
        return Page(feature.Value);
    }

    /// <summary>
    /// Builds a fresh FeaturePage on each call. Messages, Circulars, Notices and Textbook are
    /// marked as root and list related pages by name and type; the others carry only their own
    /// page. Features without a page give null.
    /// </summary>
    public static FeaturePage? Page(this FeatureEnum feature)
    {
        return feature switch
        {
            FeatureEnum.Profile => FeaturePage.New(nameof(AccountPage), typeof(AccountPage)).Insatnce,
            FeatureEnum.Childern => FeaturePage.New(nameof(ChildrenPage), typeof(ChildrenPage)).Insatnce,
            FeatureEnum.Teachers => FeaturePage.New(nameof(TeachersPage), typeof(TeachersPage)).Insatnce,
            FeatureEnum.EDT => FeaturePage.New(nameof(EDTPage), typeof(EDTPage)).Insatnce,
            FeatureEnum.Attendance => FeaturePage.New(nameof(AttendancePage), typeof(AttendancePage)).Insatnce,
            FeatureEnum.Messages => FeaturePage.New(nameof(MessagesPage), typeof(MessagesPage))
                  .IsRoot()
                  .AddRelated(nameof(ShowMessagePage), typeof(ShowMessagePage))
                  .AddRelated(nameof(ShowOutboxMessagePage), typeof(ShowOutboxMessagePage))
                  .AddRelated(nameof(NewMessagePage), typeof(NewMessagePage))
                  .Insatnce,
            FeatureEnum.Circulars => FeaturePage.New(nameof(CircularsPage), typeof(CircularsPage))
                  .IsRoot()
                  .AddRelated(nameof(ShowCircularPage), typeof(ShowCircularPage))
                  .Insatnce,
            FeatureEnum.Notices => FeaturePage.New(nameof(NoticesPage), typeof(NoticesPage))
                  .IsRoot()
                  .AddRelated(nameof(ShowNoticePage), typeof(ShowNoticePage))
                  .Insatnce,
            FeatureEnum.Agenda => FeaturePage.New(nameof(AgendaPage), typeof(AgendaPage)).Insatnce,
            FeatureEnum.Schoolbag => FeaturePage.New(nameof(SchoolbagPage), typeof(SchoolbagPage)).Insatnce,
            FeatureEnum.Textbook => FeaturePage.New(nameof(TextbookPage), typeof(TextbookPage))
                  .IsRoot()
                  .AddRelated(nameof(ShowTextbookPage), typeof(ShowTextbookPage))
                  .Insatnce,
            FeatureEnum.Notes => FeaturePage.New(nameof(NotesPage), typeof(NotesPage)).Insatnce,
            FeatureEnum.Transcripts => FeaturePage.New(nameof(TranscriptsPage), typeof(TranscriptsPage)).Insatnce,
            FeatureEnum.Payment => FeaturePage.New(nameof(PaymentPage), typeof(PaymentPage)).Insatnce,
            FeatureEnum.PaymentOnline => FeaturePage.New(nameof(PaymentOnlinePage), typeof(PaymentOnlinePage)).Insatnce,
            FeatureEnum.PhotoAlbum => FeaturePage.New(nameof(GalleryPage), typeof(GalleryPage)).Insatnce,
            FeatureEnum.Canteen => FeaturePage.New(nameof(CanteenPage), typeof(CanteenPage)).Insatnce,
            FeatureEnum.Transport => FeaturePage.New(nameof(TransportPage), typeof(TransportPage)).Insatnce,
            FeatureEnum.Meet => FeaturePage.New(nameof(MeetPage), typeof(MeetPage)).Insatnce,
            _ => null,
        };
    }

    /// <summary>
    /// Searches only the merged dictionaries, in order, not app.Resources' own entries. The first
    /// dictionary holding the key decides, and a value of another type yields null without
    /// searching further. GetColor and GetSolidColorBrush below follow the same rule.
    /// </summary>
    public static Style? GetStyle(this Application app, string targetKey)
    {
        foreach (var item in app.Resources.MergedDictionaries)
        {
            if (item.TryGetValue(targetKey, out object? value))
            {
                return value is Style s ? s : null;
            }
        }
        return null;
    }

    public static Color? GetColor(this Application app, string targetKey)
    {
        foreach (var item in app.Resources.MergedDictionaries)
        {
            if (item.TryGetValue(targetKey, out object? value))
            {
                return value is Color s ? s : null;
            }
        }
        return null;
    }

    public static SolidColorBrush? GetSolidColorBrush(this Application app, string targetKey)
    {
        foreach (var item in app.Resources.MergedDictionaries)
        {
            if (item.TryGetValue(targetKey, out object? value))
            {
                return value is SolidColorBrush s ? s : null;
            }
        }
        return null;
    }

    public static Brush GetBrush(this string color, Brush @default)
    {
        if (string.IsNullOrEmpty(color))
            return @default;
        return Microsoft.Maui.Graphics.Color.TryParse(color, out var c) ? c : @default;
    }

    public static Color GetColor(this string color, Color @default)
    {
        if (string.IsNullOrEmpty(color))
            return @default;
        return Microsoft.Maui.Graphics.Color.TryParse(color, out var c) ? c : @default;
    }

    /// <summary>
    /// Outbox and Inbox both map to Messages, and Absences and Retards both map to Attendance;
    /// unlisted types give null.
    /// </summary>
    public static FeatureEnum? GetFeature(this MessageType type)
    {
        return type switch
        {
            MessageType.Absences => FeatureEnum.Attendance,
            MessageType.Retards => FeatureEnum.Attendance,
            MessageType.Outbox => FeatureEnum.Messages,
            MessageType.Inbox => FeatureEnum.Messages,
            MessageType.Notes => FeatureEnum.Notes,
            MessageType.Bulletins => FeatureEnum.Transcripts,
            MessageType.Agenda => FeatureEnum.Agenda,
            MessageType.Canteen => FeatureEnum.Canteen,
            MessageType.Transport => FeatureEnum.Transport,
            MessageType.EDT => FeatureEnum.EDT,
            MessageType.Textbook => FeatureEnum.Textbook,
            MessageType.Schoolbag => FeatureEnum.Schoolbag,
            MessageType.Circulars => FeatureEnum.Circulars,
            MessageType.Notices => FeatureEnum.Notices,
            MessageType.Payment => FeatureEnum.Payment,
            MessageType.PhotoAlbum => FeatureEnum.PhotoAlbum,
            MessageType.Meet => FeatureEnum.Meet,
            _ => null,
        };
    }

    /// <summary>
    /// Counts unread items for one feature and one key, sub. Attendance adds Absences and Retards,
    /// Messages counts Inbox only, other listed features use their own type, and unlisted ones such
    /// as Meet or Profile give 0. Example: Absences holding {sub: 2} and no Retards entry gives 2.
    /// </summary>
    public static int GetMessageTypeUnreadCount(
       this FeatureEnum feature,
       Dictionary<MessageType, Dictionary<Guid, int>> unreads,
       Guid sub)
    {
        int count = 0;
        switch (feature)
        {
            case FeatureEnum.Attendance:
                count = GetMessageTypeUnreadCount(MessageType.Absences, MessageType.Retards, unreads, sub);
                break;

            case FeatureEnum.Messages:
                count = GetMessageTypeUnreadCount(MessageType.Inbox, unreads, sub);
                break;

            case FeatureEnum.Notes:
                count = GetMessageTypeUnreadCount(MessageType.Notes, unreads, sub);
                break;

            case FeatureEnum.Transcripts:
                count = GetMessageTypeUnreadCount(MessageType.Bulletins, unreads, sub);
                break;

            case FeatureEnum.Agenda:
                count = GetMessageTypeUnreadCount(MessageType.Agenda, unreads, sub);
                break;

            case FeatureEnum.Canteen:
                count = GetMessageTypeUnreadCount(MessageType.Canteen, unreads, sub);
                break;

            case FeatureEnum.Transport:
                count = GetMessageTypeUnreadCount(MessageType.Transport, unreads, sub);
                break;

            case FeatureEnum.EDT:
                count = GetMessageTypeUnreadCount(MessageType.EDT, unreads, sub);
                break;

            case FeatureEnum.Textbook:
                count = GetMessageTypeUnreadCount(MessageType.Textbook, unreads, sub);
                break;

            case FeatureEnum.Schoolbag:
                count = GetMessageTypeUnreadCount(MessageType.Schoolbag, unreads, sub);
                break;

            case FeatureEnum.Circulars:
                count = GetMessageTypeUnreadCount(MessageType.Circulars, unreads, sub);
                break;

            case FeatureEnum.Notices:
                count = GetMessageTypeUnreadCount(MessageType.Notices, unreads, sub);
                break;

            case FeatureEnum.Payment:
                count = GetMessageTypeUnreadCount(MessageType.Payment, unreads, sub);
                break;

            case FeatureEnum.PhotoAlbum:
                count = GetMessageTypeUnreadCount(MessageType.PhotoAlbum, unreads, sub);
                break;
        }

        return count;
    }

    /// <summary>
    /// A missing type or a missing sub gives 0.
    /// </summary>
    private static int GetMessageTypeUnreadCount(
        MessageType type,
        Dictionary<MessageType, Dictionary<Guid, int>> unreads,
        Guid sub)
    {
        if (unreads.TryGetValue(type, out var inbox))
        {
            if (inbox.TryGetValue(sub, out var count))
            {
                return count;
            }
        }
        return 0;
    }

    private static int GetMessageTypeUnreadCount(
        MessageType type1,
        MessageType type2,
        Dictionary<MessageType, Dictionary<Guid, int>> unreads,
        Guid sub)
    {
        int c1 = 0;
        int c2 = 0;
        if (unreads.TryGetValue(type1, out var a))
        {
            // TryGetValue leaves c1 or c2 at 0 on a miss, so either type may be absent.
            a.TryGetValue(sub, out c1);
        }
        if (unreads.TryGetValue(type2, out var b))
        {
            b.TryGetValue(sub, out c2);
        }
        return c1 + c2;
    }

    /// <summary>
    /// Writes the string with StreamWriter's default UTF-8 encoding and rewinds to 0 so the caller
    /// reads from the start. The writer is flushed but not disposed, because disposing it would
    /// close the returned stream.
    /// </summary>
    public static Stream ToStream(this string str)
    {
        var stream = new MemoryStream();
        var writer = new StreamWriter(stream);
        writer.Write(str);
        writer.Flush();
        stream.Position = 0;
        return stream;
    }

    /// <summary>
    /// Wraps one image in a single-page PDF, drawn at the top-left corner with no size given; null
    /// or empty input gives null. Close(true) releases the document after saving, and the saved
    /// bytes are then copied out.
    /// </summary>
    public static byte[]? ImageToPdf(this byte[] imageBytes)
    {
        if (imageBytes is null || !imageBytes.Any())
            return null;

        using Stream imageStream = new MemoryStream(imageBytes);
        var pdfDocument = new PdfDocument();
        // Add a new page to the PDF document.
        var graphics = pdfDocument.Pages.Add().Graphics;
        PdfBitmap pdfImage = new PdfBitmap(imageStream);
        // Draw the image
        graphics.DrawImage(pdfImage, 0, 0);
        // Save the document.
        var doc = new MemoryStream();
        pdfDocument.Save(doc);
        doc.Position = 0;
        pdfDocument.Close(true);
        return doc.ToArray();
    }

    /// <summary>
    /// Reads a message header as T. A null properties object, a missing header or a null value
    /// gives default. Byte arrays are decoded as UTF-8 and converted with the invariant type
    /// converter: the bytes of "3" with T int give 3, and an empty string gives default. Any other
    /// value is cast straight to T, so it must already have that type.
    /// </summary>
    public static T? GetPropertyValue<T>(this RabbitMQ.Client.IBasicProperties properties, string propertyName)
    {
        if (properties is null)
            return default;
        if (!properties.Headers.ContainsKey(propertyName))
            return default;
        var str = properties.Headers[propertyName];
        if (str is null)
            return default;
        if (str.GetType() == typeof(byte[]))
        {
            var s = Encoding.UTF8.GetString((byte[])str);
            if (string.IsNullOrEmpty(s))
                return default;
            return (T?)Nexsoft.Core.Utilities.Converter.Convert(s, typeof(T));
        }
        return (T?)str;
    }

    /// <summary>
    /// Matches the MIME type exactly and case-sensitively. PDF gets one glyph and the listed image
    /// types another, while text, Word and every unknown type share a third.
    /// </summary>
    public static string GetDocumentIconFromContentType(this string contentType)
    {
        return contentType switch
        {
            "application/pdf" => "\uE832",
            "image/bmp" => "\uE831",
            "image/gif" => "\uE831",
            "image/png" => "\uE831",
            "image/jpeg" => "\uE831",
            "image/tiff" => "\uE831",
            "image/webp" => "\uE831",
            "text/plain" => "\uE833",
            "application/msword" => "\uE833",
            "application/vnd.openxmlformats-officedocument.wordprocessingml.document" => "\uE833",
            _ => "\uE833",
        };
    }

    /// <summary>
    /// Removes target attributes with double-quoted, single-quoted or bare values. Example: &lt;a
    /// href="x" target="_blank"&gt; becomes &lt;a href="x" &gt;. The match is case-sensitive, so
    /// TARGET= is kept; null returns null.
    /// </summary>
    public static string RemoveTargetAttribute(this string htmlContent)
    {
        if (htmlContent == null)
        {
            return null;
        }
        string pattern = @"target\s*=\s*(""[^""]*""|'[^']*'|[^""'\s>]+)";
        string result = Regex.Replace(htmlContent, pattern, "");
        return result;
    }

    /// <summary>
    /// Decides whether HTML shows any text. Blank input gives false. A parse failure, or a document
    /// with no /html/body node, counts as content. Otherwise only the body's text counts, so
    /// &lt;body&gt;&lt;img src='a'/&gt;&lt;/body&gt; gives false.
    /// </summary>
    public static bool HtmlHasContent(this string html)
    {
        if (string.IsNullOrWhiteSpace(html))
            return false;

        HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
        try
        {
            doc.LoadHtml(html);
        }
        catch
        {
            return true; // Si le HTML est invalide, considérez qu'il a du contenu
        }

        var textNode = doc.DocumentNode.SelectSingleNode("/html/body");
        if (textNode is null)
            return true;
        else
            return !string.IsNullOrWhiteSpace(textNode.InnerText); // Vérifie si le texte n'est pas vide
    }

    public enum Brightness
    {
        Normal,
        Light,
        Dark
    }

    /// <summary>
    /// Derives a colour repeatably from value: value×100 seeds Random (an int's hash is the int
    /// itself), so the same value gives the same colour on each call. Light keeps each channel in
    /// 220–255, Dark in 0–99 and Normal in 0–255. Example: value 3 seeds 300.
    /// </summary>
    public static Color GetBackgroundColor(this int value, Extensions.Brightness brightness)
    {
        value *= 100;
        Random hr = new(value.GetHashCode());
        int r = 0, g = 0, b = 0;

        switch (brightness)
        {
            case Extensions.Brightness.Normal:
                r = hr.Next(0, 256);
                g = hr.Next(0, 256);
                b = hr.Next(0, 256);
                break;

            case Extensions.Brightness.Light:
                r = hr.Next(220, 256);
                g = hr.Next(220, 256);
                b = hr.Next(220, 256);
                break;

            case Extensions.Brightness.Dark:
                r = hr.Next(0, 100);
                g = hr.Next(0, 100);
                b = hr.Next(0, 100);
                break;
        }

        return Color.FromRgb(r, g, b);
    }

    public static Color GetTextColor(this int value)
    {
        value = value * value * 123;
        Random hr = new Random(value.GetHashCode());
        // Seeds Random with value²×123. Next(-16777216, 0) is negative, so X6 prints eight hex
        // digits starting with FF, giving an opaque ARGB colour. Colour channels run from 0 to 1,
        // so brightness below spans 0 to about 3.92, and 1.7 is roughly 43% luminance. At or below
        // that, each channel is halved.
        var color = Microsoft.Maui.Graphics.Color.FromArgb($"#{hr.Next(-16777216, 0):X6}");

        // Compute the brightness of the color
        double brightness = (0.299 * color.Red + 0.587 * color.Green + 0.114 * color.Blue) / 255 * 1000;

        // If the brightness is low, darken the color
        if (brightness <= 1.7)
        {
            color = Microsoft.Maui.Graphics.Color.FromRgb((color.Red / 100f) * 50,
                                                          (color.Green / 100f) * 50,
                                                          (color.Blue / 100f) * 50);
        }

        return color;
    }

    private static int AdjustComponentColor(int component, bool darkMode)
    {
        int adjustedValue = darkMode ? 255 - component : component; // Inverser pour le mode sombre
        return Math.Min(255, Math.Max(0, adjustedValue)); // Clamp entre 0 et 255
    }

    public static Color ForegroundColor(this Color backgroundColor)
    {
        // Picks black text when weighted luminance, on the same 0–3.92 scale, reaches 1.7, and
        // white otherwise. Example: pure white scores 3.92 and gets black; pure blue scores about
        // 0.45 and gets white.
        double brightness = (0.299 * backgroundColor.Red + 0.587 * backgroundColor.Green + 0.114 * backgroundColor.Blue) / 255 * 1000;

        return brightness >= 1.7 ? Microsoft.Maui.Graphics.Colors.Black : Microsoft.Maui.Graphics.Colors.White;
    }

    public static string HashPassword(this string password)
    {
        // Computes HMAC-SHA1 over the UTF-16 bytes of the password with a constant key, then
        // Base64-encodes it: the 20-byte digest becomes 28 characters, and the same password
        // always gives the same string.
        var hmacsha1 = new System.Security.Cryptography.HMACSHA1();
        hmacsha1.Key = System.Text.Encoding.UTF8.GetBytes("PASSWORD_HASH_KEY_PLACEHOLDER");
        return Convert.ToBase64String(hmacsha1.ComputeHash(System.Text.Encoding.Unicode.GetBytes(password)));
    }

    public static string SerializeObject<T>(this T obj) where T : class
    {
        try
        {
            // Serialises with invariant culture, skips reference loops and allows depth up to 10.
            // The Error handler marks each serialisation error as handled, so a failing member is
            // skipped rather than aborting; anything still thrown gives an empty string.
            JsonSerializerSettings settings = new()
            {
                Culture = CultureInfo.InvariantCulture,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                MaxDepth = 10,
                Error = delegate (object? sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
                {
                    args.ErrorContext.Handled = true;
                }
            };
            return JsonConvert.SerializeObject(obj, settings);
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// null gives null; otherwise the result is SerializeObject's JSON as UTF-8, which is an empty
    /// array when serialisation threw.
    /// </summary>
    public static byte[]? ToMessageBody(this object item)
    {
        if (item is null)
            return null;

        string json = item.SerializeObject();
        return Encoding.UTF8.GetBytes(json);
    }

    public static string GetAppointmentStatus(this int? status)
    {
        if (status.HasValue)
            return status.Value.GetAppointmentStatus();
        return string.Empty;
    }

    /// <summary>
    /// Codes 0 to 5 map to French appointment labels; any other code, like null in the overload
    /// above, gives an empty string.
    /// </summary>
    public static string GetAppointmentStatus(this int status)
    {
        return status switch
        {
            0 => "En attente de traitement",
            1 => "Rendez-vous confirmé",
            2 => "Rendez-vous refusé",
            3 => "Demande de report",
            4 => "Rendez-vous annulé",
            5 => "Clôturé",
            _ => string.Empty,
        };
    }

    public static string GetDocumentRequestStatus(this int? status)
    {
        if (status.HasValue)
            return status.Value.GetDocumentRequestStatus();
        return string.Empty;
    }

    /// <summary>
    /// Same scheme for document requests: codes 0 to 5 give French labels, and anything else gives
    /// an empty string.
    /// </summary>
    public static string GetDocumentRequestStatus(this int status)
    {
        return status switch
        {
            0 => "En attente de traitement",
            1 => "Demande réceptionnée",
            2 => "Demande refusée",
            3 => "Prêt à récupérer",
            4 => "Récupérer",
            5 => "Clôturé",
            _ => string.Empty,
        };
    }

    public static string GetReregistrationStatus(this int? status)
    {
        if (status.HasValue)
            return status.Value.GetReregistrationStatus();
        return string.Empty;
    }

    /// <summary>
    /// Only codes 0 to 2 exist for re-registration; other codes give an empty string.
    /// </summary>
    public static string GetReregistrationStatus(this int status)
    {
        return status switch
        {
            0 => "En attente de confirmation",
            1 => "Confirmé",
            2 => "Clôturé",
            _ => string.Empty,
        };
    }

    /// <summary>
    /// Returns the index of the first control character that is not whitespace, such as NUL; tabs
    /// and newlines are passed over. Returns -1 if there is none.
    /// </summary>
    private static int IndexOfNoPrintableChar(this string value)
    {
        for (int i = 0; i < value.Length; i++)
        {
            if (char.IsControl(value[i]) && !char.IsWhiteSpace(value[i]))
                return i;
        }
        return -1;
    }

    private static string JsonFixed(this string value)
    {
        int nIndentOpen = 0, nBraceOpen = 0, nIndentClose = 0;
        for (int i = 0; i < value.Length; i++)
        {
            if (value[i] == '[')
                nIndentOpen++;
            else if (value[i] == '{')
                nBraceOpen++;
            else if (value[i] == ']')
            {
                nIndentOpen--;
                if (nIndentOpen == 0)
                {
                    nIndentClose = i + 1;
                }
                break;
            }
            else if (value[i] == '}')
            {
                nBraceOpen--;
                if (nBraceOpen == 0 && nIndentOpen == 0)
                {
                    if (i != value.Length - 1)
                        Debugger.Break();
                    nIndentClose = i + 1;
                    break;
                }
            }
        }
        if (nBraceOpen == 1)
        {
            int p = value.LastIndexOf(',');
            if (p > -1)
            {
                value = value.Substring(0, p) + "}";
                nIndentClose = p + 1;
                nBraceOpen = 0;
            }
        }
        if (nIndentClose > 0 && nBraceOpen == 0 && nIndentOpen == 0)
        {
            return value.Substring(0, nIndentClose);
        }
        return value;
    }

    /// <summary>
    /// Checks loosely that text holds a JSON object or array. The text is trimmed, cut at the first
    /// non-whitespace control character, and must then start with { or [ and parse as a JToken.
    /// Example: {"a":1} followed by a NUL and junk is valid; a bare 5 or "x" is not.
    /// </summary>
    public static bool JsonValid(this string json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return false;
        string s = json.Trim();
        var p = s.IndexOfNoPrintableChar();
        if (p >= 0)
            s = s.Substring(0, p);
        if (s.StartsWith("{") || s.StartsWith("["))
        {
            try
            {
                var obj = Newtonsoft.Json.Linq.JToken.Parse(s);
                return true;
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                return false;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Asynchronously deserializes the JSON structure contained by the specified
    /// <see cref="T:System.IO.Stream"/>
    /// into an instance of the specified type.
    /// </summary>
    /// <param name="serializer">The <see cref="JsonSerializer"/> to use for deserialization.</param>
    /// <param name="stream">The <see cref="System.IO.Stream"/> that contains
    ///     the JSON structure to deserialize.</param>
    /// <param name="cancellationToken">The task cancellation token.</param>
    /// <typeparam name="T">The <see cref="Type"/> of the object to be deserialized.
    /// If the JSON structure contains a list, then this should be a list type, such
    /// as <see cref="List{T}"/>.</typeparam>
    /// <returns></returns>
    public static Task<T?> DeserializeAsync<T>(this JsonSerializer serializer, Stream stream, CancellationToken cancellationToken = default)
    {
        // Deserialises synchronously on a thread-pool thread; disposing the readers also closes
        // the caller's stream.
        return Task.Run(() =>
        {
            using var reader = new StreamReader(stream);
            using var jsonReader = new JsonTextReader(reader);
            return serializer.Deserialize<T>(jsonReader);
        });
    }

    /// <summary>
    /// Asynchronously deserializes the JSON structure contained by the specified
    /// <see cref="Stream"/>
    /// into an instance of the specified type.
    /// </summary>
    /// <param name="serializer">The <see cref="JsonSerializer"/> to use for deserialization.</param>
    /// <param name="stream">The <see cref="Stream"/> that contains
    ///     the JSON structure to deserialize.</param>
    /// <param name="objectType">The <see cref="Type"/> of the object to be deserialized.
    /// If the JSON structure contains a list, then this should be a list type, such
    /// as <see cref="List{T}"/>.</param>
    /// <param name="cancellationToken">The task cancellation token.</param>
    /// <returns>The deserialized object.</returns>
    public static async Task<object?> DeserializeAsync(this JsonSerializer serializer, Stream stream, Type objectType, CancellationToken cancellationToken = default)
    {
        // Loads the whole JSON into a JToken asynchronously, then converts it with the
        // serializer's settings. The StreamReader uses leaveOpen and the JsonTextReader CloseInput
        // false, so the caller keeps the stream open and owns it.
        var loadOptions = new JsonLoadSettings { LineInfoHandling = LineInfoHandling.Ignore };
        using (var textReader = new StreamReader(stream, null, true, -1, true))
        using (var reader = new JsonTextReader(textReader) { CloseInput = false })
        {
            var json = await Newtonsoft.Json.Linq.JToken.LoadAsync(reader, loadOptions, cancellationToken).ConfigureAwait(false);
            return json.ToObject(objectType, serializer);
        }
    }

    /// <summary>
    /// Asynchronously enumerates over the encapsulating JSON array
    /// and deserializes each item into an instance of the specified type.
    /// </summary>
    /// <param name="serializer">The <see cref="JsonSerializer"/> to use for deserialization.</param>
    /// <param name="stream"> <see cref="Stream"/> that contains
    ///     the JSON array to enumerate.</param>
    /// <param name="cancellationToken">The task cancellation token.</param>
    /// <typeparam name="T">The <see cref="Type"/> of the objects in the encapsulating array to be deserialized.</typeparam>
    /// <returns></returns>
    public static async IAsyncEnumerable<T?> DeserializeAsyncEnumerable<T>(this JsonSerializer serializer, Stream stream, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Yields array items one at a time as they are read, instead of loading the whole array;
        // stream ownership is the same as above. A root that is not an array throws
        // JsonSerializationException before anything is yielded.
        var loadOptions = new JsonLoadSettings { LineInfoHandling = LineInfoHandling.Ignore };
        using (var textReader = new StreamReader(stream, null, true, -1, true))
        using (var reader = new JsonTextReader(textReader) { CloseInput = false })
            await foreach (var item in LoadAsyncEnumerable(reader, loadOptions, cancellationToken).ConfigureAwait(false))
                yield return item.ToObject<T>(serializer);
    }

    private static async IAsyncEnumerable<Newtonsoft.Json.Linq.JToken> LoadAsyncEnumerable(JsonTextReader reader, JsonLoadSettings? settings = null, [EnumeratorCancellation] CancellationToken cancellationToken = default(CancellationToken))
    {
        // Moves to the first content token, skipping comments, and requires StartArray. Each pass
        // then reads to the next content token: EndArray stops, and anything else is loaded as one
        // element, leaving the reader on that element's last token for the next pass. [] yields
        // nothing, and a stream that ends early throws JsonReaderException.
        var start = await reader.MoveToContentAndAssertAsync().ConfigureAwait(false);
        start.AssertTokenType(JsonToken.StartArray);
        cancellationToken.ThrowIfCancellationRequested();
        while ((await reader.ReadToContentAndAssert(cancellationToken).ConfigureAwait(false)).TokenType != JsonToken.EndArray)
        {
            cancellationToken.ThrowIfCancellationRequested();
            yield return await Newtonsoft.Json.Linq.JToken.LoadAsync(reader, settings, cancellationToken).ConfigureAwait(false);
        }
        cancellationToken.ThrowIfCancellationRequested();
    }

    private static JsonReader AssertTokenType(this JsonReader reader, JsonToken tokenType)
    {
        // Throws JsonSerializationException naming both the found and the expected token.
        if (reader.TokenType != tokenType)
        {
            throw new JsonSerializationException($"Unexpected token {reader.TokenType}, expected {tokenType}");
        }

        return reader;
    }

    private static async Task<JsonReader> ReadToContentAndAssert(this JsonReader reader, CancellationToken cancellationToken = default)
    {
        await reader.ReadAndAssertAsync(cancellationToken).ConfigureAwait(false);
        await reader.MoveToContentAndAssertAsync(cancellationToken).ConfigureAwait(false);
        return reader;
    }

    private static async Task<JsonReader> MoveToContentAndAssertAsync(this JsonReader reader, CancellationToken cancellationToken = default(CancellationToken))
    {
        if (reader == null)
        {
            throw new ArgumentNullException();
        }
        // A fresh reader sits at None, so it first reads one token; leading comments are then
        // skipped, and the reader stops on the first non-comment token.
        if (reader.TokenType == JsonToken.None)
        {
            await reader.ReadAndAssertAsync(cancellationToken).ConfigureAwait(false);
        }
        while (reader.TokenType == JsonToken.Comment)
        {
            await reader.ReadAndAssertAsync(cancellationToken).ConfigureAwait(false);
        }
        return reader;
    }

    private static async Task<JsonReader> ReadAndAssertAsync(this JsonReader reader, CancellationToken cancellationToken = default)
    {
        if (reader == null)
        {
            throw new ArgumentNullException();
        }
        // Turns an end of input into JsonReaderException, so callers never get a reader that
        // silently stopped.
        if (!await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            throw new JsonReaderException("Unexpected end of JSON stream.");
        }
        return reader;
    }


    /// <summary>
    /// Convert a long to a greater than 16-bytes Guid.
    /// </summary>
    /// <param name="value">Long value to convert to Guid.</param>
    /// <returns>The Guid from the long.</returns>
    public static Guid ToGuid(this long value)
    {
        // The long's 8 bytes, in machine byte order, fill the first half of the Guid, and the rest
        // stay zero. Example on a little-endian device: 1 gives
        // 00000001-0000-0000-0000-000000000000.
        var bytes = new byte[16];
        Array.Copy(BitConverter.GetBytes(value), bytes, 8);
        return new Guid(bytes);
    }

    /// <summary>
    /// Convert a Guid to a long (ignoring first 8 bytes of Guid).
    /// </summary>
    /// <param name="guid">Guid value to convert to long.</param>
    /// <returns>Long value, leading 8 bytes of the Guid are ignored.</returns>
    public static long ToLong(this Guid guid)
    {
        // leave 8 leading bytes out of conversion process
        var bytes = guid.ToByteArray();

        try
        {
            var leadbytes = new byte[8];

            for (int x = 8; x < 16; x++)
            {
                leadbytes[x - 8] = bytes[x];
            }

            // Bytes 8–15 must all be zero, as ToGuid leaves them, or -1 comes back. ToGuid(-1)
            // also round-trips to -1, so -1 alone does not prove failure.
            if (BitConverter.ToInt64(leadbytes, 0) != 0)
            {
                // leading 8 bytes not zero, which is required 
                // for this method, so indicate failure
                // if cannot be converted
                return -1;
            }
            else
            {
                // leading 8 bytes zero, ok to proceed
                return BitConverter.ToInt64(bytes, 0);
            }
        }
        catch
        {
            return -1;
        }
    }

    public static string HTMLWebSource(this string html) 
    {
        // Removes target attributes, then places the markup in the HtmlPage body. null markup
        // gives an empty body, because RemoveTargetAttribute returns null and string.Format writes
        // null as empty.
        return string.Format(HtmlPage, html.RemoveTargetAttribute());
    }
}
