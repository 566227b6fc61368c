// Stand-in for the Xe.AcrylicView package (not served here): only the members the app calls.
namespace Xe.AcrylicView;

public class AcrylicView : ContentView
{
}

public static class AcrylicViewExtensions
{
    public static MauiAppBuilder UseAcrylicView(this MauiAppBuilder builder) => builder;
}
