/*
 * Configuration model for encoder plugins: it only sets the encoder plugin type and switches the
 * system encoder graphics to vector format.
 */
using Obratia.Outrun;
using Obratia.Outrun.Ico.ConfigurationLibrary;
using Obratia.Ico.FileBrowsing;
using Obratia.Ico.Library;

namespace Obratia.Ico.DataModel
{
    public class EncoderPluginConfigurationModel : PluginConfigurationModel
    {
        public EncoderPluginConfigurationModel() {
            PluginType = PluginTypes.encoder;
            Graphics = LibraryViewModel.CreateSystemEncodersGraphics();
            Graphics.CurrentFormat = TreeViewItemGraphics.Format.Vector;
        }
    }
}
