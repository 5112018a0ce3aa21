using System;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;

namespace Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations
{
    /// <summary>
    /// A second resize filter, built from the same "size" gui, that scales the watermark picture.
    /// </summary>
    public class WatermarkResizeFilterConfiguration : ResizeFilterConfiguration
    {
        public WatermarkResizeFilterConfiguration(ConfigurationManager configurationManager, String id, guisGui guiInstance, GeneratedClasses.info infoInstance)
            : base(configurationManager, id, guiInstance, infoInstance)
        {
        }
    }
}
