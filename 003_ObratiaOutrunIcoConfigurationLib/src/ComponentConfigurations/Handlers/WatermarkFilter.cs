using System;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;

namespace Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations.Handlers
{
    /// <summary>
    /// Video filter that lays a picture (option "source_url") over the main chain.
    /// </summary>
    public class WatermarkFilter : VideoFilterConfiguration
    {
        public WatermarkFilter(ConfigurationManager configurationManager, String id, guisGui guiInstance, GeneratedClasses.info infoInstance)
            : base(configurationManager, id, guiInstance, infoInstance)
        {
        }
    }
}
