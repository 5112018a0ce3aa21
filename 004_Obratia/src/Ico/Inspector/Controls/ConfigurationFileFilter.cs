using System.Windows.Controls;
using Obratia.Outrun.Ico.ConfigurationLibrary;

namespace Obratia.Ico.Inspector.Controls
{
    /// <summary>
    /// Inspector control for a file name filter (for example "*.mov;*.mp4"): it carries its own
    /// title, because LayoutManager gives FileFilter controls no separate label, and a text box
    /// for the filter.
    /// </summary>
    public class ConfigurationFileFilter : DockPanel, ControlInterface
    {
        private Option option;
        private OptionControl optionControl;
        private TextBlock title = new TextBlock();
        private ConfigurationTextBox filterTextBox = new ConfigurationTextBox();

        public ConfigurationFileFilter()
        {
            title.Margin = new System.Windows.Thickness(0, 0, 5, 0);
            title.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            SetDock(title, Dock.Left);
            Children.Add(title);
            Children.Add(filterTextBox);
        }

        #region ControlInterface Members

        public void AttachOption(Option option, OptionControl optionControl)
        {
            this.option = option;
            this.optionControl = optionControl;
            title.Text = option.Title;
            filterTextBox.AttachOption(option, optionControl);
        }

        public void DetachOption()
        {
            filterTextBox.DetachOption();
        }

        #endregion
    }
}
