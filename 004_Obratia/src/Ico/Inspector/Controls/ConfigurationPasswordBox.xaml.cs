/*
 * Links an Option to the XAML PasswordField in both directions: typed passwords go to
 * option.SetValue, and option value events copy the stored string back. AttachOption loads the
 * value before subscribing, so the initial fill is not sent back to the option.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Obratia.Outrun.Ico.ConfigurationLibrary;
using Obratia.Outrun.Utilities.Logging;

namespace Obratia.Ico.Inspector.Controls
{
    /// <summary>
    /// Interaction logic for ConfigurationPasswordBox.xaml
    /// </summary>
    public partial class ConfigurationPasswordBox : UserControl, ControlInterface
    {
        #region ControlInterface Members
        Option option;
        OptionControl optionControl;

        public ConfigurationPasswordBox()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handling
        void OnPasswordFieldPasswordChanged(object sender, RoutedEventArgs e)
        {
            UpdateOptionValue();
        }

        void UpdateOptionValue()
        {
           option.SetValue(PasswordField.Password, true);
        }

        void OnOptionValueChanged(Object sender, ConfigurationEventArgs e)
        {
            UpdateControlValue();
        }
        #endregion

        #region ControlInterface Members
        public void AttachOption(Option option, OptionControl optionControl)
        {
            this.option = option;
            this.optionControl = optionControl;

            UpdateControlValue();

            this.PasswordField.PasswordChanged += new RoutedEventHandler(OnPasswordFieldPasswordChanged);
            this.option.OptionOptionValueChanged += new OptionChanged(OnOptionValueChanged);
        }

        public void DetachOption()
        {
            this.option.OptionOptionValueChanged -= OnOptionValueChanged;
            this.PasswordField.PasswordChanged -= new RoutedEventHandler(OnPasswordFieldPasswordChanged);
        }

        /// <summary>
        /// Password is written only when it differs, because setting it raises PasswordChanged,
        /// which would call SetValue again on every value event. A value that is not a string
        /// becomes null through the as cast.
        /// </summary>
        public void UpdateControlValue()
        {
            string password = option.Value.Value as String;
            if (password != PasswordField.Password)
            {
                PasswordField.Password = password;
            }
        }
        #endregion
    }
}
