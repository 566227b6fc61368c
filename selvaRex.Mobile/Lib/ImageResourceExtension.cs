/*
 * XAML markup extension that turns its Source text into an image from an embedded resource,
 * returning null while Source is unset.
 */
using Microsoft.Maui.Controls.Xaml;
using System;

namespace selvaRex.Mobile.Lib
{
    [ContentProperty("Source")]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string? Source { get; set; }

        public object? ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }

            return ImageSource.FromResource(Source);
        }
    }
}
