/*
 * Halves a double for a WPF binding and rejects any target type other than double; converting back
 * is not supported.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace Obratia.Ico.CustomControls
{
    public class RatingCircleWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(double))
            {
                throw new ArgumentException("targetType must be a Double");
            }

            // The unboxing cast throws unless value is a boxed double, so for example 40.0 gives
            // 20.0.
            double doubleValue = (double)value;
            return doubleValue / 2.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
