using System;

namespace Obratia.Outrun.Ico.ConfigurationLibrary.MetadataConfigurations
{
    /// <summary>
    /// The group that shows the current exporter's metadata configuration.
    /// </summary>
    public class MetadataConfigurationGroup : ConfigurationGroup
    {
        public MetadataConfigurationGroup(ConfigurationManager configurationManager, String id)
            : base(configurationManager, id)
        {
        }
    }
}
