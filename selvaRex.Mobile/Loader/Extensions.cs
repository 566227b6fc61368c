/*
 * Startup and helper extensions for the MAUI host app. ConfigureServices must run first: it
 * records the main assembly, publishes one ServiceContainer both as ServiceContainer.Current and
 * as a singleton, registers settings and logger, and sets up MAUI, the toolkit, Syncfusion, fonts
 * and acrylic views. RegisterAppServices calls it with this assembly. RegisterStyles then relies
 * on the recorded assembly to merge seven XAML style files, preferring the app's copy over the
 * library's. IsAppInstalled asks Android's package manager, and ReadAsAsync turns an HTTP body
 * into an object or default.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using CommunityToolkit.Maui;
using Microsoft.Extensions.DependencyInjection;
using Nexsoft.Mobile.Framework.Helpers;
using Syncfusion.Licensing;
using Syncfusion.Maui.Core.Hosting;
using System.IO;
using System.Reflection;
using System.Text.Json;
using Xe.AcrylicView;
using selvaRex.Mobile.Loader;

namespace selvaRex.Mobile.Loader;

public static class Extensions
{
    /// <summary>
    /// Null until ConfigureServices runs; while it is null, RegisterStyles loads nothing.
    /// </summary>
    public static Assembly? MainAssembly { get; private set; }

    /// <summary>
    /// Shared by every ReadAsAsync call: public fields are filled as well as properties, and JSON
    /// names match members in any case, so "firstname" fills FirstName.
    /// </summary>
    private static JsonSerializerOptions defaultSerializerSettings = new JsonSerializerOptions()
    {
        IncludeFields = true,
        PropertyNameCaseInsensitive = true,
        IgnoreReadOnlyFields = false
    };

    public static MauiAppBuilder ConfigureServices(this MauiAppBuilder builder, Assembly mainAssembly, IAppSettings appSettings)
    {
        SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
        MainAssembly = mainAssembly;
        // One instance serves both paths, so code that reads ServiceContainer.Current and code
        // resolved by dependency injection get the same container.
        var sc = new ServiceContainer(builder);
        ServiceContainer.Current = sc;

        builder.Services.AddSingleton<ServiceContainer>(sc);
        builder.Services.AddSingleton<IAppSettings>(appSettings);
        // A single MemoryLogger serves every IFileLogger request for the app's lifetime.
        builder.Services.AddSingleton<IFileLogger, MemoryLogger>();
        builder.UseMauiApp<App>()
               .UseMauiCommunityToolkit()
               .ConfigureSyncfusionCore()
               .ConfigureFonts(fonts =>
                {
                    // Montserrat
                    fonts.AddFont("Montserrat-Regular.otf", "RegularFont");
                    // Some files are registered twice under different aliases (Medium as
                    // MediumFont and MPM, Regular as RegularFont and MPR), so styles may name
                    // either alias.
                    fonts.AddFont("Montserrat-Medium.otf", "MediumFont");
                    fonts.AddFont("Montserrat-Bold.otf", "MPB");
                    fonts.AddFont("Montserrat-Light.otf", "MPL");
                    fonts.AddFont("Montserrat-Medium.otf", "MPM");
                    fonts.AddFont("Montserrat-Regular.otf", "MPR");
                    // Fontelllo
                    fonts.AddFont("fontello.ttf", "Icons");
                })
               .UseAcrylicView();

        return builder;
    }

    /// <summary>
    /// The assembly holding Extensions becomes MainAssembly, so style lookup searches this app's
    /// embedded resources first.
    /// </summary>
    public static MauiAppBuilder RegisterAppServices(this MauiAppBuilder builder)
        => builder.ConfigureServices(typeof(Extensions).Assembly, new AppSettings());

    /// <summary>
    /// True when the package manager returns info for the package; a missing package or any other
    /// failure gives false instead of throwing.
    /// </summary>
    public static bool IsAppInstalled(this Context context, string packageName)
    {
        try
        {
            PackageInfo info = context.PackageManager.GetPackageInfo(packageName, PackageInfoFlags.MatchAll);
            return info != null;
        }
        catch (Android.Content.PM.PackageManager.NameNotFoundException)
        {
            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Files are merged in the listed order, and one found in neither assembly is skipped without
    /// error; each call appends new dictionaries, so calling twice merges duplicates.
    /// </summary>
    public static void RegisterStyles(this Microsoft.Maui.Controls.Application app, Assembly libAssembly)
    {
        LoadStyleFromAssembly(app, libAssembly, "Colors.xaml");
        LoadStyleFromAssembly(app, libAssembly, "PageStyles.xaml");
        LoadStyleFromAssembly(app, libAssembly, "ButtonStyles.xaml");
        LoadStyleFromAssembly(app, libAssembly, "LabelStyles.xaml");
        LoadStyleFromAssembly(app, libAssembly, "FrameStyles.xaml");
        LoadStyleFromAssembly(app, libAssembly, "ControlsStyles.xaml");
        LoadStyleFromAssembly(app, libAssembly, "EntryStyles.xaml");
    }

    private static void LoadStyleFromAssembly(Microsoft.Maui.Controls.Application app, Assembly libAssembly, string name)
    {
        if (Extensions.MainAssembly == null || libAssembly == null)
        {
            return;
        }

        // Cherche d'abord dans l'assemlbly application principale
        Stream? styleStream = Extensions.MainAssembly.GetManifestResourceStream("selvaRex.Mobile.Resources.Styles." + name);
        if (styleStream == null)
        {
            // Si il n'est pas la cherche dans l'assembly de la Lib
            styleStream = libAssembly.GetManifestResourceStream("selvaRex.Mobile.Lib.Resources.Styles." + name);
        }

        if (styleStream != null)
        {
            // Disposing the reader also closes the resource stream.
            using (var reader = new StreamReader(styleStream))
            {
                var styleContent = reader.ReadToEnd();
                var styleDictionary = new Microsoft.Maui.Controls.ResourceDictionary();
                // Each file is parsed into its own dictionary and then appended to the
                // application's merged dictionaries.
                styleDictionary.LoadFromXaml(styleContent);
                app.Resources.MergedDictionaries.Add(styleDictionary);
            }
        }
    }

    public static async Task<T?> ReadAsAsync<T>(this HttpContent content, CancellationToken cancellationToken = default)
    {
        try
        {
            // The token only reaches ReadAsStreamAsync; deserialization itself runs without it.
            return await JsonSerializer.DeserializeAsync<T>(await content.ReadAsStreamAsync(cancellationToken), defaultSerializerSettings);
        }
        catch (Exception)
        {
            // Exception lors de la récupération souvent due à une erreur coté serveur.
        }

        // Reached on any failure, including cancellation or malformed JSON, so a default result
        // cannot be told apart from a JSON null body.
        return default(T);
    }
}
