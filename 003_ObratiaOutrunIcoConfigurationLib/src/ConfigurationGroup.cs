using System;
using System.Collections.Generic;

namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
    /// <summary>
    /// An ordered list of configurations, one of them active, with child groups by id. It
    /// registers itself with its ConfigurationManager when constructed.
    /// </summary>
    public class ConfigurationGroup : ConfigurationBase
    {
        #region Non-public Field Definitions

        protected ConfigurationManager configurationManager;

        private String id;
        private String title;
        private List<Configuration> configurations = new List<Configuration>();
        private Dictionary<String, ConfigurationGroup> configurationGroups = new Dictionary<String, ConfigurationGroup>();
        private Configuration activeConfiguration;

        #endregion

        #region Construction

        public ConfigurationGroup(ConfigurationManager _configurationManager, String _id)
        {
            configurationManager = _configurationManager;
            id = _id;
            configurationManager.RegisterConfigurationGroup(this);
        }

        #endregion

        #region Properties

        public String Id
        {
            get { return id; }
        }

        public String Title
        {
            get { return title; }
            set
            {
                title = value;
                SendPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Slots left empty by InsertOrReplace hold null.
        /// </summary>
        public List<Configuration> Configurations
        {
            get { return configurations; }
        }

        public Dictionary<String, ConfigurationGroup> ConfigurationGroups
        {
            get { return configurationGroups; }
        }

        public Configuration ActiveConfiguration
        {
            get { return activeConfiguration; }
            set
            {
                activeConfiguration = value;
                SendPropertyChanged("ActiveConfiguration");
            }
        }

        #endregion

        #region Methods

        public void Add(Configuration configuration)
        {
            configurations.Add(configuration);
            SendPropertyChanged("Configurations");
        }

        public void InsertConfiguration(int index, Configuration configuration)
        {
            configurations.Insert(index, configuration);
            SendPropertyChanged("Configurations");
        }

        /// <summary>
        /// Puts the configuration, or null, into the slot at index; the list grows with empty
        /// slots up to it.
        /// </summary>
        public void InsertOrReplace(int index, Configuration configuration)
        {
            while (configurations.Count <= index)
            {
                configurations.Add(null);
            }
            configurations[index] = configuration;
            SendPropertyChanged("Configurations");
        }

        /// <summary>
        /// A configuration that is not in the group is left alone and nothing is put in.
        /// </summary>
        public void ReplaceConfiguration(Configuration oldConfiguration, Configuration newConfiguration)
        {
            int index = configurations.IndexOf(oldConfiguration);
            if (index >= 0)
            {
                configurations[index] = newConfiguration;
                SendPropertyChanged("Configurations");
            }
        }

        public void Sort(Comparison<Configuration> comparison)
        {
            configurations.Sort(comparison);
        }

        /// <summary>
        /// One line for each enabled configuration with a summary, then, when includeChildGroups is
        /// set, those of the child groups.
        /// </summary>
        public String GetSummary(bool includeChildGroups)
        {
            String summary = "";
            foreach (Configuration configuration in configurations)
            {
                if (configuration != null && configuration.Enabled && configuration.GetSummary() != "")
                {
                    summary += configuration.GetSummary() + Environment.NewLine;
                }
            }
            if (includeChildGroups)
            {
                foreach (ConfigurationGroup group in configurationGroups.Values)
                {
                    summary += group.GetSummary(true);
                }
            }
            return summary;
        }

        #endregion
    }
}
