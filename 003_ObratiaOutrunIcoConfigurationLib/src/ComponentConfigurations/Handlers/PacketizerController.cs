/*
 * Plain, non-XML configuration with a fixed display name that holds the encoding task and raises a
 * change event when that reference changes. Its base constructor registers it with the
 * configuration manager before the name is assigned.
 */
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;

namespace Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations.Handlers
{
    public class PacketizerController : Configuration
    {
        #region properties
        private EncodingTask encodingTask;

        /// <summary>
        /// The Node each xml config is bound to.
        /// </summary>
        public EncodingTask EncodingTask
        {
            get { return encodingTask; }
            set
            {
                if (encodingTask != value)
                {
                    encodingTask = value;
                    SendPropertyChanged("EncodingTask");
                }
            }
        }
        #endregion

        public PacketizerController(ConfigurationManager configurationManager, string id)
            : base(configurationManager, id)
        {
            Name = "Prepare for Streaming";
        }
    }
}
