/*
 * Turns an unread indicator into a highlight color taken from Styles.UnreadColorBrush. An int
 * above zero, a non-empty ICollection or true gives the color. Zero, an empty collection, false,
 * null or any other type gives null.
 */
using Styles = selvaRex.Mobile.Lib.Helpers.Styles;
using System.Collections;
using System.Globalization;

namespace selvaRex.Mobile.Lib.Helpers
{
    public class UnreadColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The types are tested in order: int, ICollection, bool. So 3 or a two-item list gives
            // the color, while 0 gives null.
            if (value is int iValue)
            {
                if (iValue > 0)
                {
                    // Read through Styles, so the brush is looked up once and then served from its
                    // cache.
                    return Styles.UnreadColorBrush.Color;
                }
                return null;
            }
            if (value is ICollection collection)
            {
                if (collection.Count > 0)
                {
                    return Styles.UnreadColorBrush.Color;
                }
                return null;
            }
            if (value is bool bValue)
            {
                if (bValue)
                {
                    return Styles.UnreadColorBrush.Color;
                }
                return null;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
