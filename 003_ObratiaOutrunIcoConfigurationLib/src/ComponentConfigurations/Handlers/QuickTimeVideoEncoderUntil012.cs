using System;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;

namespace Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations.Handlers
{
    /// <summary>
    /// TEMPORARY, only until 012_ObratiaEpisode is in the build: QuickTimeVideoEncoder.cs needs
    /// 012's QTML and QuickTimeDialogs, so it stays out of the compile until then and this bare
    /// class lets the factory build. It goes when QuickTimeVideoEncoder.cs comes in.
    /// </summary>
    public class QuickTimeVideoEncoder : VideoEncoderConfiguration
    {
        public QuickTimeVideoEncoder(ConfigurationManager configurationManager, String id, guisGui guiInstance, GeneratedClasses.info infoInstance)
            : base(configurationManager, id, guiInstance, infoInstance)
        {
        }
    }
}
