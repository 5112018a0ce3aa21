/*
 * Caption video filter configuration. Apart from a public option id constant, construction and
 * post-initialization pass straight through VideoFilterConfiguration, so it is typed as a filter
 * and its format lists stay empty.
 */
using System;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;

namespace Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations.Handlers
{
    public class CaptionFilter : VideoFilterConfiguration
    {
        public const string PATH_OPTION_ID = "source_url";

        public CaptionFilter(ConfigurationManager configurationManager, String id, guisGui guiInstance, GeneratedClasses.info infoInstance)
            : base(configurationManager, id, guiInstance, infoInstance)
        {
        } 

        public override void PerformPostInitialization()
        {
            base.PerformPostInitialization();
        }
    }
}
