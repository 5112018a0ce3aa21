/*
 * Defines a component configuration that has no XML configuration type of its own.
 */
using System;
using System.Linq;
using Obratia.Outrun.Ico.ConfigurationLibrary;

using Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses;

namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
    /// <summary>
    /// Class for the re-use of values from one configuration into another.
    /// </summary>
    public class CustomComponentConfiguration : ComponentConfiguration
    {
        /// <summary>
        /// Passes every argument straight to ComponentConfiguration together with
        /// XmlConfigurationTypes.undefined, and adds no other members.
        /// </summary>
        public CustomComponentConfiguration(ConfigurationManager configurationManager, String id, guisGui guiInstance, info infoInstance)
            : base(configurationManager, id, guiInstance, infoInstance, XmlConfiguration.XmlConfigurationTypes.undefined)
        {
        }
    }
}
