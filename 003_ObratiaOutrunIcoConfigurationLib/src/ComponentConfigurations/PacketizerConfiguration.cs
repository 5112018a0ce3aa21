using System;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;

namespace Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations
{
    /// <summary>
    /// Packetizer typed as packetizer, so the constructor fills its input-format list.
    /// </summary>
    public class PacketizerConfiguration : ComponentConfiguration
    {
        public PacketizerConfiguration(ConfigurationManager configurationManager, String id, guisGui guiInstance, GeneratedClasses.info infoInstance)
            : base(configurationManager, id, guiInstance, infoInstance, XmlConfigurationTypes.packetizer)
        {
        }
    }
}
