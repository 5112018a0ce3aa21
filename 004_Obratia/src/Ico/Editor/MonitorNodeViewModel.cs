/*
 * Holds a monitor plugin configuration model for the workflow editor and, through ViewModelBase,
 * raises a property-changed notification when that model is replaced.
 */
using System.ComponentModel;

namespace Obratia.Ico.Editor
{
    public class MonitorNodeViewModel : ViewModelBase
    {
        // properties
        private DataModel.MonitorPluginConfigurationModel monitorPluginConfigurationModel;
        public DataModel.MonitorPluginConfigurationModel MonitorPluginConfigurationModel
        {
            get { return monitorPluginConfigurationModel; }
            set
            {
                // Only a different reference raises the notification. The constructor passes its
                // argument through this setter, so a non-null model notifies once, while null
                // leaves the field unchanged and raises nothing.
                if (monitorPluginConfigurationModel != value)
                {
                    monitorPluginConfigurationModel = value;
                    this.SendPropertyChanged("MonitorPluginConfigurationModel");
                }
            }
        }

        public MonitorNodeViewModel(DataModel.MonitorPluginConfigurationModel monitorPluginConfigurationModel)
        {
            MonitorPluginConfigurationModel = monitorPluginConfigurationModel;
        }
    }
}
