using System;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Obratia.Ico
{
	/**
	 * Inverts Bools to go from True to False, or False to True.
	 * Basically like an InvBooleanConverter
	 */
	public class BoolInverter : IValueConverter
	{
		/// <summary>
		/// A null or non-bool value throws on the unboxing cast, so the bound source must always
		/// supply a bool.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if ((bool)value == true)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns null, so a two-way binding never writes a value back.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}

	} // end class BoolInverter
} // end namespace
