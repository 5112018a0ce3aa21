/*
 * Data holder naming a target configuration and option by id, together with an OptionValue.
 * OptionItem keeps a list of these, and nothing here applies the value.
 */
using System;

namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
    public class ExternalValueSetter
    {

        private String configurationId;
        private String optionId;
        private OptionValue value;

        public String OptionId
        {
            get { return optionId; }
            set { optionId = value; }
        }

        public String ConfigurationId
        {
            get { return configurationId; }
            set { configurationId = value; }
        }
        public OptionValue Value
        {
            get { return value; }
            set { this.value = value; }
        }

    }
}
