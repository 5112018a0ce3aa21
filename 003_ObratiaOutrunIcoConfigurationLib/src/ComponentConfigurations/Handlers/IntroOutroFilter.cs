using System;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;

namespace Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations.Handlers
{
    /// <summary>
    /// Filter that puts an intro and an outro clip (options intro_url and outro_url) around the
    /// main chain. One instance serves both media, so the job writer switches its MediaType and
    /// SubType between the video and the audio chain.
    /// </summary>
    public class IntroOutroFilter : ComponentConfiguration
    {
        public IntroOutroFilter(ConfigurationManager configurationManager, String id, guisGui guiInstance, GeneratedClasses.info infoInstance)
            : base(configurationManager, id, guiInstance, infoInstance, XmlConfigurationTypes.filter)
        {
        }
    }
}
