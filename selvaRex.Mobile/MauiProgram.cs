/*
 * Builds the MAUI app. It registers App as the application, enables the community toolkit, local
 * notification, Syncfusion, acrylic view and device-ID extensions, and maps font files to aliases.
 * It then adds singleton and transient services before calling Build.
 */
namespace selvaRex.Mobile;
using banditoth.MAUI.DeviceId;
using CommunityToolkit.Maui;
using selvaRex.Mobile.Lib;
using selvaRex.Mobile.Loader;
using selvaRex.Mobile.Lib.Services;
using selvaRex.Mobile.Platforms.Android;
using Plugin.LocalNotification;
using Syncfusion.Maui.Core.Hosting;
using Xe.AcrylicView;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();

		builder.UseMauiApp<App>()
				.UseMauiCommunityToolkit()
				.UseLocalNotification()
				.ConfigureSyncfusionCore()
				.ConfigureFonts(fonts =>
			{
				// The second argument is the alias that XAML uses as FontFamily; for example,
				// FontFamily="Icons" selects fontello.ttf.
				fonts.AddFont("FiraSans-Light.ttf", "RegularFont");
				fonts.AddFont("FiraSans-Medium.ttf", "MediumFont");
				fonts.AddFont("Metropolis-Black.otf", "MPB");
				fonts.AddFont("Metropolis-Light.otf", "MPL");
				fonts.AddFont("Metropolis-Medium.otf", "MPM");
				fonts.AddFont("Metropolis-Regular.otf", "MPR");
				fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
				fonts.AddFont("fontello.ttf", "Icons");
			})
				.UseAcrylicView()
				.ConfigureDeviceIdProvider();
		builder.Services.AddSingleton(Connectivity.Current);
		builder.Services.AddSingleton<IAppSettings,AppSettings>();
        builder.Services.AddSingleton(LocalNotificationCenter.Current);
        // Transient, so each resolution creates a new BackgroundService; the state it needs lives
        // in MainActivity.ActivityCurrent, not in the instance.
        builder.Services.AddTransient<IBackgroudService, BackgroundService>();
        // Further registrations are added by RegisterAppServices before Build.
        builder.RegisterAppServices();
        return builder.Build();
	}
}
