/*
 * Holds a named set of options keyed by id; the configuration registers itself with a
 * configuration manager when constructed and unregisters on Dispose. Static helpers split compound
 * "configuration.option" ids. GetOption hands a lookup for another configuration id to that
 * configuration through the manager. The enabled state cascades to every option, and enablers and
 * external value setters let one option change another option's enabled state or value. Subclasses
 * customize behavior through empty virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;
using Obratia.Outrun.Utilities.Logging;

namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
    public class Configuration : ConfigurationBase
    {
        #region Public Field Definitions

        /// <summary>
        /// Separates the configuration part from the option part of a compound id, as in
        /// "enc.bitrate".
        /// </summary>
        public const string ID_DELIMITER = ".";

        #endregion

        #region Non-public Field Definitions

        // Member Variables

        private string id;
        private string name;
        private Dictionary<string, Option> options = new Dictionary<string, Option>();
        private bool enabled = true;
        private ConfigurationTypes configurationType = ConfigurationTypes.undefined;
        private ConfigurationGroup configurationGroup;
        private ConfigurationManager configurationManager;
        private Dictionary<String, OptionGroup> rootOptionGroupDictionary = new Dictionary<string,OptionGroup>();

            // help
        private string helpLink = "";

        #endregion


        #region Properties

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public string HelpLink
        {
            get { return helpLink; }
            set
            {
                helpLink = value;
                SendPropertyChanged("HelpLink");
            }
        }

        public ConfigurationGroup ConfigurationGroup
        {
            get { return configurationGroup; }
            set { configurationGroup = value; }
        }

        /// <summary>
        /// Replacing the dictionary does not re-parent or re-enable the options in it.
        /// </summary>
        public Dictionary<string, Option> Options
        {
            get { return options; }
            set { options = value; }
        }

        public String Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Only a real change has any effect. Every option's Enabled is overwritten with the new
        /// state, and then the event and the OnEnabledChanged hook follow, in that order.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    // push to options?
                    foreach (Option o in options.Values)
                    {
                        o.Enabled = enabled;
                    }
                    SendPropertyChanged("Enabled");
                    
                    OnEnabledChanged();
                }
            }
        }

        public ConfigurationTypes ConfigurationType
        {
            get { return configurationType; }
            set { configurationType = value; }
        }

        public ConfigurationManager ConfigurationManager
        {
            get { return configurationManager; }
        }

        public Dictionary<String, OptionGroup> RootOptionGroupDictionary
        {
            get { return rootOptionGroupDictionary; }
            set { rootOptionGroupDictionary = value; }
        }

        #endregion

        public enum ConfigurationTypes
        {
            undefined,
            XmlConfiguration
        }

        #region Construction and Finalization

        /// <summary>
        /// Registration happens before any subclass constructor body runs, so values those bodies
        /// assign are still unset when the manager receives the instance.
        /// </summary>
        public Configuration(ConfigurationManager _configurationManager, String _id)
        {
            configurationManager = _configurationManager;
            Id = _id;
            configurationManager.RegisterConfiguration(this, true);
        }

        #endregion

        #region Non-public Methods

        /// <summary>
        /// Only unregisters from the manager; the options are left as they are.
        /// </summary>
        public void Dispose()
        {
            configurationManager.RemoveConfiguration(this);
        }

        /// <summary>
        /// Rethrows a missing key with the id in the message, keeping the original exception as the
        /// inner one.
        /// </summary>
        public Option GetOptionById(String id)
        {
            try
            {
                return Options[id];
            }
            catch (KeyNotFoundException e)
            {
                throw new KeyNotFoundException("option id not found: " + id, e);
            }
        }

        /// <summary>
        /// The index follows the order of Options.Values, which Dictionary does not define; an
        /// out-of-range index throws IndexOutOfRangeException.
        /// </summary>
        public Option GetOptionByIndex(int index)
        {
            return GetOptionsAsArray()[index];
        }

        public Option[] GetOptionsAsArray()
        {
            Option[] oArray = new Option[Options.Count];
            Options.Values.CopyTo(oArray, 0);
            return oArray;
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Returns the text before the first delimiter: "enc.bitrate" gives "enc", and "bitrate"
        /// gives itself. Empty segments are dropped, so ".bitrate" gives "bitrate".
        /// </summary>
        public static string ParseConfigurationId(string complexId)
        {
            if (complexId.Contains(Configuration.ID_DELIMITER))
            {
                string[] split = complexId.Split(new string[] { Configuration.ID_DELIMITER }, StringSplitOptions.RemoveEmptyEntries);
                return split[0];
            }
            else
            {
                return complexId;
            }
        }

        /// <summary>
        /// Returns the second segment: "enc.bitrate" gives "bitrate", and "a.b.c" gives "b". Both
        /// sides of the delimiter need text, because "enc." leaves no second element.
        /// </summary>
        public static string ParseOptionId(string complexId)
        {
            if (complexId.Contains(Configuration.ID_DELIMITER))
            {
                string[] split = complexId.Split(new string[] { Configuration.ID_DELIMITER }, StringSplitOptions.RemoveEmptyEntries);
                return split[1];
            }
            else
            {
                return complexId;
            }
        }

        public static bool IsExtendedOptionId(string optionId)
        {
            if (optionId.Contains(Configuration.ID_DELIMITER))
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Public Virtual Methods

        /// <summary>
        /// The virtual members below do nothing by default; subclasses override the ones they need.
        /// </summary>
        public virtual String GetSummary()
        {
            return "";
        }

        public virtual void Reset()
        {
        }

        public virtual void PerformPostInitialization()
        {
        }

        public virtual void OnEnabledChanged()
        {
        }

        public virtual void ValueChanged(Option changedOption)
        {
        }

        public virtual void OnOptionEvent(Option changedOption, ConfigurationEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Returns empty regardless of HelpLink.
        /// </summary>
        public String GetHelp()
        {
            return "";
        }

        /// <summary>
        /// A foreign configuration id is resolved through the manager, and the call repeats on that
        /// configuration, which then matches its own id. A missing option is logged as a warning,
        /// and then the indexer throws KeyNotFoundException.
        /// </summary>
        public Option GetOption(String configurationId, String optionId)
        {
            if (configurationId != id)
            {
                Configuration c = configurationManager.GetConfigurationById(configurationId);
                return c.GetOption(configurationId, optionId);
            }
            if (!options.ContainsKey(optionId))
            {
                Logger.Log(Logger.LogLevel.WARNING, "Option (" + optionId + ") does not exist in the Configuration (" + configurationId + ")");
            }
            return options[optionId];
        }

        /// <summary>
        /// Logs and rethrows when the id already exists, so the dictionary is unchanged on failure.
        /// </summary>
        public void AddOption(Option option)
        {
            try
            {
                Options.Add(option.Id, option);
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogLevel.WARNING, "Option (" + option.Id + ") cannot be added to Configuration (" + Id + "), duplicate keys?");
                throw e;
            }
        }

        public void PerformEnabling(OptionEnabler enabler)
        {
            PerformEnabling(enabler, false);
        }

        /// <summary>
        /// Sets the target option's Enabled to the enabler's IsEnabling flag, negated when invert
        /// is true; IsEnabling true with invert true disables the option.
        /// </summary>
        public void PerformEnabling(OptionEnabler enabler, bool invert)
        {
            Option o = GetOption(enabler.ConfigurationId, enabler.OptionId);
            if (invert)
            {
                o.Enabled = !enabler.IsEnabling;
            }
            else
            {
                o.Enabled = enabler.IsEnabling;
            }
        }

        internal void ApplyExternalValueSetter(Option parentOption, ExternalValueSetter valueSetter)
        {
            try
            {
                // When the ids differ and no registered key matches exactly, the setter's
                // ConfigurationId is rewritten in place to the first registered key that contains
                // it as a substring. Later calls with the same setter then use the full key.
                if (valueSetter.ConfigurationId != Id && !ConfigurationManager.ConfigurationDictionary.Keys.Contains(valueSetter.ConfigurationId))
                {
                    // normalizing config id, since video booleans dont contain copies, just instances (tempfix)
                    foreach (String key in ConfigurationManager.ConfigurationDictionary.Keys)
                    {
                        // Keys are checked in dictionary order, and the first one containing the
                        // id wins; an id of "scale" would match "scale_1".
                        if (key.Contains(valueSetter.ConfigurationId))
                        {
                            valueSetter.ConfigurationId = key;
                            break;
                        }
                    }
                }

                Option o = GetOption(valueSetter.ConfigurationId, valueSetter.OptionId);
                
                object setTo = valueSetter.Value.Value;
                // The "!same!" marker copies the parent option's current value in place of the
                // setter's own value.
                if (valueSetter.Value.StringValue == "!same!")
                {
                    setTo = parentOption.Value.Value;
                }
                o.SetValue(setTo, false);
            }
            catch (Exception e)
            {
                // Every failure, including an unknown option, is logged and swallowed, so the
                // caller sees no exception.
                Logger.Log(Logger.LogLevel.ERROR, this, "ApplyExternalValueSetter: " + valueSetter.OptionId + ", (this) option id: " + id + Environment.NewLine + e);
            }
        }

        /// <summary>
        /// Round-trips the object through BinaryFormatter in memory, so every type in the graph
        /// must be serializable. NonSerialized fields, such as the PropertyChanged handler list,
        /// come back null, leaving the clone without subscribers. The stream is rewound first;
        /// otherwise reading would start at its end.
        /// </summary>
        public static object DeepClone(object source)
        {
            MemoryStream m = new MemoryStream();
            BinaryFormatter b = new BinaryFormatter();
            b.Serialize(m, source);
            m.Position = 0;
            return (b.Deserialize(m));
        }
    }
}
