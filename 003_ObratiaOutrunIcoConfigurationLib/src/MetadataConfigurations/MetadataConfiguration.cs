using System;

namespace Obratia.Outrun.Ico.ConfigurationLibrary.MetadataConfigurations
{
    /// <summary>
    /// Holds one text option for each metadata field that an exporter writes.
    /// </summary>
    public class MetadataConfiguration : Configuration
    {
        public MetadataConfiguration(ConfigurationManager configurationManager, String id)
            : base(configurationManager, id)
        {
        }
    }
}
