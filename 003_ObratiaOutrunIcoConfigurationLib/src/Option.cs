using System;
using System.Collections.Generic;
using System.Linq;
using Obratia.Outrun.Utilities.Logging;


namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
    /// <summary>
    /// A single configurable setting: its value, the items it may take, and the enablers, filters
    /// and external value setters attached to the selected item.
    /// </summary>
    public class Option : ConfigurationBase, ICloneable
    {
        public Option(Configuration _parentConfiguration, string _id)
        {
            ParentConfiguration = _parentConfiguration;
            Id = _id;
            value.OptionValueChanged += new OptionChanged(OptionValueChangedHandler);
        }

        public void Dispose()
        {
            // Removing a new delegate over the same instance method works because delegates
            // compare by target and method.
            value.OptionValueChanged -= new OptionChanged(OptionValueChangedHandler);
        }

        public object Clone()
        {
            return Configuration.DeepClone(this);
        }

        /// <summary>
        /// Handles option enablers/updating and option validity updating that are triggered by option value change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OptionValueChangedHandler(object sender, ConfigurationEventArgs e)
        {
            foreach (OptionItem item in OptionItems)
            {
                // Only the item equal to the new value changes enablers and filters; if no item
                // matches, those from the previous item stay in force. Throws if an item's value
                // is null.
                if (item.Value.Value.Equals(Value.Value))
                {
                    //Get this set if enablers and apply them
                    Logger.Log(Logger.LogLevel.trace, "Clear Enablers: " + Id);
                    foreach (OptionEnabler populatedEnabler in RegisteredEnablers)
                    {
                        // Enablers from the previous selection are undone before the new item's
                        // enablers are applied, so the two sets never stack.
                        ParentConfiguration.PerformEnabling(populatedEnabler, true);
                    }
                    RegisteredEnablers.Clear();

                    Logger.Log(Logger.LogLevel.trace, "Apply Enablers: " + Id + ", Item Value: " + Value.Value);
                    foreach (OptionEnabler populatedEnabler in item.Enablers)
                    {
                        ParentConfiguration.PerformEnabling(populatedEnabler);
                        RegisteredEnablers.Add(populatedEnabler);
                    }

                    //Get this set of filters and apply them
                    Logger.Log(Logger.LogLevel.trace, "Reset Filters: " + Id + ", Item Value: " + Value.Value);
                    // Iterates over a copy because ResetFilter removes from RegisteredFilters.
                    foreach (Filter appliedFilter in RegisteredFilters.ToArray<Filter>())
                    {
                        ResetFilter(appliedFilter);
                    }
                    RegisteredFilters.Clear();

                    Logger.Log(Logger.LogLevel.trace, "Apply Filters: " + Id + ", Item Value: " + Value.Value);
                    foreach (Filter populatedFilter in item.Filters)
                    {
                        ApplyFilter(populatedFilter);
                    }

                    //Get any external value setters
                    Logger.Log(Logger.LogLevel.trace, "Set External Values: " + Id + ", Item Value: " + Value.Value);
                    foreach (ExternalValueSetter populatedValueSetter in item.ExternalValueSetters)
                    {
                        ParentConfiguration.ApplyExternalValueSetter(this, populatedValueSetter);
                    }
                }
            }

            // The parent configuration is told before this option's own subscribers.
            parentConfiguration.ValueChanged(this);



            OnOptionOptionValueChanged(e);
        }

        public event OptionChanged OptionConfigurationChanged;

        public void SendEvent(ConfigurationEventArgs e)
        {
            ParentConfiguration.OnOptionEvent(this, e);
        }

        protected virtual void OnOptionConfigurationChanged(ConfigurationEventArgs e)
        {
            if (OptionConfigurationChanged != null)
            {
                OptionConfigurationChanged(this, e);
            }
        }

        public event OptionChanged OptionStateChanged;

        protected virtual void OnOptionStateChanged(ConfigurationEventArgs e)
        {
            if (OptionStateChanged != null)
            {
                OptionStateChanged(this, e);
            }
        }

        public event OptionChanged OptionOptionValueChanged;

        protected virtual void OnOptionOptionValueChanged(ConfigurationEventArgs e)
        {
            if (OptionOptionValueChanged != null)
            {
                OptionOptionValueChanged(this, e);
            }
        }

        /// <summary>
        /// Enabled is a counter rather than a flag: each disable decrements it and each enable
        /// raises it by one up to 1, so two disables need two enables to show as enabled again.
        /// </summary>
        private int enabledCounter = 1;
        /// <summary>
        /// Returns this option's enabled state. True is enabled and false is disabled.
        /// </summary>
        public bool Enabled
        {
            get { if (enabledCounter == 1) { return true; } else { return false; } }
            set
            {
                bool oldValue = Enabled;

                if (value && enabledCounter < 1)
                {
                    enabledCounter++;
                }
                else if (!value)
                {
                    enabledCounter--;
                }

                // Events fire only when the visible state changes, not on every counter step.
                if (oldValue != Enabled)
                {
                    OnOptionStateChanged(new ConfigurationEventArgs());
                    SendPropertyChanged("Enabled");
                }
            }
        }

        private List<OptionItem> optionItems = new List<OptionItem>();

        /// <summary>
        /// Return all PossibleValues. No ordering is implied.
        /// </summary>
        public List<OptionItem> OptionItems
        {
            get { return optionItems; }
            set
            {
                // Replacing the list raises the configuration changed event; editing the list in
                // place does not.
                optionItems = value;
                OnOptionConfigurationChanged(new ConfigurationEventArgs());
            }
        }

        /// <summary>
        /// Checks if a given value exists in this options option item list
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool IsValueInOptionItems(object value)
        {
            foreach (OptionItem item in OptionItems)
            {
                if (item.Value.Value.Equals(value))
                {
                    return true;
                }
            }
            return false;
        }

        private string id;
        /// <summary>
        /// Unique identifier
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        private string title;
        /// <summary>
        /// Title used in displaying the option to the user
        /// </summary>
        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        private Configuration parentConfiguration;
        public Configuration ParentConfiguration
        {
            get { return parentConfiguration; }
            set { parentConfiguration = value; }
        }

        /// <summary>
        /// Sets value of this option and logs when it cannot be set
        /// </summary>
        /// <param name="_value"></param>
        public void SetValue(object _value)
        {
            // Errors from this overload are logged and swallowed, unlike the string and
            // two-argument overloads, which let them propagate.
            try
            {
                value.SetValue(_value);
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogLevel.error, this,
                    "Unable to set value: " + _value + ", option id: " + id + System.Environment.NewLine + e);
            }
        }

        public void SetValue(string _value)
        {
            value.SetValue(_value);
        }
        /// <summary>
        /// Sets value of this option
        /// </summary>
        /// <param name="value"></param>
        /// <param name="isDirectlySet">False to set value and call option filters. True to just set value without calling option filters.</param>
        public void SetValue(object _value, bool isDirectlySet)
        {
            value.SetValue(_value, isDirectlySet);
        }

        private OptionValue value = new OptionValue();
        /// <summary>
        /// Stores the value which represents the current user selection for this option.
        /// </summary>
        public OptionValue Value
        {
            get { return value; }
        }

        /// <summary>
        /// Id of other options that filter this one
        /// </summary>
        private List<string> filteredBy = new List<string>();

        public List<string> FilteredBy
        {
            get { return filteredBy; }
            set { filteredBy = value; }
        }

        /// <summary>
        /// Stores a possible value for this option in the default options (it is set in the configuration manager)
        /// </summary>
        private OptionValue defaultValue = new OptionValue();

        public OptionValue DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }

        /// <summary>
        /// Applied filters for this option
        /// </summary>
        private List<Filter> registeredFilters = new List<Filter>();

        /// <summary>
        /// Populated filters for this option
        /// </summary>
        public List<Filter> RegisteredFilters
        {
            get { return registeredFilters; }
            set { registeredFilters = value; }
        }

        /// <summary>
        /// Populated enablers for this option
        /// </summary>
        private List<OptionEnabler> registeredEnablers = new List<OptionEnabler>();

        public List<OptionEnabler> RegisteredEnablers
        {
            get { return registeredEnablers; }
            set { registeredEnablers = value; }
        }

        /// <summary>
        /// Controls used to visualize the option
        /// </summary>
        private List<OptionControl> optionControls = new List<OptionControl>();

        public List<OptionControl> OptionControls
        {
            get { return optionControls; }
            set { optionControls = value; }
        }

        private void ApplyFilter(Filter filter)
        {
            RegisteredFilters.Add(filter);
            parentConfiguration.ConfigurationManager.RegisterFilter(filter);
        }

        private void ResetFilter(Filter filter)
        {
            RegisteredFilters.Remove(filter);
            parentConfiguration.ConfigurationManager.RemoveFilter(filter);
        }

        public void FilterOptionItems(Filter filter)
        {
            foreach (OptionItem item in OptionItems)
            {
                // Items are disabled first and only those whose value equals one of the filter's
                // values are enabled again; an empty filter disables every item.
                item.Enabled = false;
            }

            foreach (OptionValue sourceValue in filter.Values)
            {
                foreach (OptionItem item in OptionItems)
                {
                    if (item.Value.Value.Equals(sourceValue.Value))
                    {
                        item.Enabled = true;
                    }
                }
            }

            OnOptionConfigurationChanged(new ConfigurationEventArgs());
        }

        public void RemoveOptionItemsFilter()
        {
            foreach (OptionItem item in OptionItems)
            {
                item.Enabled = true;
            }

            OnOptionConfigurationChanged(new ConfigurationEventArgs());
        }

        public void Move(Configuration newConfiguration)
        {
            // Removed from the old parent's dictionary before being added to the new one; Add
            // throws if the new parent already holds this id.
            ParentConfiguration.Options.Remove(Id);
            ParentConfiguration = newConfiguration;
            ParentConfiguration.Options.Add(Id, this);
        }

        /// <summary>
        /// Checks if the given value is in the list possible values
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool IsValidValue(object value)
        {
            return Value.IsValidValue(value);
        }

        public OptionValue.ValueTypes ValueType
        {
            get{ return Value.ValueType; }
            set
            {
                Value.ValueType = value;
                // The default value and every item are kept on the same value type as the current
                // value.
                DefaultValue.ValueType = ValueType;

                foreach (OptionItem item in optionItems)
                {
                    item.Value.ValueType = ValueType;
                }
            }
        }

        /// <summary>
        /// Returns the index of the OptionItem that contains the same value as the current option value.
        /// Returns -1 if not found
        /// </summary>
        public int CurrentOptionItemIndex
        {
            get
            {
                int index = 0;
                foreach (OptionItem item in OptionItems)
                {
                    if (item.Value.Value.Equals(Value.Value))
                    {
                        return index;
                    }
                    index++;
                }

                return -1;
            }
        }
    }
}
