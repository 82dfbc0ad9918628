/*
 * Negates booleans for bindings in both directions; any non-bool value, including null, converts
 * to false rather than being passed through.
 */
using System;
using System.Globalization;

namespace Biometric.Mobile.Presentation.Shared.Converters;

public class InverseBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is bool b && !b;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is bool b && !b;
    }
}
