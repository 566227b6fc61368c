/*
 * Picks the background of a caption summary cell by its column index: columns 1, 2 and 3 each get
 * a fixed shade, and any other column gets white.
 */
using System.Globalization;
using Syncfusion.Maui.DataGrid;

namespace selvaRex.Mobile.Lib.Helpers;

public class GroupAbsRetBCConverter : IValueConverter
{
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo info)
    {
        var column = (value as DataGridCaptionSummaryCell)?.ColumnIndex;
        // ColumnIndex is read through a null-conditional access, so a non-cell value gives null,
        // which matches none of these tests.
        if (column == 1)
            return Color.FromArgb("#B2C5D6");
        if (column == 2)
            return Color.FromArgb("#CCD6E0");
        if (column == 3)
            return Color.FromArgb("#E6E7EA");

        return Colors.White;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
