/*
 * Colours caption summary text red when its value contains an asterisk, and uses the primary text
 * colour otherwise. Column 0 and values that are not caption cells get the primary colour.
 */
using System.Globalization;
using Syncfusion.Maui.DataGrid;

namespace selvaRex.Mobile.Lib.Helpers;

public class GroupAbsRetTCConverter : IValueConverter
{
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo info)
    {
        if (value is not DataGridCaptionSummaryCell cell || cell.ColumnIndex == 0)
            return Styles.PrimaryTextColor;

        var text = (string) cell.CellValue;
        if (text.Contains('*'))
            return Colors.Red;

        return Styles.PrimaryTextColor;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
