/*
 * Shows an option's value as text and writes edits back through SetValue. AttachOption fills the
 * box, then subscribes to its own TextChanged and to the option's value, state and configuration
 * events, which DetachOption removes. Each direction compares the text with the option's current
 * string first, so a change made by one side does not bounce back from the other.
 */
using System.Windows;
using System.Windows.Controls;
using Obratia.Outrun.Ico.ConfigurationLibrary;

namespace Obratia.Ico.Inspector.Controls
{
    /// <summary>
    /// Inspector control that shows the string value of an option and writes what is typed back
    /// to it.
    /// </summary>
    public class ConfigurationTextBox : TextBox, ControlInterface
    {
        private Option option;
        private OptionControl optionControl;

        public ConfigurationTextBox()
        {
            Height = LookAndFeel.optionTextBoxHeight;
        }

        private void Initialize()
        {
            UpdateState();
            UpdateControlValue();
        }

        private void UpdateState()
        {
            IsEnabled = option.Enabled;
            // A HeightInChars above zero turns the box into a wrapping multiline editor of that
            // height; zero or less keeps the constructor's single-line height.
            if (optionControl.HeightInChars > 0)
            {
                Height = LookAndFeel.GetHeightInPoints(optionControl.HeightInChars);
                TextWrapping = TextWrapping.Wrap;
                AcceptsReturn = true;
            }
        }

        #region ControlInterface Members

        public void AttachOption(Option option, OptionControl optionControl)
        {
            this.option = option;
            this.optionControl = optionControl;

            // Initialize runs before TextChanged is subscribed, so filling the box does not write
            // the value back.
            Initialize();

            TextChanged += ConfigurationTextBox_TextChanged;
            option.OptionOptionValueChanged += option_OptionOptionValueChanged;
            option.OptionStateChanged += option_OptionStateChanged;
            option.OptionConfigurationChanged += option_OptionConfigurationChanged;
        }

        public void DetachOption()
        {
            TextChanged -= ConfigurationTextBox_TextChanged;
            option.OptionOptionValueChanged -= option_OptionOptionValueChanged;
            option.OptionStateChanged -= option_OptionStateChanged;
            option.OptionConfigurationChanged -= option_OptionConfigurationChanged;
        }

        #endregion

        private void ConfigurationTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // string.Concat turns a null value into an empty string, so an empty box matches a
            // null value and writes nothing.
            if (Text != string.Concat(option.Value.Value))
            {
                option.SetValue(Text, true);
            }
        }

        private void option_OptionOptionValueChanged(object sender, ConfigurationEventArgs e)
        {
            UpdateControlValue();
        }

        private void option_OptionStateChanged(object sender, ConfigurationEventArgs e)
        {
            UpdateState();
        }

        private void option_OptionConfigurationChanged(object sender, ConfigurationEventArgs e)
        {
            Initialize();
        }

        public void UpdateControlValue()
        {
            // Assigning only on a difference avoids raising TextChanged when the box already shows
            // the option's value.
            string text = string.Concat(option.Value.Value);
            if (Text != text)
            {
                Text = text;
            }
        }
    }
}
