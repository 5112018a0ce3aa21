/*
 * Video encoder configuration that only passes through to EncoderConfiguration, so it is typed as
 * a compressor and binds the shared encoding task during post-initialization.
 */
using System;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;

namespace Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations
{
    public class VideoEncoderConfiguration : EncoderConfiguration
    {
        public VideoEncoderConfiguration(ConfigurationManager configurationManager, String id, guisGui guiInstance, GeneratedClasses.info infoInstance)
            : base(configurationManager, id, guiInstance, infoInstance)
        {
        }

        public override void PerformPostInitialization()
        {
            base.PerformPostInitialization();
        }
    }
}
