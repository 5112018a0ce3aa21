using System;
using System.Collections.Generic;
using System.Linq;

using Obratia.Outrun.Ico.ConfigurationLibrary.MetadataConfigurations;
using Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations;
using Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations.Handlers;
using Obratia.Outrun.Utilities.Logging;

namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
    /// <summary>
    /// This class represents a single job in MRW. This includes an encoding with 
    /// a specific exporter, and details very specific to this job that are not or
    /// should not be shared with other encodings.
    /// </summary>
    public class EncodingTask : Task, Inspectable
    {
        #region Constants

        public const string GROUP_ID_OUTPUT = "output_group_id";
        public const string GROUP_ID_VIDEO = "video_group_id";
        public const string GROUP_ID_AUDIO = "audio_group_id";
        public const string GROUP_ID_METADATA_INBAND = "metadata_inband_group_id";

        public const string GROUP_ID_ENCODING_TASK = "encoding_task_group_id";
        public const string WATERMARK_RESIZE_ID = "watermark_resize_id";
       
        #endregion  // Constants


        #region Private Variables

        private ConfigurationGroup outputGroup;
        private ConfigurationGroup videoGroup;
        private ConfigurationGroup audioGroup;
        private ConfigurationGroup metadataGroup;

        #region Filters
        private ComponentConfiguration watermarkFilter;
        private ComponentConfiguration captionFilter;
        private ComponentConfiguration fineTimeFilter;
        private IntroOutroFilter introOutroFilter;
        private ComponentConfiguration watermarkResize;
        private ComponentConfiguration resizeFilter;
        private Timecode timecode;

        /// <summary>
        /// Contains the packetizer configuration for the currect audio encoder configuration.
        /// </summary>
        private ComponentConfiguration audioPacketizer;

        /// <summary>
        /// Contains the packetizer configuration for the currect video encoder configuration.
        /// </summary>
        private ComponentConfiguration videoPacketizer;

        #endregion


        /// <summary>
        /// Contains configurations for the encoding task, such as format, video, and audio.
        /// </summary>
        private ExporterConfiguration exporter;

        private ComponentConfiguration audioEncoder = null;

        private ComponentConfiguration videoEncoder = null;

        #endregion // Private Variables


        #region Public Properties

        /// <summary>
        /// Contains the watermark configuration.
        /// </summary>
        public ComponentConfiguration WatermarkFilter
        {
            get { return this.watermarkFilter; }
            set { this.watermarkFilter = value; }
        }

        /// <summary>
        /// Contains the fine time  configuration.
        /// </summary>
        public ComponentConfiguration FineTimeFilter
        {
            get { return this.fineTimeFilter; }
            set { this.fineTimeFilter = value; }
        }

        /// <summary>
        /// Contains the intro and outro configuration
        /// </summary>
        public IntroOutroFilter IntroOutroFilter
        {
            set { this.introOutroFilter = value; }
            get { return this.introOutroFilter; }
        }

        /// <summary>
        /// Contains Post Captioning configuration.
        /// </summary>
        public ComponentConfiguration CaptionFilter
        {
            get { return this.captionFilter; }
            set { this.captionFilter = value; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Sets up the encoding.
        /// </summary>
        /// <param name="configurationManager">Manager that should contain this encoding.</param>
        /// <param name="id">Id of this encoding.</param>
        public EncodingTask(ConfigurationManager configurationManager, string id)
            : base(configurationManager, id)
        {
            // The title is set before Initialize builds the groups.
            this.Title = "Encoding";
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Contains the watermark resize configuration.
        /// </summary>
        public ComponentConfiguration WatermarkResize
        {
            get { return this.watermarkResize; }
            set { this.watermarkResize = value; }
        }
        /// <summary>
        /// Contains the ResizeFilter configuration.
        /// </summary>
        public ComponentConfiguration ResizeFilter 
        {
            get { return this.resizeFilter; }
            set { this.resizeFilter = value; }
        }
        /// <summary>
        /// The Timecode configuration
        /// </summary>
        public Timecode Timecode
        {
            get { return this.timecode; }
            set { this.timecode = value; }
        }

        /// <summary>
        /// This function creates all the default component configurations for an encoding.
        /// </summary>
        public void Initialize()
        {
            // Create config param groups.
            List<GuiConfigurationFactory.GuisInfoPair> guiInfoPairArray = GuiConfigurationFactory.Instance.LoadAllGuisInfos("..\\component");

            outputGroup = new ConfigurationGroup(this.configurationManager, GROUP_ID_OUTPUT);
            videoGroup = new ConfigurationGroup(this.configurationManager, GROUP_ID_VIDEO);
            audioGroup = new ConfigurationGroup(this.configurationManager, GROUP_ID_AUDIO);
            metadataGroup = new MetadataConfigurationGroup(configurationManager, GROUP_ID_METADATA_INBAND);

            this.outputGroup.Title = "Format";
            this.videoGroup.Title = "Video";
            this.audioGroup.Title = "Audio";
            this.metadataGroup.Title = "Metadata";
            
            this.ConfigurationGroups.Add(this.outputGroup.Id, this.outputGroup);
            this.ConfigurationGroups.Add(this.videoGroup.Id, this.videoGroup);
            this.ConfigurationGroups.Add(this.audioGroup.Id, this.audioGroup);
            this.ConfigurationGroups.Add(this.metadataGroup.Id, this.metadataGroup);

            // This flag keeps the first exporter found as the default.
            bool isDefaultExporterSet = false;
            foreach (GuiConfigurationFactory.GuisInfoPair guiInfoPair in guiInfoPairArray)
            {
                // A failure in one gui file is logged and the loop moves on to the next one.
                // Components already assigned from the failing file stay in their groups.
                try
                {
                    // Create an exporter and all its controllers.
                    List<Configuration> components = GuiConfigurationFactory.Instance.GenerateComponentConfigurationsFromGui(configurationManager, guiInfoPair.guis, guiInfoPair.info);

                    foreach (Configuration component in components)
                    {
                        // A direct cast is used, so a non-component configuration throws
                        // InvalidCastException. The catch below logs it and skips the rest of that
                        // gui file.
                        ComponentConfiguration compConfig = (ComponentConfiguration)component;
                        switch (compConfig.XmlConfigurationType)
                        {
                            case XmlConfiguration.XmlConfigurationTypes.exporter:
                                if (!isDefaultExporterSet)
                                {
                                    // Only the first exporter met becomes the default and fills
                                    // the exporter slot. Later exporters are not placed in the
                                    // output group here.
                                    this.outputGroup.InsertOrReplace((int)OutputGroupIndecies.exporter, compConfig);
                                    Exporter = compConfig as ExporterConfiguration;
                                    isDefaultExporterSet = true;
                                }
                                break;
                            case XmlConfiguration.XmlConfigurationTypes.filter:
                                if (compConfig is IntroOutroFilter)
                                {
                                    IntroOutroFilter = compConfig as IntroOutroFilter;
                                    this.outputGroup.InsertOrReplace((int)OutputGroupIndecies.introoutro, compConfig);
                                }
                                else if (compConfig.SubType == "ftim")
                                {
                                    FineTimeFilter = compConfig;
                                    this.outputGroup.InsertOrReplace((int)OutputGroupIndecies.finetime, compConfig);
                                }
                                else if (compConfig.SubType == "wate")
                                {
                                    WatermarkFilter = compConfig;
                                    this.videoGroup.Add(compConfig);
                                }
                                else if (compConfig.SubType == "size")
                                {
                                    // Only add the resize configuration if it's not the special watermark specific resize
                                    if (compConfig.Id == WATERMARK_RESIZE_ID)
                                    {
                                        WatermarkResize = compConfig;
                                    }
                                    else
                                    {
                                        ResizeFilter = compConfig;
                                        this.videoGroup.Add(compConfig);
                                    }                                    
                                }
                                else if (compConfig.SubType == "caim")
                                {
                                    CaptionFilter = compConfig;
                                    this.videoGroup.Add(compConfig);
                                }
                                else if (compConfig.MediaType == ComponentConfiguration.MediaTypes.video)
                                {
                                    this.videoGroup.Add(compConfig);
                                }
                                else if (compConfig.MediaType == ComponentConfiguration.MediaTypes.audio)
                                {
                                    this.audioGroup.Add(compConfig);
                                }
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(Logger.LogLevel.error, this, "Failed to initialize: " + e);
                }
            }

            // Sort component lists by priority so they are in the correct order they should be executed in.
            videoGroup.Sort(SortByPriority);
            audioGroup.Sort(SortByPriority);

            // Add the resize watermark after the watermark
            videoGroup.InsertConfiguration(videoGroup.Configurations.IndexOf(this.watermarkFilter) + 1, this.watermarkResize);


            // The packetizer controller needs this task to reach its packetizers.
            PacketizerController pController = new PacketizerController(configurationManager, "PacketizerControllerID");
            pController.EncodingTask = this;
            outputGroup.InsertOrReplace((int)OutputGroupIndecies.packetizercontroller, pController);

            // The timecode is created fresh on every Initialize and replaces whatever is in its
            // slot.
            timecode = new Timecode(configurationManager, "TimecodeID");
            outputGroup.InsertOrReplace((int)OutputGroupIndecies.timecode, Timecode);

            // Post-initialization runs after every component exists and before the exporter is
            // applied. SetExporter then sees the finished configurations.
            configurationManager.PerformPostInitialization();

            // The exporter was already set on line 197 while loading. This call applies its
            // encoders, packetizers and metadata.
            SetExporter(this.Exporter);
        }

        /// <summary>
        /// Each member's value is its fixed slot in the output group, from exporter = 0 to
        /// audiopacketizer = 8. Reordering the members moves every InsertOrReplace target.
        /// </summary>
        private enum OutputGroupIndecies
        { 
            exporter, 
            videoencoder, 
            audioencoder, 
            finetime, 
            timecode,
            introoutro,
            packetizercontroller,
            videopacketizer,
            audiopacketizer,
        }

        /// <summary>
        /// The audio packetizer
        /// </summary>
        public ComponentConfiguration AudioPacketizer
        {
            get { return this.audioPacketizer; }
            set { this.audioPacketizer = value; }
        }

        /// <summary>
        /// The video packetizer
        /// </summary>
        public ComponentConfiguration VideoPacketizer
        {
            get { return this.videoPacketizer; }
            set { this.videoPacketizer = value; }
        }

        private int SortByPriority(Configuration object1, Configuration object2)
        {
            // Both items must be ComponentConfiguration. Any other type makes the "as" cast give
            // null and the call throw NullReferenceException.
            return (object1 as ComponentConfiguration).Priority.CompareTo((object2 as ComponentConfiguration).Priority);
        }

        /// <summary>
        /// Finds a component configuration by its type, four character code and media type.
        /// </summary>
        /// <returns>The matching component configuration, or null if none is found.</returns>
        public ComponentConfiguration GetComponentConfiguration(string componentType, string fourCc, string mediaType)
        {
            return GetComponentConfiguration(componentType, fourCc, mediaType, null);
        }

        public ComponentConfiguration GetComponentConfiguration(string componentType, string fourCc, string mediaType, string movieType)
        {
            // The first match in dictionary enumeration order is returned. With several matches,
            // which one comes back depends on that order.
            foreach (Configuration conf in this.configurationManager.ConfigurationDictionary.Values)
            {
                ComponentConfiguration script = conf as ComponentConfiguration;

                if (script != null && script.XmlConfigurationType.ToString() == componentType && script.SubType == fourCc)
                {
                    // Exporters match on type and four character code alone, and mediaType is
                    // ignored for them.
                    if ((script.MediaType.ToString() == mediaType || componentType == XmlConfiguration.XmlConfigurationTypes.exporter.ToString()))
                    {
                        // A non-null movieType can only match an ExporterConfiguration whose
                        // MovieType is equal to it.
                        if (movieType == null || ((script is ExporterConfiguration) && ((script as ExporterConfiguration).MovieType == movieType)))
                        {
                            return script;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Summarizes the current encoding's important settings.
        /// </summary>
        /// <returns>Returns the summary.</returns>
        public string GetSummary()
        {
            return "This encoding contains: " + Environment.NewLine + GetSummary(true);
        }

        /// <summary>
        /// Gets the root group for this hierarchical collection of group parts.
        /// </summary>
        /// <returns></returns>
        public ConfigurationGroup GetRootConfigurationGroup()
        {
            // EncodingTask is itself the root group of the hierarchy, so it returns itself.
            return this;
        }

        /// <summary>
        /// Sets the exporter and updates its encoders.
        /// </summary>
        /// <param name="exporter">The new exporter.</param>
        public void SetExporter(ExporterConfiguration exporter)
        {
            SetExporter(exporter, true);
        }

        /// <summary>
        /// Contains the exporter configuration.
        /// </summary>
        public ExporterConfiguration Exporter
        {
            get
            {
                return this.exporter;
            }
            private set
            {
                this.exporter = value;
                this.SendPropertyChanged("Exporter");
            }
        }

        /// <summary>
        /// Replaces the current exporter with the given one.
        /// </summary>
        /// <param name="exporter">The new exporter.</param>
        public void SetExporter(ExporterConfiguration exporter, bool updateEncoders)
        {
            if (exporter != null)
            {
                ExporterConfiguration oldConfig = this.Exporter;
                this.Exporter = exporter;

                // On the first call, oldConfig and the new exporter are the same object, because
                // Initialize already stored it.
                this.outputGroup.ReplaceConfiguration(oldConfig, this.Exporter);
                

                // Set the exporter_option_id to the current id. This is to compare configurations to each other.
                this.Exporter.Options["exporter_option_id"].Value.SetValue(this.Exporter.Id);

                // Set the available encoders
                SetAudioEncoder(exporter.GetCurrentAudioEncoderID());
                SetVideoEncoder(exporter.GetCurrentVideoEncoderID());

                // The metadata group holds only the exporter's metadata configuration, at index 0,
                // and it is always enabled.
                metadataGroup.InsertOrReplace(0, this.Exporter.MetadataConfiguration);
                metadataGroup.ActiveConfiguration = this.Exporter.MetadataConfiguration;
                metadataGroup.ActiveConfiguration.Enabled = true;


                //Ensure the newly selected exporter item is enabled
                exporter.Enabled = true;

                //ensure the selected exporter insertion group's active config is set to this new exporter
                configurationManager.GetConfigurationGroupById(GROUP_ID_OUTPUT).ActiveConfiguration = ((EncodingTask)configurationManager.GetConfigurationGroupById(GROUP_ID_ENCODING_TASK)).Exporter;

            }
            else
            {
                // A null exporter leaves the current exporter, its encoders and its groups
                // unchanged.
                Logger.Log(Logger.LogLevel.warn, this, "trying to set exporter to null. (SetExporter)");
            }
        }

        /// <summary>
        /// Sets the video encoder by replacing the current video encoder configuration
        /// with the new one. The encoder supplied is searched for in the Exporter's 
        /// VideoEncoderChooserOption choice list by the subtype of the encoder (i.e. 'apcn',
        /// 'ap4h', etc.)  This method then causes the encoder selection OptionItem and the value to
        /// be changed to the option item of the same name as the subtype.
        /// </summary>
        /// <param name="encoderID">The selected engine encoder.</param>
        public void SetVideoEncoder(string encoderID)
        {
            SetEncoder(encoderID, true);
        }

        /// <summary>
        /// Sets the audio encoder by replacing the current audio encoder configuration
        /// with the new one. The encoder supplied is searched for in the Exporter's 
        /// AudioEncoderChooserOption choice list by the subtype of the encoder (i.e. '.mp3',
        /// '.ac3', etc.)  This method then causes the encoder selection OptionItem and the value to
        /// be changed to the option item of the same name as the subtype.
        /// </summary>
        /// <param name="encoderID">The selected engine encoder.</param>
        public void SetAudioEncoder(string encoderID)
        {
            SetEncoder(encoderID, false);
        }

        /// <summary>
        /// The current audio encoder
        /// </summary>
        public ComponentConfiguration AudioEncoder
        {
            get { return audioEncoder; }
            private set { audioEncoder = value; }
        }

        /// <summary>
        /// The current video encoder
        /// </summary>
        public ComponentConfiguration VideoEncoder
        {
            get { return videoEncoder; }
            private set { videoEncoder = value; }
        }

        /// <summary>
        /// Gets a List of the currently enabled filters
        /// </summary>
        public Configuration[] FilterList
        {
            get
            {
                // Only enabled video filters are listed, ordered by priority. Audio filters are
                // never included.
                Configuration[] filters =
                (from conf in configurationManager.ConfigurationDictionary.Values
                 where (conf is ComponentConfiguration && ((conf as ComponentConfiguration).XmlConfigurationType == Obratia.Outrun.Ico.ConfigurationLibrary.XmlConfiguration.XmlConfigurationTypes.filter) && conf.Enabled && (conf as ComponentConfiguration).MediaType == ComponentConfiguration.MediaTypes.video)
                 orderby ((conf as ComponentConfiguration).Priority)
                 select conf).ToArray();

                return filters;
            }
        }

        /// <summary>
        /// Determines if this encoding configuration can be hinted.
        /// </summary>
        public bool IsHinting
        {
            set
            {
                // If this configuration doesn't have hintable encoders/exporter (meaning they are 
                // null) we don't want to do anything, so null check. Same for others.
                if (this.AudioPacketizer != null)
                {
                    this.AudioPacketizer.Enabled = value;
                }
                if (this.VideoPacketizer != null)
                {
                    this.VideoPacketizer.Enabled = value;
                }
            }
            get
            {
                // This is true if either packetizer is enabled. Null packetizers count as not
                // hinting.
                if (this.AudioPacketizer != null && this.AudioPacketizer.Enabled)
                {
                    return true;
                }
                if (this.VideoPacketizer != null &&  this.VideoPacketizer.Enabled)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Determines if the current config can be hinting
        /// </summary>
        public bool IsHintable
        {
            get
            {
                if (this.Exporter.IsHintable)
                {
                    // At least one packetizer must exist. The other media side must either have
                    // its own packetizer or have an encoder that is not Not_Existing.
                    if ((this.AudioPacketizer != null && this.VideoPacketizer != null) ||
                        (this.AudioPacketizer != null && this.Exporter.VideoEncoderState != ExporterConfiguration.EncoderState.Not_Existing) ||
                        (this.VideoPacketizer != null && this.Exporter.AudioEncoderState != ExporterConfiguration.EncoderState.Not_Existing))
                    {
                        //if the output format can be hinted, and the current video or audio encode can be hinted then we've got a hintable config
                        //puplicly we erally only expose the setting of the movie to or not hinted, so at least one must exist to choose from.
                        return true;
                    }
                }

                //we expose hinting only through this preference, however internally we use exist conditions
                IsHinting = false;
                return false;
            }
        }

        /// <summary>
        /// If previously available, will fetch the matching packetizer configuration for the given encoder
        /// </summary>
        /// <param name="encoderConfiguration"></param>
        /// <returns></returns>
        private PacketizerConfiguration GetPacketizerConfiguration(EncoderConfiguration encoderConfiguration)
        {
            PacketizerConfiguration packetizerConfiguration = null;

            // The encoder's output formats are tried in order. The first packetizer that accepts
            // one of them wins.
            if (encoderConfiguration.OutFormatsInFourCc.Count > 0)
            {
                foreach (String cc in encoderConfiguration.OutFormatsInFourCc)
                {
                    packetizerConfiguration = configurationManager.ConfigurationDictionary.Values.Where(component => component is PacketizerConfiguration && (component as PacketizerConfiguration).InFormatsInFourCc.Contains(cc)).FirstOrDefault() as PacketizerConfiguration;

                    if (packetizerConfiguration != null)
                    {
                        break;
                    }
                }
            }

            // If no output format matches, the packetizer is looked up by the encoder's subtype
            // and media type.
            if (packetizerConfiguration == null)
            {
                packetizerConfiguration = GetComponentConfiguration(XmlConfiguration.XmlConfigurationTypes.packetizer.ToString(), encoderConfiguration.SubType, encoderConfiguration.MediaType.ToString()) as PacketizerConfiguration;
            }

            return packetizerConfiguration;
        }

        /// <summary>
        /// Sets the audio or video encoder.
        /// </summary>
        /// <param name="encoderID">The encoder id.</param>
        /// <param name="isVideoEncoder">A true value means the encoderID is to be set as the new video encoder.
        /// A false value means the encoderID is set as the new audio encoder.</param>
        private void SetEncoder(string encoderID, bool isVideoEncoder)
        {
            ConfigurationGroup exportGroup = configurationManager.GetConfigurationGroupById(GROUP_ID_OUTPUT);
            int groupInsertIndex = 0;
            int packetizerInsertIndex = 0;

            PacketizerConfiguration packetizerConfiguration = null;
            ComponentConfiguration encoderConfiguration = null;

            if (!isVideoEncoder)
            {
                if (encoderID == null)
                {
                    this.Exporter.SetCurrentAudioEncoder(null);
                }
                else
                {
                    this.Exporter.SetCurrentAudioEncoder(encoderID);
                }

                // See if we have an available configuration for the given encoder, if not,
                // we'll look it up by it's type. We must be sure we find an "uncustomized"
                // version here....
                if (encoderID != null && this.configurationManager.ConfigurationDictionary.ContainsKey(encoderID))
                {
                    this.AudioEncoder = this.configurationManager.ConfigurationDictionary[encoderID] as ComponentConfiguration;
                }
                else
                {
                    this.AudioEncoder = null;
                }

                if (this.AudioEncoder == null)
                {
                    // This fallback runs only when the chooser has at least three items, and it
                    // uses the third item's string value as the key. The dictionary indexer throws
                    // KeyNotFoundException if that key is absent. If there are two items or fewer,
                    // AudioEncoder stays null.
                    if (this.Exporter.AudioEncoderChooserOption.OptionItems.Count > ExporterConfiguration.FIRST_ENCODER_POSITION)
                    {
                        this.AudioEncoder = this.configurationManager.ConfigurationDictionary[this.Exporter.AudioEncoderChooserOption.OptionItems[ExporterConfiguration.FIRST_ENCODER_POSITION].Value.StringValue] as ComponentConfiguration;
                    }
                }

                // DEBUG Use the custom encoder configuration:
                encoderConfiguration = this.AudioEncoder;
                groupInsertIndex = (int)OutputGroupIndecies.audioencoder;
                packetizerInsertIndex = (int)OutputGroupIndecies.audiopacketizer;  // Insert at 8 index

                // Packetizers are looked up only for a named encoder under a hintable exporter.
                // Otherwise the packetizer is set to null.
                if (encoderID != null && encoderConfiguration != null && this.Exporter.IsHintable)
                {
                    // The encoder must be an EncoderConfiguration here. Otherwise the "as" cast
                    // gives null, and GetPacketizerConfiguration dereferences it.
                    packetizerConfiguration = GetPacketizerConfiguration(encoderConfiguration as EncoderConfiguration);                   
                }

                this.AudioPacketizer = packetizerConfiguration;
            }
            else
            {
                if(encoderID == null)
                {
                    this.Exporter.SetCurrentVideoEncoder(null);
                }
                else
                {
                    this.Exporter.SetCurrentVideoEncoder(encoderID);
                }

                // Only an id that is present in the dictionary is used directly. A null or unknown
                // id falls through to the chooser default below.
                if(encoderID != null && this.configurationManager.ConfigurationDictionary.ContainsKey(encoderID))
                {
                    this.VideoEncoder = this.configurationManager.ConfigurationDictionary[encoderID] as ComponentConfiguration;
                }
                else
                {
                    this.VideoEncoder = null;
                }

                if (this.VideoEncoder == null)
                {
                    // This has the same rule as the audio fallback. Only a chooser with at least
                    // three items supplies a default, and its third item's value must be a key in
                    // the dictionary, or the indexer throws.
                    if (this.Exporter.VideoEncoderChooserOption.OptionItems.Count > ExporterConfiguration.FIRST_ENCODER_POSITION)
                    {
                        this.VideoEncoder = this.configurationManager.ConfigurationDictionary[this.Exporter.VideoEncoderChooserOption.OptionItems[ExporterConfiguration.FIRST_ENCODER_POSITION].Value.StringValue] as ComponentConfiguration;
                    }
                }

                // DEBUG Use the custom encoder configuration:
                encoderConfiguration = this.VideoEncoder;
                groupInsertIndex = (int)OutputGroupIndecies.videoencoder;
                packetizerInsertIndex = (int)OutputGroupIndecies.videopacketizer;  // Insert at 7 index
  
                if (encoderID != null && encoderConfiguration != null && this.Exporter.IsHintable)
                {
                    // The encoder must be an EncoderConfiguration here, for the same reason as on
                    // the audio side.
                    packetizerConfiguration = GetPacketizerConfiguration(encoderConfiguration as EncoderConfiguration);                    
                }

                this.VideoPacketizer = packetizerConfiguration;
            }

            // Set the encoder config for the exportgroup to be the new encoder
            if (encoderConfiguration != null)
            {
                encoderConfiguration.Enabled = true;
            }
            // The slot is written even when encoderConfiguration is null, which clears the encoder
            // slot.
            exportGroup.InsertOrReplace(groupInsertIndex, encoderConfiguration);

            // Set the packetizer config for the exportgroup to be the new encoder
            if (this.Exporter.IsHintable && packetizerConfiguration != null)
            {
                // IsHinting reads both packetizer properties, and they already hold the new
                // packetizer. So the new one is enabled only if either packetizer is currently
                // enabled.
                packetizerConfiguration.Enabled = IsHinting;
            }
            // A null packetizer is written into its slot too, so the slot is cleared when the
            // encoder cannot be hinted.
            exportGroup.InsertOrReplace(packetizerInsertIndex, packetizerConfiguration);
        }

        #endregion
    }
}
