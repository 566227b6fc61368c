// The start on this machine: what Android does for the app (MainApplication builds MauiProgram, then the launcher activity is created), on the text-screen host.
namespace selvaRex.Mobile;

public static class Program
{
    public static void Main() => Host.HostPlatform.Run(MauiProgram.CreateMauiApp, () => new MainActivity().PerformCreate(null));
}
