/*
 * Filter configuration with no behavior of its own; it inherits the filter typing and
 * post-initialization of AnyFilterConfiguration unchanged.
 */
using System;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;

namespace Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations.Handlers
{
    public class FineTimeFilter: AnyFilterConfiguration
    {
        public FineTimeFilter(ConfigurationManager configurationManager, String id, guisGui guiInstance, GeneratedClasses.info infoInstance)
            : base(configurationManager, id, guiInstance, infoInstance)
        {
        }
    }
}
