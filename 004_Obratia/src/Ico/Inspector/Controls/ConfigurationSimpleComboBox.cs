/*
 * Shows the option's items by title and keeps the selection and the option's current item index in
 * step both ways. A pick by the user calls SetValue with the item's value, a value change on the
 * option moves the selection, and a configuration change reloads the items. The updating flag and
 * the index check keep the control's own selection changes from being written back to the option.
 */
using System.Windows.Controls;
using Obratia.Outrun.Ico.ConfigurationLibrary;

namespace Obratia.Ico.Inspector.Controls
{
    /// <summary>
    /// Inspector control that offers the option's items by title and sets the option to the
    /// value of the one picked.
    /// </summary>
    public class ConfigurationSimpleComboBox : ComboBox, ControlInterface
    {
        private Option option;
        private OptionControl optionControl;
        /// <summary>
        /// True while ItemsSource is being replaced, so the selection changes this causes are not
        /// written to the option.
        /// </summary>
        private bool updating;

        public ConfigurationSimpleComboBox()
        {
            Height = LookAndFeel.optionComboBoxHeight;
            DisplayMemberPath = "Title";
        }

        private void Initialize()
        {
            updating = true;
            // Clearing first makes the box reload even when OptionItems is the same collection as
            // before.
            ItemsSource = null;
            ItemsSource = option.OptionItems;
            updating = false;
            UpdateState();
            UpdateControlValue();
        }

        private void UpdateState()
        {
            IsEnabled = option.Enabled;
        }

        #region ControlInterface Members

        public void AttachOption(Option option, OptionControl optionControl)
        {
            this.option = option;
            this.optionControl = optionControl;

            // Initialize runs before the handlers are added, so setting the first selection does
            // not reach SetValue.
            Initialize();

            SelectionChanged += ConfigurationSimpleComboBox_SelectionChanged;
            option.OptionOptionValueChanged += option_OptionOptionValueChanged;
            option.OptionStateChanged += option_OptionStateChanged;
            option.OptionConfigurationChanged += option_OptionConfigurationChanged;
        }

        public void DetachOption()
        {
            SelectionChanged -= ConfigurationSimpleComboBox_SelectionChanged;
            option.OptionOptionValueChanged -= option_OptionOptionValueChanged;
            option.OptionStateChanged -= option_OptionStateChanged;
            option.OptionConfigurationChanged -= option_OptionConfigurationChanged;
        }

        #endregion

        private void ConfigurationSimpleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OptionItem item = SelectedItem as OptionItem;
            // Equal indexes mean the selection already matches the option, as after
            // UpdateControlValue moved it, so nothing is written.
            if (updating || item == null || SelectedIndex == option.CurrentOptionItemIndex)
            {
                return;
            }
            option.SetValue(item.Value.Value);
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
            if (SelectedIndex != option.CurrentOptionItemIndex)
            {
                SelectedIndex = option.CurrentOptionItemIndex;
            }
        }
    }
}
