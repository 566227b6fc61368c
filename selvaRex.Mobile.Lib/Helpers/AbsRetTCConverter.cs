/*
 * Chooses the text colour for a Syncfusion data grid cell: red when the cell's row is an
 * AttendanceInfo marked Unread, and the primary text colour for every other row or for any value
 * that is not such a cell.
 */
using selvaRex.Mobile.Lib.Models;
using Syncfusion.Maui.DataGrid;
using System.Globalization;

namespace selvaRex.Mobile.Lib.Helpers;

public class AbsRetTCConverter : IValueConverter
{
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo info)
    {
        var row = (value as DataGridCell)?.DataColumn?.RowData as AttendanceInfo;
        if (row is null)
            return Styles.PrimaryTextColor;

        if (row.Unread)
            return Colors.Red;

        return Styles.PrimaryTextColor;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
