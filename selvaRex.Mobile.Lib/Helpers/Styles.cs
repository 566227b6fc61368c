/*
 * Exposes app-wide styles and brushes as static properties. Each one is fetched through
 * Application.Current by its own property name and cached in a dictionary after the first read.
 * CallerMemberName supplies the key, so reading PrimaryBrush looks up "PrimaryBrush". Later reads
 * return the cached object.
 */
using System.Runtime.CompilerServices;

using Microsoft.Maui.Controls;

namespace selvaRex.Mobile.Lib.Helpers
{
    public static class Styles
    {
        /// <summary>
        /// Entries are never removed. A null lookup result is cached too, so it is not retried.
        /// </summary>
        private static Dictionary<string, Style> dicStyles = new Dictionary<string, Style>();
        private static Dictionary<string, SolidColorBrush> dicColorBrush = new Dictionary<string, SolidColorBrush>();

        /// <summary>
        /// An empty key returns null without touching the cache. Otherwise the cached entry is
        /// used, or the lookup result is stored and returned.
        /// </summary>
        private static Style GetStyle([CallerMemberName] string targetKey = "") =>
                    targetKey.IsNullOrEmpty() ? null :
                    dicStyles.ContainsKey(targetKey) ? dicStyles[targetKey] : (dicStyles[targetKey] = Application.Current.GetStyle(targetKey));

        private static SolidColorBrush GetSolidColorBrush([CallerMemberName] string targetKey = "") =>
            targetKey.IsNullOrEmpty() ? null :
            dicColorBrush.ContainsKey(targetKey) ? dicColorBrush[targetKey] : (dicColorBrush[targetKey] = Application.Current.GetSolidColorBrush(targetKey));

        /// <summary>
        /// Each property name is its resource key. Renaming a property changes which resource it
        /// reads.
        /// </summary>
        public static Style PhotoBackgroundStyle => GetStyle();

        public static Style PhotoSelectedBackgroundStyle => GetStyle();

        public static SolidColorBrush PrimaryBrush => GetSolidColorBrush();
        public static SolidColorBrush PrimaryTextBrush => GetSolidColorBrush();

        /// <summary>
        /// This goes through the cached PrimaryBrush and is null when that lookup gives null.
        /// </summary>
        public static Color PrimaryColor => PrimaryBrush?.Color;
        public static Color PrimaryTextColor => PrimaryTextBrush?.Color;
        public static SolidColorBrush PrimaryContainerBrush => GetSolidColorBrush();
        public static SolidColorBrush EnableColorBrush => GetSolidColorBrush();
        public static SolidColorBrush DisableColorBrush => GetSolidColorBrush();
        public static SolidColorBrush SelectedColorBrush => GetSolidColorBrush();

        public static SolidColorBrush ShipBackgroundBrush => GetSolidColorBrush();
        public static SolidColorBrush ShipTextBrush => GetSolidColorBrush();
        public static SolidColorBrush ShipSelectedBackgroundBrush => GetSolidColorBrush();
        public static SolidColorBrush ShipSelectedTextBrush => GetSolidColorBrush();

        public static SolidColorBrush StatusBarColorBrush => GetSolidColorBrush();

        public static SolidColorBrush UnreadColorBrush => GetSolidColorBrush();
    }
}
