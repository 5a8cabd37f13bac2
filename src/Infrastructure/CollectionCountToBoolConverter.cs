/*
 * One-way binding converter that maps an int count to whether it is nonzero, so negative counts
 * also give true. A value not boxed as int yields null, and converting back throws.
 */
using System;
using System.Windows.Data;

namespace DraleRen.Infrastructure
{
    public class CollectionCountToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int count)
            {
                return count != 0;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
