/*
 * Configuration model for destination plugins: the constructor sets the plugin type and vector
 * destination graphics, and GetDestinationUrlOption fetches the destination URL option from the
 * underlying configuration by a fixed option ID.
 */
using Obratia.Outrun;
using Obratia.Outrun.Ico.ConfigurationLibrary;
using Obratia.Ico.FileBrowsing;
using Obratia.Ico.Library;

namespace Obratia.Ico.DataModel
{
    public class DestinationPluginConfigurationModel : PluginConfigurationModel
    {       
        private const string URL_OPTION_ID = "dest-dir-url";

        public DestinationPluginConfigurationModel() 
        {
            PluginType = PluginTypes.destination;
            Graphics = LibraryViewModel.CreateSystemDestinationsGraphics();
            Graphics.CurrentFormat = TreeViewItemGraphics.Format.Vector;
        }

        #region get option methods
        public Option GetDestinationUrlOption()
        {
            // Configuration is cast to the configuration-library type so that its option lookup by
            // ID can be used.
            Configuration config = (Configuration)this.Configuration;
            return config.GetOptionById(URL_OPTION_ID);
        }
        #endregion
    }
}
