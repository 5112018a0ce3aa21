using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obratia.Ico.EnvironmentMonitor
{
	/// <summary>
	/// Convertor to evaluate if we are in some state or not or use in UI to determine if something should be
	/// visible or not.
	/// </summary>
	public class ConnectionStateConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// value must be a bool. Null or any other type throws on unboxing. ConvertBack returns
			// null, so use only one-way bindings.
			if ((bool)value)
				return Visibility.Visible;

			return Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}

	/// <summary>
	/// Convertor to determine of something should not be connected and reflect that in the UI
	/// </summary>
	public class InvertedConnectionStateConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Same contract as ConnectionStateConverter with the result inverted: false shows the
			// element.
			if (!(bool)value)
				return Visibility.Visible;

			return Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
