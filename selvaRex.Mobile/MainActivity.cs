/*
 * Android launcher activity for the MAUI app that also acts as a shared holder. Each new instance
 * stores itself in ActivityCurrent. Its public Service, QueueInfo and RegistrationId fields carry
 * the queue-listening state that BackgroundService.Start writes and OnStartCommand reads.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Services;

namespace selvaRex.Mobile;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density, Exported =true, ResizeableActivity =false)]
[IntentFilter(new[] { Android.Content.Intent.ActionView },
    Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable })]
public class MainActivity : MauiAppCompatActivity
{
    public QueueMessageHandlerService Service;
    public QueueInfo QueueInfo;
    public Guid RegistrationId;
    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // Forces night mode off for AppCompat, so the activity stays light whatever the system
        // setting.
        AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightNo;
    }

    // Holds the most recently constructed instance; the constructor replaces it each time.
    public static MainActivity ActivityCurrent { get; set; }
    public MainActivity()
    {
        ActivityCurrent = this;
    }
}
