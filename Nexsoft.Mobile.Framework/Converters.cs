// The maker's value converters, usable as elements or as {cnv:Name}.
using System.Globalization;

namespace Nexsoft.Mobile.Framework.Converters;

/// <summary>
/// Wraps a conversion delegate, and an optional reverse one, as a binding converter that is also
/// its own XAML markup extension: both ProvideValue forms hand back the same instance. The derived
/// converters test strings for emptiness, test for null, or negate booleans. Only the negation
/// converters convert back; the others throw NotSupportedException from ConvertBack.
/// </summary>
public abstract class ValueConverter(Func<object, object> convert, Func<object, object> back = null) : IValueConverter, IMarkupExtension<IValueConverter>
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => convert(value);
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => back is null ? throw new NotSupportedException() : back(value);
    public IValueConverter ProvideValue(IServiceProvider serviceProvider) => this;
    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;
}

public class StringNotEmptyConverter() : ValueConverter(v => !string.IsNullOrEmpty(v?.ToString()));
public class StringEmptyConverter() : ValueConverter(v => string.IsNullOrEmpty(v?.ToString()));
/// <summary>
/// Anything that is not a boxed true, including null or a non-bool, becomes true, in both
/// directions: true gives false, and null gives true.
/// </summary>
public class BoolNegationConverter() : ValueConverter(v => v is not true, v => v is not true);
public class InverseBooleanConverter : BoolNegationConverter;
public class IsNullConverter() : ValueConverter(v => v is null);
public class IsNotNullConverter() : ValueConverter(v => v is not null);
