/*
 * Formats a collection of MessageUser objects as one display string for a XAML binding, one way
 * only.
 */
using selvaRex.Mobile.Lib.Models;
using System.Collections;
using System.Globalization;

namespace selvaRex.Mobile.Lib.Helpers
{
    public class MessageUsersConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Each name is wrapped in angle brackets and joined with "; ", so users Ann and Bob
            // give "<Ann>; <Bob>". A null value, or one that is not an IEnumerable<MessageUser>,
            // yields an empty string.
            return string.Join("; ", (value as IEnumerable<MessageUser>)?.Select(x => $"<{x.Name}>").ToArray() ?? Array.Empty<string>());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
