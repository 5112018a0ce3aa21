/*
 * Binds a component's parsed gui and info objects to a configuration typed as a filter. The
 * post-initialization override only defers to the base, so it behaves as ComponentConfiguration
 * does.
 */
using System;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;

namespace Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations
{
    public class AnyFilterConfiguration : ComponentConfiguration
    {
        #region constructors
        public AnyFilterConfiguration(ConfigurationManager configurationManager, String id, guisGui guiInstance, GeneratedClasses.info infoInstance)
            : base(configurationManager, id, guiInstance, infoInstance, XmlConfigurationTypes.filter)
        {
        }
        #endregion

        public override void PerformPostInitialization()
        {
            base.PerformPostInitialization();
        }
    }
}
