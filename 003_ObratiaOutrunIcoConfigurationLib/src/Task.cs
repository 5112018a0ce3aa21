using System;

namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
    /// <summary>
    /// The root group of one piece of work, such as an encoding.
    /// </summary>
    public class Task : ConfigurationGroup
    {
        public Task(ConfigurationManager configurationManager, String id)
            : base(configurationManager, id)
        {
        }
    }
}
