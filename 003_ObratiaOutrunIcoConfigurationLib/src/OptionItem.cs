/*
 * Describes one selectable item of an option: a name, a title and a typed OptionValue. It also
 * holds lists of filters, option enablers and external value setters, plus an Enabled flag that
 * starts as true. The item's value takes its value type from the parent option's value when the
 * item is built, so it is parsed the same way.
 */
using System;
using System.Collections.Generic;

namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
    public class OptionItem
    {
 
        private String name;
        private Option parentOption;

        private String title;
        public String Title
        {
            get { return title; }
            set { title = value; }
        }

        #region Variables

        #region Constructor
        /// <summary>
        /// Field initializers run before this body, so Value already exists even though its field
        /// is declared further down. A null parent throws NullReferenceException.
        /// </summary>
        public OptionItem(Option parent)
        {
            parentOption = parent;
            Value.ValueType = parent.Value.ValueType;
        }
        #endregion

        #endregion

       

        #region Set-get

        List<ExternalValueSetter> externalValueSetters = new List<ExternalValueSetter>();
        List<Filter> filters = new List<Filter>();
        private List<OptionEnabler> enablers = new List<OptionEnabler>();
        private OptionValue value = new OptionValue();
        private Boolean enabled = true;

        public List<Filter> Filters
        {
            get { return filters; }
            set { filters = value; }
        }


        public List<OptionEnabler> Enablers
        {
            get { return enablers; }
            set { enablers = value; }
        }

        public Boolean Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public String Name
        {
            get { return name; }
            set { name = value; }
        }


        public OptionValue Value
        {
            get { return value; }
            set { this.value = value; }
        }

        /// <summary>
        /// Reads Value.IntegerValue, which parses the string form and throws when that form is not
        /// an integer.
        /// </summary>
        public int ValueAsInteger
        {
            get { return value.IntegerValue; }
        }

        public List<ExternalValueSetter> ExternalValueSetters
        {
            get { return externalValueSetters; }
            set { externalValueSetters = value; }
        }

        public Option ParentOption
        {
            get { return parentOption; }
            set { parentOption = value; }
        }
        #endregion

    }
}
