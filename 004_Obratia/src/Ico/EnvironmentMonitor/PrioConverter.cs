/*
 * Shifts a priority by 2 for display: a boxed long 3 shows as 5, and a double 5 converts back to
 * 3.0.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Obratia.Ico.EnvironmentMonitor
{
    public class PrioConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (long)value + 2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((double)value - 2);
        }
    }
}
