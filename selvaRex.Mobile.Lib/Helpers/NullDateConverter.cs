/*
 * Formats an optional date for display as day/month/year, and shows a dash when there is no date.
 */
using System.Globalization;

namespace selvaRex.Mobile.Lib.Helpers
{
    public class  NullDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var date = (DateTime?)value;
            // DateTime.MinValue also counts as missing, so default(DateTime) shows "-" rather than
            // 01/01/0001.
            if (date is null || date == DateTime.MinValue)
            {
                return "-";
            }
            // In a custom format, "/" becomes the current culture's date separator.
            return date.Value.ToString("dd/MM/yyyy");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
