using System;
using System.Collections.Generic;

namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
    /// <summary>
    /// The item values that an option item allows in the options limited by this filter's id.
    /// </summary>
    public class Filter
    {
        private String id;
        private List<OptionValue> values = new List<OptionValue>();

        public String Id
        {
            get { return id; }
            set { id = value; }
        }

        public List<OptionValue> Values
        {
            get { return values; }
        }
    }
}
