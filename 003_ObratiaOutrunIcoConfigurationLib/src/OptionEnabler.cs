/*
 * Data holder naming an option by configuration id and option id, with a flag that says whether
 * the option is enabled or disabled.
 */
using System;

namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
    public class OptionEnabler
    {

        private String configurationId;
        private String optionId;
        /// <summary>
        /// The true default is always overwritten, because the only constructor sets IsEnabling
        /// from its argument.
        /// </summary>
        private Boolean isEnabling = true;

        public OptionEnabler(String _configurationId, String _optionId, Boolean _isEnabling)
        {
            this.ConfigurationId = _configurationId;
            this.OptionId = _optionId;
            this.IsEnabling = _isEnabling;
        }

        public String ConfigurationId
        {
            get { return configurationId; }
            set { configurationId = value; }
        }

        public String OptionId
        {
            get { return optionId; }
            set { optionId = value; }
        }

        public Boolean IsEnabling
        {
            get { return isEnabling; }
            set { isEnabling = value; }
        }
    }
}
