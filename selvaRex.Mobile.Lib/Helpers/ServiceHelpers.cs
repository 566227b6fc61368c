using System;
using Microsoft.Extensions.DependencyInjection;

namespace selvaRex.Mobile.Lib.Helpers
{
    public static class ServiceHelpers
    {
        public static TService GetService<TService>() => Current.GetService<TService>();
        public static IServiceProvider Current =>
        #if WINDOWS10_0_19041_0_OR_GREATER
           UWP.MauiWinUIApplication.Current.Services;
        #elif ANDROID
            Microsoft.Maui.MauiApplication.Current.Services;
        #elif IOS || MACCATALYST
            Microsoft.Maui.MauiUIApplicationDelegate.Current.Services;
        #else
            null;
        #endif
    }
}
