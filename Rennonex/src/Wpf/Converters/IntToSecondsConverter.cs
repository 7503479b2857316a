/*
 * Formats a bound integer count of seconds as display text for WPF bindings, in one direction
 * only.
 */
using Rennonex.Common;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Rennonex.Wpf.Converters;

public class IntToSecondsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Anything that is not a boxed int, including null, shows N/A instead of throwing.
        return value is not int seconds
            ? "N/A"
            : ConvertExtensions.FormatSeconds(seconds);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
