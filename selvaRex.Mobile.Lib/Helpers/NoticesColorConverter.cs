/*
 * Picks a color for a list of notices from the first notice's Color string, and falls back to
 * black.
 */
using selvaRex.Mobile.Lib.Models;
using System.Globalization;

namespace selvaRex.Mobile.Lib.Helpers
{
    public class NoticesColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a List<object> exactly. Any other collection type gives null here,
            // so the result is black.
            var noticesInfo = value as List<object>;

            if (noticesInfo?.Count > 0)
            {
                // Only the first notice decides the color. Later entries are ignored.
                var noticeInfo = noticesInfo[0] as NoticeInfo;
                if (noticeInfo.Color.IsNotNullOrEmpty())
                {
                    // The stored string is parsed as a color, so "#FF0000" gives red.
                    return Color.Parse(noticeInfo.Color);
                }
            }

            return Colors.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
