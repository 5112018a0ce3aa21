using System.Windows.Controls;
using System.Windows;

namespace Obratia.Ico.EnvironmentMonitor
{
	/// <summary>
	/// A StyleSelector that picks the style for a job's row.
	/// </summary>
	public class StatusRowStyleSelector : StyleSelector
	{
		/// <summary>
		/// Gets or sets the style to apply to a job's row.
		/// </summary>
		public Style StatusRowStyle
		{
			// Auto-property with no default, so it stays null until set; SelectStyle then returns
			// null and the row keeps its default style.
			get;
			// Setting it later does not restyle rows already shown, since the selector only runs
			// when a style is asked for.
			set;
		}

		/// <summary>
		/// Select the style to apply to a job's row.
		/// </summary>
		/// <param name="item">Ignored</param>
		/// <param name="container">Ignored</param>
		/// <returns>Returns StatusRowStyle in all cases</returns>
		public override Style SelectStyle(object item,
				DependencyObject container)
		{
			// Note that we ignore the job
			return StatusRowStyle;
		}
	}
}
