/*
 * Base class for encoder configurations. It constructs as a compressor so the base collects output
 * FourCCs. After initialization it looks up the encoding task group by a fixed id and binds to it.
 */
using System;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;

namespace Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations
{
    public class EncoderConfiguration : ComponentConfiguration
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
                // A change event is raised only when a different reference is assigned.
                if (encodingTask != value)
                {
                    encodingTask = value;
                    SendPropertyChanged("EncodingTask");
                }
            }
        }
        #endregion

        public EncoderConfiguration(ConfigurationManager configurationManager, String id, guisGui guiInstance, GeneratedClasses.info infoInstance)
            : base(configurationManager, id, guiInstance, infoInstance, XmlConfigurationTypes.compressor)
        { 
        }

        public override void PerformPostInitialization()
        {
            base.PerformPostInitialization();
            // Must run after the group with this id is registered; a group of another type makes
            // the cast throw.
            EncodingTask = (EncodingTask)ConfigurationManager.GetConfigurationGroupById("encoding_task_group_id");
        }
    }
}
