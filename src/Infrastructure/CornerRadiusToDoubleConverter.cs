/*
 * One-way converter exposing only the top-left value of a CornerRadius as a double. A value of any
 * other type makes the unboxing cast throw, and ConvertBack throws.
 */
using System;

using System.Windows;
using System.Windows.Data;

namespace DraleRen.Infrastructure
{
    public class CornerRadiusToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((CornerRadius)value).TopLeft;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
