/*
 * Edits the settings groups below the option's parent configuration: a combo box lists the groups,
 * and an options panel shows the active configuration of the one picked. AttachOption stores the
 * option, fills the list and subscribes to the option's state and configuration events, which
 * DetachOption removes. A configuration change refills the list. The chosen group goes from the
 * selection handler into the view model's CurrentGroup, and a binding carries its active
 * configuration to the options panel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Obratia.Outrun.Ico.ConfigurationLibrary;

namespace Obratia.Ico.Inspector.Controls
{
    /// <summary>
    /// Inspector control that edits the settings groups below the option's configuration: a list
    /// of the groups by title, and the options of the active configuration of the group picked.
    /// </summary>
    public class ConfigurationSettingsEditor : DockPanel, ControlInterface
    {
        private Option option;
        private OptionControl optionControl;
        private SettingsEditorViewModel viewModel = new SettingsEditorViewModel();
        private ComboBox groupComboBox = new ComboBox();
        private OptionsPanel optionsPanel = new OptionsPanel();

        public ConfigurationSettingsEditor()
        {
            DataContext = viewModel;

            groupComboBox.Height = LookAndFeel.optionComboBoxHeight;
            // The items are key and group pairs, as the selection handler's cast shows, so the
            // title is read through the pair's Value.
            groupComboBox.DisplayMemberPath = "Value.Title";
            groupComboBox.SelectionChanged += groupComboBox_SelectionChanged;
            SetDock(groupComboBox, Dock.Top);
            Children.Add(groupComboBox);

            // The panel's data context comes from this binding rather than being set by hand, so
            // it follows CurrentGroup.ActiveConfiguration on the view model.
            optionsPanel.SetBinding(FrameworkElement.DataContextProperty, new Binding("CurrentGroup.ActiveConfiguration") { Source = viewModel });
            Children.Add(optionsPanel);
        }

        private void Initialize()
        {
            ConfigurationGroup group = option.ParentConfiguration.ConfigurationGroup;
            // A configuration with no group gives a null list, which leaves the combo box empty
            // with nothing selected.
            viewModel.ConfigurationGroups = group != null ? group.ConfigurationGroups : null;
            groupComboBox.ItemsSource = viewModel.ConfigurationGroups;
            if (groupComboBox.Items.Count > 0)
            {
                // Picking the first group raises SelectionChanged, which sets CurrentGroup and so
                // fills the options panel.
                groupComboBox.SelectedIndex = 0;
            }
            IsEnabled = option.Enabled;
        }

        private void groupComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the list is emptied the selection is null, and CurrentGroup keeps its last
            // group.
            if (groupComboBox.SelectedItem != null)
            {
                viewModel.CurrentGroup = ((System.Collections.Generic.KeyValuePair<string, ConfigurationGroup>)groupComboBox.SelectedItem).Value;
            }
        }

        private void option_OptionStateChanged(object sender, ConfigurationEventArgs e)
        {
            IsEnabled = option.Enabled;
        }

        private void option_OptionConfigurationChanged(object sender, ConfigurationEventArgs e)
        {
            Initialize();
        }

        #region ControlInterface Members

        public void AttachOption(Option option, OptionControl optionControl)
        {
            this.option = option;
            this.optionControl = optionControl;

            Initialize();

            option.OptionStateChanged += option_OptionStateChanged;
            option.OptionConfigurationChanged += option_OptionConfigurationChanged;
        }

        public void DetachOption()
        {
            option.OptionStateChanged -= option_OptionStateChanged;
            option.OptionConfigurationChanged -= option_OptionConfigurationChanged;
        }

        #endregion
    }
}
