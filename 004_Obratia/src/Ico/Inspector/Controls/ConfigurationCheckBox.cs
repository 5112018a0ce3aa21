/*
 * A WPF check box that mirrors a boolean Option in both directions. AttachOption stores the
 * option, applies its enabled state, spacing, height and current value, then subscribes to the
 * box's Checked and Unchecked events and to the option's value, state and configuration events.
 * User clicks are written into the option, and option events refresh the box. AttachOption must
 * run before anything else, because every handler dereferences option, and DetachOption removes
 * the same subscriptions.
 */
using Obratia.Outrun.Ico.ConfigurationLibrary;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obratia.Ico.Inspector.Controls
{
    public class ConfigurationCheckBox : System.Windows.Controls.CheckBox, ControlInterface
    {
        Option option = null;
        OptionControl optionControl = null;

        private void Initialize()
        {
            UpdateState();
        }

        private void UpdateState()
        {
            this.IsEnabled = option.Enabled;
            this.Margin = new Thickness(0, 2, 0, 0);
            this.Height = LookAndFeel.optionCheckBoxHeight;
            UpdateControlValue();
        }

        public void AttachOption(Option option, OptionControl optionControl)
        {
            this.option = option;
            this.optionControl = optionControl;

            Initialize();
                        
            // Subscribing only after Initialize means the first IsChecked assignment cannot raise
            // CheckedChanged and write the same value back into the option.
            this.Checked += new System.Windows.RoutedEventHandler(ConfigurationCheckBox_CheckedChanged);
            this.Unchecked += new System.Windows.RoutedEventHandler(ConfigurationCheckBox_CheckedChanged);
            
            option.OptionOptionValueChanged += new OptionChanged(option_OptionOptionValueChanged);
            option.OptionStateChanged += new OptionChanged(option_OptionStateChanged);
            option.OptionConfigurationChanged += new OptionChanged(option_OptionConfigurationChanged);
            
        }

        public void DetachOption()
        {
            // A new delegate still removes the earlier one, because delegate equality compares
            // target and method.
            this.Checked -= new System.Windows.RoutedEventHandler(ConfigurationCheckBox_CheckedChanged);
            this.Unchecked -= new System.Windows.RoutedEventHandler(ConfigurationCheckBox_CheckedChanged);
            
            option.OptionOptionValueChanged -= new OptionChanged(option_OptionOptionValueChanged);
            option.OptionStateChanged -= new OptionChanged(option_OptionStateChanged);
            option.OptionConfigurationChanged -= new OptionChanged(option_OptionConfigurationChanged);
        }

        private void ConfigurationCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Comparing first skips redundant writes: if the option echoes a new value through its
            // value event, UpdateControlValue finds the box already matching and stops the loop.
            if (!this.IsChecked.Equals(option.Value.BoolValue))
            {
                option.SetValue(this.IsChecked);
            }
        }

        private void option_OptionConfigurationChanged(object sender, ConfigurationEventArgs e)
        {
            Initialize();
        }

        private void option_OptionStateChanged(object sender, ConfigurationEventArgs e)
        {
            UpdateState();
        }

        private void option_OptionOptionValueChanged(object sender, ConfigurationEventArgs e)
        {
            UpdateControlValue();
        }

        public void UpdateControlValue()
        {
            // Assigning only on a difference keeps Checked or Unchecked from firing when the
            // option already agrees with the box.
            if (!this.IsChecked.Equals(option.Value.BoolValue))
            {
                this.IsChecked = option.Value.BoolValue;
            }
        }
    }
}
