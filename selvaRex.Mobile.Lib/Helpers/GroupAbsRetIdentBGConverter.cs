/*
 * Colours the indent cells of grouped grid rows with the same shades the caption converter uses.
 * Plain data rows get the primary brush, and group summary rows get a shade chosen by their
 * group's key and their parent group's key.
 */
using System.Globalization;
using Syncfusion.Maui.Data;
using Syncfusion.Maui.DataGrid;

namespace selvaRex.Mobile.Lib.Helpers;

public class GroupAbsRetIdentBGConverter : IValueConverter
{
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo info)
    {
        var row = (value as DataGridIndentCell)?.Parent as DataGridRow;
        var dataRow = row?.DataRow;

        if (dataRow is {RowType : RowType.DefaultRow})
            return Styles.PrimaryBrush;

        // A summary row whose own key contains "semestre" gets the first shade. Otherwise the
        // parent group decides: the second shade if its key matches and the third if not. A
        // top-level group with no parent falls through to white.
        if (dataRow is { RowType: RowType.GroupSummaryRow } && dataRow.RowData is Group grpRow)
        {
            if (grpRow.Key.ToString().Contains("semestre", StringComparison.OrdinalIgnoreCase))
                return Color.FromArgb("#B2C5D6");

            grpRow = grpRow.Parent;
            if (grpRow is not null)
            {
                if (grpRow.Key.ToString().Contains("semestre", StringComparison.OrdinalIgnoreCase))
                    return Color.FromArgb("#CCD6E0");

                return Color.FromArgb("#E6E7EA");
            }
        }

        return Colors.White;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
