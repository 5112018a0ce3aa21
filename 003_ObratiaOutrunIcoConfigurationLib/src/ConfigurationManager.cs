/*
 * Keeps configurations, configuration groups and filters keyed by id, links filters to the options
 * that list them, and records directly set option values in a bounded undo/redo history. Startup
 * runs through PerformPostInitialization. It resets configurations, registers filter listeners,
 * applies defaults and runs each configuration's own post-initialization, and only then attaches
 * the value and state handlers. Afterwards a directly set value change reaches
 * RegisterOptionValueChanged, which trims redo entries, appends history entries and raises
 * OptionChanged. Undo and Redo move currentUndoObject along undoList and reapply the stored value
 * with isDirectlySet false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;

namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
    public class ConfigurationManager
    {

        /// <summary>
        /// Configurations by Id. RegisterConfiguration refuses a duplicate Id unless told to
        /// replace it.
        /// </summary>
        private Dictionary<String, Configuration> configurationDictionary = new Dictionary<String, Configuration>();
        /// <summary>
        /// Current filter per Id. RegisterFilter replaces an existing entry with the same Id.
        /// </summary>
        private Dictionary<String, Filter> filterDictionary = new Dictionary<String, Filter>();
        /// <summary>
        /// Options waiting on each filter Id. The entries are kept even while no filter with that
        /// Id is registered, so a filter registered later is applied to them at once.
        /// </summary>
        private Dictionary<String, List<Option>> filterListenersDictionary = new Dictionary<String, List<Option>>();

        private Dictionary<String, ConfigurationGroup> configurationGroupDictionary = new Dictionary<String, ConfigurationGroup>();
        /// <summary>
        /// Ordered history of option values. currentUndoObject marks the position, and the entries
        /// after it are the redo steps.
        /// </summary>
        private LinkedList<UndoObject> undoList = new LinkedList<UndoObject>();
        private UndoObject currentUndoObject;

        public ConfigurationManager() { }

        #region Properties

        /// <summary>
        /// Options whose pre-change value is already in the history. Options are only ever added
        /// here, so each option's original value is stored once for the manager's lifetime.
        /// </summary>
        List<Option> undoOptionList = new List<Option>();
        /// <summary>
        /// Caps history entries, not user actions, because an option's first recorded change can
        /// add two entries.
        /// </summary>
        const int NUMBER_OF_UNDOS = 50;

        public Dictionary<String, List<Option>> FilterListenersDictionary
        {
            get { return filterListenersDictionary; }
            set { filterListenersDictionary = value; }
        }

        public Dictionary<String, Filter> FilterDictionary
        {
            get { return filterDictionary; }
            set { filterDictionary = value; }
        }

        public Dictionary<String, Configuration> ConfigurationDictionary
        {
            get { return configurationDictionary; }
            set { configurationDictionary = value; }
        }

        private LinkedList<UndoObject> UndoList
        {
            get { return undoList; }
            set { undoList = value; }
        }

        public Dictionary<String, ConfigurationGroup> ConfigurationGroupDictionary
        {
            get { return configurationGroupDictionary; }
            set { configurationGroupDictionary = value; }
        }

        #endregion

        #region Configuration Manager Methods

        /// <summary>
        /// Returns null for an unknown Id rather than throwing.
        /// </summary>
        public Configuration GetConfigurationById(String configurationId)
        {
            if (ConfigurationDictionary.ContainsKey(configurationId))
            {
                return ConfigurationDictionary[configurationId];
            }
            return null;
        }

        /// <summary>
        /// A missing or null Id makes the indexer throw, and the catch turns that into a null
        /// result.
        /// </summary>
        public ConfigurationGroup GetConfigurationGroupById(String configurationGroupId)
        {
            try
            {
                return ConfigurationGroupDictionary[configurationGroupId];
            }
            catch (Exception e) { }
            return null;
        }

        public void RegisterConfiguration(Configuration configuration)
        {
            RegisterConfiguration(configuration, false);
        }

        /// <summary>
        /// With replace true, an existing entry with the same Id is dropped first; otherwise a
        /// duplicate throws ArgumentException. Subscribing to PropertyChanged lets changes of
        /// Enabled surface as ConfigurationStateChanged.
        /// </summary>
        public void RegisterConfiguration(Configuration configuration, bool replace)
        {
            if (ConfigurationDictionary.ContainsKey(configuration.Id))
            {
                if (replace)
                {
                    ConfigurationDictionary.Remove(configuration.Id);
                }
                else
                {
                    throw new ArgumentException("configuration already added: " + configuration.Id);
                }
            }
            ConfigurationDictionary.Add(configuration.Id, configuration);
            configuration.PropertyChanged += new PropertyChangedEventHandler(configuration_PropertyChanged);
        }
        public event OptionChanged OptionChanged;


        public event OptionChanged OptionStateChanged;
        public event ConfigurationChanged ConfigurationStateChanged;
        /// <summary>
        /// Forwards only changes of the Enabled property, passing the configuration as sender and
        /// null as the event arguments.
        /// </summary>
        private void configuration_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Enabled"))
            {
                if (ConfigurationStateChanged != null)
                {
                    ConfigurationStateChanged.Invoke(sender, null);
                }
            }
        }

        /// <summary>
        /// Reverses what registration and PerformPostInitialization attached. It unsubscribes from
        /// PropertyChanged and detaches the manager's handlers from every option before dropping
        /// the entry.
        /// </summary>
        public void RemoveConfiguration(Configuration configuration)
        {
            configuration.PropertyChanged -= new PropertyChangedEventHandler(this.configuration_PropertyChanged);
            UnregisterListeners(configuration);
            ConfigurationDictionary.Remove(configuration.Id);
        }

        public void RegisterConfigurationGroup(ConfigurationGroup configurationGroup)
        {
            if (ConfigurationGroupDictionary.ContainsKey(configurationGroup.Id))
            {
                throw new ArgumentException("configuration group already added: " + configurationGroup.Id);
            }
            ConfigurationGroupDictionary.Add(configurationGroup.Id, configurationGroup);
        }

        public void RemoveConfigurationGroup(ConfigurationGroup configurationGroup)
        {
            ConfigurationGroupDictionary.Remove(configurationGroup.Id);
        }

        public void RemoveConfigurationGroup(String id)
        {
            ConfigurationGroupDictionary.Remove(id);
        }
        /// <summary>
        /// Drops the filter and tells each option listening on its Id to remove its item filter.
        /// The listener list stays in place for a later filter with the same Id.
        /// </summary>
        public void RemoveFilter(Filter filter)
        {
            filterDictionary.Remove(filter.Id);
            // Nothing to clear if no option ever listened to this filter id.
            if (!filterListenersDictionary.ContainsKey(filter.Id))
            {
                return;
            }
            foreach (Option option in filterListenersDictionary[filter.Id])
            {
                option.RemoveOptionItemsFilter();
            }
        }
        /// <summary>
        /// Re-registering an Id first clears the old filtering through RemoveFilter, then stores
        /// the new filter and applies it to each listening option.
        /// </summary>
        public void RegisterFilter(Filter filter)
        {
            if (filterDictionary.ContainsKey(filter.Id))
            {
                RemoveFilter(filter);
            }
            filterDictionary.Add(filter.Id, filter);
            if (filterListenersDictionary.ContainsKey(filter.Id))
            {
                foreach (Option option in filterListenersDictionary[filter.Id])
                {
                    option.FilterOptionItems(filter);
                }
            }
        }
        /// <summary>
        /// Listener lists are created on demand. If the filter already exists it is applied to the
        /// option straight away; otherwise RegisterFilter applies it later. Registering the same
        /// option twice adds it twice.
        /// </summary>
        public void RegisterFilterListener(String filterId, Option option)
        {
            if (!FilterListenersDictionary.ContainsKey(filterId))
            {
                FilterListenersDictionary.Add(filterId, new List<Option>());
            }
            FilterListenersDictionary[filterId].Add(option);
            if (filterDictionary.ContainsKey(filterId))
            {
                option.FilterOptionItems(filterDictionary[filterId]);
            }
        }
        public void PerformPostInitialization()
        {
            foreach (Configuration configuration in ConfigurationDictionary.Values)
            {
                // Each configuration is reset before its options are linked to the filter ids in
                // their FilteredBy lists.
                configuration.Reset();
                foreach(Option option in configuration.Options.Values)
                {
                    foreach (String filterId in option.FilteredBy)
                    {
                        RegisterFilterListener(filterId, option);
                    }
                }
            }
            // Defaults are applied before the manager's value handlers are attached below.
            SetDefaultValues();
            // The loop runs over a copied array, so changes to ConfigurationDictionary made during
            // a configuration's post-initialization do not invalidate the enumeration.
            Configuration[] configurationArray = new Configuration[ConfigurationDictionary.Count];
            this.ConfigurationDictionary.Values.CopyTo(configurationArray, 0);
            foreach (Configuration configuration in configurationArray)
            {
                try
                {
                    configuration.PerformPostInitialization();
                }
                catch (Exception e)
                {
                    // A failing configuration is written to the console, and the remaining
                    // configurations still run.
                    Console.WriteLine(e);
                }

            }
            foreach (Configuration configuration in ConfigurationDictionary.Values)
            {
                // Detaching first keeps a repeated call from subscribing the same handlers twice.
                this.UnregisterListeners(configuration);
                foreach (Option option in configuration.Options.Values)
                {
                    option.OptionOptionValueChanged += new OptionChanged(RegisterOptionValueChanged);
                    option.OptionStateChanged += new OptionChanged(this.option_OptionStateChanged);
                }
            }
        }

        /// <summary>
        /// Sets each option that has a non-null default, passing true as the direct-set flag. A
        /// failure is logged with the configuration and option Id, and the loop continues with the
        /// next option.
        /// </summary>
        public void SetDefaultValues()
        {
            foreach (Configuration configuration in ConfigurationDictionary.Values)
            {
                foreach (Option option in configuration.Options.Values)
                {
                    try
                    {
                        if (option.DefaultValue.Value != null)
                        {
                            option.SetValue(option.DefaultValue.Value, true);
                        }
                    }
                    catch (Exception e)
                    {
                        Obratia.Outrun.Utilities.Logging.Logger.Log(Obratia.Outrun.Utilities.Logging.Logger.LogLevel.ERROR, this, "Setting of default value failed: " + option.ParentConfiguration.Id + " - " + option.Id + " - " + e.ToString());
                    }
                }
            }
        }

        private void option_OptionStateChanged(object sender, ConfigurationEventArgs e)
        {
            if (OptionStateChanged != null)
            {
                OptionStateChanged.Invoke(sender, e);
            }
        }

        /// <summary>
        /// Removing newly built delegates works because delegates with the same target and method
        /// compare equal. Removing a handler that was never added does nothing.
        /// </summary>
        private void UnregisterListeners(Configuration configuration)
        {
            foreach (Option option in configuration.Options.Values)
            {
                option.OptionStateChanged -= new OptionChanged(option_OptionStateChanged);
                option.OptionOptionValueChanged -= new OptionChanged(RegisterOptionValueChanged);
            }
        }

        /// <summary>
        /// Changes with IsDirectlySet false are ignored entirely and do not raise OptionChanged.
        /// </summary>
        private void RegisterOptionValueChanged(object sender, ConfigurationEventArgs e)
        {

            if (e.IsDirectlySet)
            {

                #region Undo list
                Option option = ((Option)sender);

                #region Remove Redo steps

                //Remove any "future" Undos
                if (currentUndoObject != null)
                {
                    // Find matches this exact UndoObject because the class keeps reference
                    // equality. Every node after it is dropped, so a new change made after Undo
                    // discards the redo steps.
                    LinkedListNode<UndoObject> node = undoList.Find(this.currentUndoObject);
                    while (node != null && node.Next != null)
                    {
                        undoList.Remove(node.Next);
                    }
                }

                #endregion

                #region Add Initial Value


                // The first recorded change of an option also stores the option's previous value,
                // so undoing that change can return to it. Example: an option at 5 is set to 7,
                // which adds entries 5 and 7 with 7 current; Undo then moves back to 5.
                if (!undoOptionList.Contains(option))
                {
                    undoOptionList.Add(option);

                    // The old value is wrapped with the option's value type, so it is parsed like
                    // the option's own values. If the old value was null, SetValue ignores it and
                    // no initial entry is added.
                    OptionValue oldOption = new OptionValue();
                    oldOption.ValueType = option.ValueType;
                    oldOption.SetValue(e.OldValue);

                    //Adds the original value to the list in case of the value going back to its original state
                    if (oldOption.Value != null)
                    {
                        currentUndoObject = new UndoObject((Option)sender, oldOption.CloneValue());
                        undoList.AddLast(currentUndoObject);
                    }
                }
                #endregion

                #region Add New Value
                // The check comes first because CloneValue calls GetType on the value. An entry
                // built from null keeps a null stored value, since OptionValue.SetValue ignores
                // null.
                if (option.Value.Value == null)
                {
                    Obratia.Outrun.Utilities.Logging.Logger.Log(Obratia.Outrun.Utilities.Logging.Logger.LogLevel.TRACE, "value is null, option: " + option.Id + " conf:" + option.ParentConfiguration.Id);
                    currentUndoObject = new UndoObject((Option)sender, null);
                }
                else
                {
                    currentUndoObject = new UndoObject((Option)sender, option.Value.CloneValue());
                }
                undoList.AddLast(currentUndoObject);


                #endregion
                // When the history exceeds NUMBER_OF_UNDOS, the oldest entry is dropped.
                if (undoList.Count > NUMBER_OF_UNDOS)
                {
                    undoList.RemoveFirst();
                }
                #endregion
                if (OptionChanged != null)
                {
                    OptionChanged.Invoke(sender, e);
                }
            }
        }

        #region Undo/Redo private Classes
        /// <summary>
        /// One history entry, holding an option and a value parsed to that option's value type when
        /// the entry is built. The value is stored with isDirectlySet false on a private
        /// OptionValue.
        /// </summary>
        class UndoObject
        {

            Option option;
            OptionValue value = new OptionValue();

            public UndoObject(Option _option, Object _value)
            {
                this.option = _option;
                this.value.ValueType = option.ValueType;
                value.SetValue(_value, false);
            }

            /// <summary>
            /// Writes the stored value back to the option as not directly set.
            /// </summary>
            public void ApplyValue()
            {
                this.option.SetValue(value.Value, false);
            }
        }
        #endregion

        #region Undo/Redo public functions
        /// <summary>
        /// Steps back one entry and applies it. Does nothing at the oldest entry or when there is
        /// no history yet.
        /// </summary>
        public void Undo()
        {
            LinkedListNode<UndoObject> node = undoList.Find(this.currentUndoObject);
            if (node != null && node.Previous != null)
            {
                this.currentUndoObject = node.Previous.Value;
                this.currentUndoObject.ApplyValue();
            }

        }

        /// <summary>
        /// Steps forward one entry and applies it. Does nothing when the current entry is the
        /// newest.
        /// </summary>
        public void Redo()
        {
            LinkedListNode<UndoObject> node = undoList.Find(this.currentUndoObject);
            if (node != null && node.Next != null)
            {

                this.currentUndoObject = node.Next.Value;
                this.currentUndoObject.ApplyValue();
            }
        }
        #endregion
        #endregion

    }
}
