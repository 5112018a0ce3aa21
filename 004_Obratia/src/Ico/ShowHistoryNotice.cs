/*
 * Converts an integer binding value to visibility: 0 shows the notice, and any other value hides
 * it while keeping its layout space. Converting back returns null.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Obratia.Ico
{
	public class ShowHistoryNotice : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if ((int)value == 0)
			{
				return Visibility.Visible;
			}
			return Visibility.Hidden;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}

	} // end class ShowHistoryNotice
} // end namespace
