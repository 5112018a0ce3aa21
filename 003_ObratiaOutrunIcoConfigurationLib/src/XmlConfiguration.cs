/*
 * Extends Configuration with the parsed gui element and info object a configuration is built from,
 * and marks its kind as XML. The XML-specific type starts as undefined and is left for subclasses
 * to set.
 */
using System;
using Obratia.Outrun.Utilities.Logging;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;

namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
    public class XmlConfiguration : Configuration
    {
        public enum XmlConfigurationTypes
        {
            undefined,
            importer, exporter, filter, compressor, decoder, converter, packetizer, noncomponentGui
        }
        
        #region properties
        public GeneratedClasses.info InfoInstance
        {
            get { return infoInstance; }
            set { infoInstance = value; }
        }
        
        public guisGui GuisInstance
        {
            get { return guiInstance; }
            set { guiInstance = value; }
        }

        public XmlConfigurationTypes XmlConfigurationType
        {
            get { return xmlConfigurationType; }
            set { xmlConfigurationType = value; }
        }
        #endregion

        private guisGui guiInstance;
        private GeneratedClasses.info infoInstance;
        private XmlConfigurationTypes xmlConfigurationType = XmlConfigurationTypes.undefined;

        /// <summary>
        /// The base constructor registers this instance with the manager before these fields are
        /// assigned, so the gui and info objects are still null at registration time.
        /// </summary>
        public XmlConfiguration(ConfigurationManager configurationManager, String id, guisGui guiInstance, GeneratedClasses.info infoInstance)
            : base(configurationManager, id)
        {
            this.guiInstance = guiInstance;
            this.infoInstance = infoInstance;
            ConfigurationType = ConfigurationTypes.XmlConfiguration;
        }
    }
}
