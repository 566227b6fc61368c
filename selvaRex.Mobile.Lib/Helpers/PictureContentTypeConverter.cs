/*
 * Tells a Syncfusion view, through its ContentType, whether to show an image or initials.
 */
using Microsoft.Maui;
using Syncfusion.Maui.Core;
using System.Globalization;

namespace selvaRex.Mobile.Lib.Helpers
{
    public class PictureContentTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null source selects Initials. Any other ImageSource selects Image.
            return ((ImageSource)value) == null ? ContentType.Initials : ContentType.Image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
