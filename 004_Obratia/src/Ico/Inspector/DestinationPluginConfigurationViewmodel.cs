/*
 * Wraps a destination plugin configuration model in an inspector view model and exposes it as a
 * plain settable property without change notification.
 */
using Obratia.Ico.FileBrowsing;
using Obratia.Ico.DataModel;

namespace Obratia.Ico.Inspector
{
    public class DestinationPluginConfigurationViewModel : InspectorViewModelBase
    {
        #region Variablendeklarationen

        #region PluginConfigurationModel

        private DestinationPluginConfigurationModel pluginConfigurationModel;
        public DestinationPluginConfigurationModel PluginConfigurationModel
        {
            get { return pluginConfigurationModel; }
            set { pluginConfigurationModel = value; }
        }        

        #endregion

        #endregion

        /// <summary>
        /// Only stores the given model; no copy is made and no other state is set up.
        /// </summary>
        public DestinationPluginConfigurationViewModel(DestinationPluginConfigurationModel pluginConfigurationModel)
        {
            this.PluginConfigurationModel = pluginConfigurationModel;
        }
    }
}
