using System;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;

namespace Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations
{
    /// <summary>
    /// The resize ("size") video filter of the main chain.
    /// </summary>
    public class ResizeFilterConfiguration : VideoFilterConfiguration
    {
        public ResizeFilterConfiguration(ConfigurationManager configurationManager, String id, guisGui guiInstance, GeneratedClasses.info infoInstance)
            : base(configurationManager, id, guiInstance, infoInstance)
        {
        }
    }
}
