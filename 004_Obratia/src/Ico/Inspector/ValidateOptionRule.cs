/*
 * WPF validation rule that accepts a bound value only when the attached Option reports it valid.
 */
using System.Windows.Controls;
using Obratia.Outrun.Ico.ConfigurationLibrary;

namespace Obratia.Ico.Inspector
{
    public class ValidateOptionRule : ValidationRule
    {
        #region Variablendeklarationen

        #region Option

        private Option option;
        public Option Option
        {
            get { return option; }
            set { option = value; }
        }        

        #endregion

        #endregion

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            if (option.IsValidValue(value))
            {
                return ValidationResult.ValidResult;
            }
            else
            {
                // An invalid value yields a failed result with no error message; Option must be
                // assigned before validation runs.
                return new ValidationResult(false, null);
            }
        }
    }
}
