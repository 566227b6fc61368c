/*
 * Chooses a background color for a payment period by comparing Paid with Due. It gives green when
 * fully paid, red when nothing is paid, orange otherwise, and white when there is no period.
 */
using selvaRex.Mobile.Lib.Models;
using System.Globalization;

namespace selvaRex.Mobile.Lib.Helpers
{
    public class PaidColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var period = value as PaymentPeriode;
            if (period is null)
            {
            	return Colors.White;
            }
            // This check runs first, so a period with Due 0 and Paid 0 counts as paid and shows
            // green, not red.
            if (period.Paid >= period.Due)
            {
                return Color.FromRgb(186, 247, 166);
            }
            if (period.Paid == 0)
            {
                return Color.FromRgb(247, 166, 166);
            }
            // Reached only when 0 < Paid < Due in effect, for example Paid 50 of Due 100.
            return Color.FromRgb(247, 219, 166);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
