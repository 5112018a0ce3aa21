/*
 * An XmlConfiguration that forwards the manager, id, GUI and info instances to its base
 * constructor and adds no behavior of its own.
 */
using System;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses;


namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
    public class DeploymentConfiguration : XmlConfiguration
    {
        public DeploymentConfiguration(ConfigurationManager configurationManager, String id, guisGui guiInstance, info infoInstance)
            : base(configurationManager, id, guiInstance, infoInstance){}
    }

}
