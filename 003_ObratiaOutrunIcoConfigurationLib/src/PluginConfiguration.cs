using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OutrunGui;
using Obratia.Outrun.Utilities.Logging;
using Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations;
using System.Security.Cryptography;


namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
    /// <summary>
    /// This class acts as a data model for plugin configurations
    /// </summary>
    public class PluginConfiguration : Configuration
    {
        /// <summary>
        /// The gui part of the plugin description, kept next to its properties part and exposed
        /// through GuisInstance.
        /// </summary>
        private guisGui guiInstance;
        private Properties configurationProperties;

        public Properties ConfigurationProperties
        {
            get { return configurationProperties; }
            set { configurationProperties = value; }
        }


        /// <summary>
        /// Construct and set various properties
        /// </summary>
        /// <param name="configurationManager">instance of the configuration manager</param>
        /// <param name="id">configuration id</param>
        /// <param name="guiInstance">stores the gui portion of the properties</param>
        /// <param name="configurationProperties">stores the properties portion of the properties</param>
        public PluginConfiguration(ConfigurationManager configurationManager, string id, guisGui guiInstance, Properties configurationProperties)
            : base(configurationManager, id)
        {
            // Set parameters
            this.guiInstance = guiInstance;
            // Assigned through the property so both constructor arguments are stored before the
            // type is set below.
            ConfigurationProperties = configurationProperties;

            // Set type
            ConfigurationType = ConfigurationTypes.XmlConfiguration;
        }

        public guisGui GuisInstance
        {
            get { return guiInstance; }
            set { guiInstance = value; }
        }

        /// <summary>
        /// Writes an option's new value into the values it was read from (the inner
        /// "configuration", else the outer one), which are what is saved and submitted. Options
        /// not yet added are still being generated and write nothing.
        /// </summary>
        public override void ValueChanged(Option changedOption)
        {
            if (!Options.ContainsKey(changedOption.Id))
                return;
            Properties values = configurationProperties.getProperties("configuration");
            (values.getProperties("configuration") ?? values).set_create_referenced(changedOption.Id, Property.PropertyFromObject(changedOption.Value.Value));
        }


    }
}
