/*
 * A validation rule that never rejects a value and sets the inspector's user-edited flag whenever
 * a binding is validated.
 */
using System.Windows.Controls;
using System.Globalization;

namespace Obratia.Ico.Inspector
{

	#region SignalChangeRule...
	public class SignalChangeRule : ValidationRule
	{
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			InspectorManager.Instance.UserHasEdited = true;
			return ValidationResult.ValidResult;
		}
	}
	#endregion
}
