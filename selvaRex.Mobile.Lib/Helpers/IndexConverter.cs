/*
 * Returns the position of the converter parameter in the bound list, for example 2 for the third
 * item, and -1 when the item is absent or the value is not an IList.
 */
using System.Collections;

namespace selvaRex.Mobile.Lib.Helpers;

public class IndexConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is not IList list)
            return -1;

        return list.IndexOf(parameter);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
