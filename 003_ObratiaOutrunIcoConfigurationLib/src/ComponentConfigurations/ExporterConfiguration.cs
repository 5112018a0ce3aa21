/*
 * Adapts an exporter component's configuration to a shared output-format GUI and keeps its
 * exporter, video encoder and audio encoder choosers in step with the encoding task. The
 * constructor loads that GUI as a separate configuration, takes over its options and builds a
 * metadata configuration of text fields. PerformPostInitialization must then run to merge option
 * groups, fill the choosers from every configuration in the manager and pick default encoders.
 * User changes come back through ValueChanged, which forwards them to the encoding task only while
 * isInitialized is true. The encoder-state properties and the Get/SetCurrent methods read or write
 * the chooser values, where "Pass-through" and "Discard" sit beside real encoder ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obratia.Outrun.Ico.ConfigurationLibrary.MetadataConfigurations;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;
using Obratia.Outrun.Utilities.Logging;

namespace Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations
{
    public class ExporterConfiguration : ComponentConfiguration
    {
        public string MovieType
        {
            get { return movieType; }
            set { movieType = value; }
        }
        /// <summary>
        /// Stays "" unless PerformPostInitialization finds an option with id "movieType".
        /// </summary>
        private string movieType = "";

        public static Dictionary<string,string> exporterDictionary = new Dictionary <string, string>();
        public static Dictionary<string,string> audioEncoderDictionary = new Dictionary<string,string>();
        public static Dictionary<string, string> videoEncoderDictionary = new Dictionary<string, string>();


        public const string EXPORTER_CHOOSER_OPTION_ID = "exporter_option_id";
        public const string VIDEO_ENCODER_CHOOSER_OPTION_ID = "video_encoder_option_id";
        public const string AUDIO_ENCODER_CHOOSER_OPTION_ID = "audio_encoder_option_id";
        /// <summary>
        /// Index of the first real encoder in a filled chooser, because SetupPassthroughDiscard
        /// puts Discard at 0 and Pass-through at 1.
        /// </summary>
        public const int FIRST_ENCODER_POSITION = 2;
        private const string guiFilePath = "Resources/specialguixml/exportergui.xml";
        private const string EXPORTER_GROUP_ID = "output_format_group";
        /// <summary>
        /// Holds the real encoder's help link while Pass-through or Discard is selected; "" means
        /// nothing is saved.
        /// </summary>
        private string oldVideoEncoderHelp = "";
        private string oldAudioEncoderHelp = "";

        public const string PASSTHROUGH_TEXT = "Pass-through";
        public const string DISCARD_TEXT = "Discard";

        /// <summary>
        /// True when at least one of the two choosers holds Pass-through, whatever the other holds.
        /// </summary>
        public bool IsAudioOrVideoPassthrough
        {
            get
            {
               if (VideoEncoderState == EncoderState.passthrough || AudioEncoderState == EncoderState.passthrough)
                {
                    return true;
                }

                return false;
            }

        }
       

        /// <summary>
        /// encode and Not_Existing are aliases of enabled and disabled; the two state getters below
        /// never return disabled.
        /// </summary>
        public enum EncoderState
        {
            enabled,
            passthrough,
            discard,
            disabled,
            encode = enabled, Not_Existing = disabled

        }
        /// <summary>
        /// Maps the chooser text to a state: "Pass-through" gives passthrough, "Discard" gives
        /// discard, any other value longer than one character (an encoder id) gives enabled, and an
        /// empty or one-character value falls through to discard.
        /// </summary>
        public EncoderState VideoEncoderState
        {
            get
            {
                string value = GetOptionById(VIDEO_ENCODER_CHOOSER_OPTION_ID).Value.StringValue;

                if(value == PASSTHROUGH_TEXT)
                {
                    return EncoderState.passthrough;
                }
                else if(value == DISCARD_TEXT)
                {
                    return EncoderState.discard;
                }
                else if(value.Length > 1)
                {
                    return EncoderState.enabled;
                }

                return EncoderState.discard;
            }
        }

        public EncoderState AudioEncoderState
        {
            get
            {
                string value = GetOptionById(AUDIO_ENCODER_CHOOSER_OPTION_ID).Value.StringValue;

                if (value == PASSTHROUGH_TEXT)
                {
                    return EncoderState.passthrough;
                }
                else if (value == DISCARD_TEXT)
                {
                    return EncoderState.discard;
                }
                else if (value.Length > 1)
                {
                    return EncoderState.enabled;
                }

                return EncoderState.discard;
            }
        }

        /// <summary>
        /// Each property looks the option up again on every access rather than caching it.
        /// </summary>
        public Option ExporterChooserOption { get { return GetOptionById(EXPORTER_CHOOSER_OPTION_ID); } }
        public Option VideoEncoderChooserOption { get { return GetOptionById(VIDEO_ENCODER_CHOOSER_OPTION_ID); } }
        public Option AudioEncoderChooserOption { get { return GetOptionById(AUDIO_ENCODER_CHOOSER_OPTION_ID); } }

        private MetadataConfiguration metadataConfiguration;
        public MetadataConfiguration MetadataConfiguration
        {
            get { return metadataConfiguration; }
            set { metadataConfiguration = value; }
        }

        /// <summary>
        /// Guards the one-time group merge in PerformPostInitialization and gates ValueChanged and
        /// Reset; it is briefly set false while default encoders are chosen.
        /// </summary>
        private bool isInitialized = false;
        /// <summary>
        /// Lives only from the constructor to the end of the first PerformPostInitialization, which
        /// disposes it and sets it to null.
        /// </summary>
        private Configuration specialExporterConfiguration;

        
        public ExporterConfiguration(ConfigurationManager configurationManager, string id, guisGui guiInstance, info infoInstance)
            : base(configurationManager, id, guiInstance, infoInstance, XmlConfiguration.XmlConfigurationTypes.exporter)
        {
            // Initialize the special gui that mimics the default output format
            guis exporterGui = GuiConfigurationManager.Instance.LoadGuiXmlFile(guiFilePath);
            // Gives the loaded GUI an id derived from this exporter's, e.g. Id "mp4" yields
            // "mp4_exporter_configuration".
            exporterGui.gui[0].id = Id + "_exporter_configuration";
            specialExporterConfiguration = GuiConfigurationFactory.Instance.GenerateConfigurationFromGui(ConfigurationManager, exporterGui);

            // The options are reparented to this configuration, so their value-change handler
            // calls this class's ValueChanged rather than the temporary configuration's.
            foreach (Option configurationOption in specialExporterConfiguration.Options.Values)
            {
                Options.Add(configurationOption.Id, configurationOption);
                configurationOption.ParentConfiguration = this;
            }

            //Create a new configuration for just the metadata feilds
            MetadataConfiguration = new MetadataConfiguration(ConfigurationManager, Id + "_metadata");

            // One string option with a text box on its own line is made per name in
            // MetadataFields, e.g. "Title" gets id "title_id" and an empty default.
            Option metadataOption;
            foreach (string fieldName in MetadataFields)
            {
                metadataOption = new Option(MetadataConfiguration, fieldName.ToLower() + "_id");
                metadataOption.Title = fieldName;
                metadataOption.ValueType = OptionValue.ValueTypes.String;
                metadataOption.DefaultValue.SetValue("");
                metadataOption.OptionControls.Add(new OptionControl(metadataOption) { Type = OptionControl.ControlType.TextBox, NewLine = true });
                MetadataConfiguration.AddOption(metadataOption);
            }
            //Enable it (even if all feilds are empty)
            MetadataConfiguration.Enabled = true;
        }

        public override void PerformPostInitialization()
        {
            base.PerformPostInitialization();

            // Extract movie type
            if (Options.ContainsKey("movieType"))
            {
                MovieType = Options["movieType"].Value.StringValue;
            }

            // Must run only once: specialExporterConfiguration is null after this block, so a
            // second pass would fail when dereferencing it.
            if (!isInitialized)
            {
                // Move special option groups into exporter's root option group
                foreach (OptionGroup specialOptionGroup in RootOptionGroupDictionary.Values)
                {
                    // This exporter's own root groups become children of the special GUI's
                    // "output_format_group", then the special GUI's roots replace them, so the
                    // shared layout is outermost with the exporter's groups nested inside.
                    specialExporterConfiguration.RootOptionGroupDictionary[EXPORTER_GROUP_ID].AddChildGroup(specialOptionGroup);
                }

                RootOptionGroupDictionary.Clear();

                // Move options container to exporter configuration
                foreach (OptionGroup rootOptionGroup in specialExporterConfiguration.RootOptionGroupDictionary.Values)
                {
                    RootOptionGroupDictionary.Add(rootOptionGroup.Id, rootOptionGroup);
                }

                isInitialized = true;

                // Dispose of special exporer configuration
                specialExporterConfiguration.Dispose();
                specialExporterConfiguration = null;
            }

            // Populate the chooser options with their respective candidates (encoders and exporters)
            Option encoderChooserOption;
            // The dictionary includes this exporter itself, so the exporter chooser lists it and
            // the SetValue(Id) below matches an item.
            foreach (Configuration configuration in ConfigurationManager.ConfigurationDictionary.Values)
            {
                encoderChooserOption = null;

                // ExporterConfiguration derives from ComponentConfiguration, so this test admits
                // every component; exporters are checked first so they go to the exporter chooser
                // instead of being filtered as compressors.
                if (configuration is ExporterConfiguration || configuration is ComponentConfiguration)
                {
                    //IcoShared version
                    if(configuration is ExporterConfiguration)
                    {
                        encoderChooserOption = GetOptionById(EXPORTER_CHOOSER_OPTION_ID);
                    }
                    else if (configuration is ComponentConfiguration)
                    {
                        ComponentConfiguration componentConfiguration = configuration as ComponentConfiguration;

                        if (componentConfiguration.XmlConfigurationType != XmlConfiguration.XmlConfigurationTypes.compressor)
                        {
                            continue;
                        }
                        
                        //Does this encoder support the input items provided by the exporter
                        bool match = false;
                        // With no out formats the loop below runs zero times, match stays false
                        // and the compressor is skipped even if the exporter lists no input
                        // formats.
                        if(componentConfiguration.OutFormatsInFourCc.Count == 0)
                        {
                            Logger.Log(Logger.LogLevel.error, "out format missing from encoder");
                        }
                        foreach(string outFourCC in componentConfiguration.OutFormatsInFourCc)
                        {
                            //Special case for encoders that do not have specified input formats
                            if (InFormatsInFourCc.Contains(outFourCC) || InFormatsInFourCc.Count == 0)
                            {
                                match = true;
                                break;
                            }
                        }
                        if(!match)
                        {
                            //Skip this encoder. It does not work with this exporter
                            continue;
                        }

                        //This compressor have its output formats represented in this exporter
                        if (componentConfiguration.InfoInstance.common.media == "video")
                        {
                            encoderChooserOption = GetOptionById(VIDEO_ENCODER_CHOOSER_OPTION_ID);
                        }
                        else
                        {
                            encoderChooserOption = GetOptionById(AUDIO_ENCODER_CHOOSER_OPTION_ID);
                        }
                    }

                    //IcoShared version end

                    OptionItem encoderChooserOptionItem = new OptionItem(encoderChooserOption);
                    encoderChooserOptionItem.Title = configuration.Name;
                    encoderChooserOptionItem.Value.SetValue(configuration.Id);
                    encoderChooserOption.OptionItems.Add(encoderChooserOptionItem);

                    // Sort videos/audios alphabetically except the first two (*Pass-through*, *Discard*).
                    encoderChooserOption.OptionItems.Sort((item1, item2) => { return item1.Title.CompareTo(item2.Title); });
                }
            }

            // Add *Discard* and *Pass-through* options
            SetupPassthroughDiscard();

            // isInitialized is true here, but ValueChanged ignores the exporter chooser when its
            // value equals this Id, so the task's exporter is not switched.
            Options[EXPORTER_CHOOSER_OPTION_ID].SetValue(Id);
            Options[EXPORTER_CHOOSER_OPTION_ID].DefaultValue.Value = Id;

            // Set Video and Audio encoder values to the first encoder from the list
            // without passing these initial values on to the encoding task.
            isInitialized = false;
            // Count > 2 means at least one encoder beyond Discard and Pass-through; a chooser with
            // no matching encoders has count 0, because SetupPassthroughDiscard leaves empty lists
            // alone.
            if(Options[VIDEO_ENCODER_CHOOSER_OPTION_ID].OptionItems.Count > FIRST_ENCODER_POSITION)
            {
                Options[VIDEO_ENCODER_CHOOSER_OPTION_ID].SetValue(Options[VIDEO_ENCODER_CHOOSER_OPTION_ID].OptionItems[FIRST_ENCODER_POSITION].Value.Value);
                Options[VIDEO_ENCODER_CHOOSER_OPTION_ID].DefaultValue.Value = Options[VIDEO_ENCODER_CHOOSER_OPTION_ID].OptionItems[FIRST_ENCODER_POSITION].Value.Value;
            }
            else
            {
                // Option.Enabled keeps a counter: each false decrements it and true increments it
                // only while below 1, so each disable needs a matching enable.
                Options[VIDEO_ENCODER_CHOOSER_OPTION_ID].Enabled = false;
            }

            if (Options[AUDIO_ENCODER_CHOOSER_OPTION_ID].OptionItems.Count > FIRST_ENCODER_POSITION)
            {
                Options[AUDIO_ENCODER_CHOOSER_OPTION_ID].SetValue(Options[AUDIO_ENCODER_CHOOSER_OPTION_ID].OptionItems[FIRST_ENCODER_POSITION].Value.Value);
                Options[AUDIO_ENCODER_CHOOSER_OPTION_ID].DefaultValue.Value = Options[AUDIO_ENCODER_CHOOSER_OPTION_ID].OptionItems[FIRST_ENCODER_POSITION].Value.Value;
            }
            else
            {
                Options[AUDIO_ENCODER_CHOOSER_OPTION_ID].Enabled = false;
            }
            isInitialized = true;

            //IcoShared version
            
            foreach (object item in GuisInstance.exporter.Items)
            {
                // The extension is stored as both value and default of the hidden option; if
                // several extension items exist, the last one wins.
                if (item is guisGuiExporterExtension)
                {
                    //Store extension in hidden option
                    Options["exporter_file_end_id"].Value.SetValue(((guisGuiExporterExtension)item).value);
                    Options["exporter_file_end_id"].DefaultValue.SetValue(((guisGuiExporterExtension)item).value);

                }
            }

            //IcoShared version end
            
        }

        /// <summary>
        /// Clearing the item lists means a later PerformPostInitialization rebuilds them instead of
        /// appending a second copy of every item; before the first initialization nothing is
        /// cleared.
        /// </summary>
        public override void Reset()
        {
            if (isInitialized)
            {                
                GetOptionById(EXPORTER_CHOOSER_OPTION_ID).OptionItems.Clear();
                GetOptionById(VIDEO_ENCODER_CHOOSER_OPTION_ID).OptionItems.Clear();
                GetOptionById(AUDIO_ENCODER_CHOOSER_OPTION_ID).OptionItems.Clear();
            }
        }

        public ComponentConfiguration GetCurrentAudioEncoder()
        {

            // The cast throws if the id names a non-component configuration; otherwise whatever
            // the lookup returns is passed back, null included.
            ComponentConfiguration currentEncoder = (ComponentConfiguration)ConfigurationManager.GetConfigurationById(GetOptionById(AUDIO_ENCODER_CHOOSER_OPTION_ID).Value.StringValue);

            if (currentEncoder != null)
            {
                return currentEncoder;
            }

            return null;
        }

        public ComponentConfiguration GetCurrentVideoEncoder()
        {
            return (ComponentConfiguration)ConfigurationManager.GetConfigurationById(GetOptionById(VIDEO_ENCODER_CHOOSER_OPTION_ID).Value.StringValue);
        }

        /// <summary>
        /// Returns the raw chooser value, which can be "Pass-through" or "Discard" rather than a
        /// configuration id.
        /// </summary>
        public string GetCurrentAudioEncoderID()
        {
            return GetOptionById(AUDIO_ENCODER_CHOOSER_OPTION_ID).Value.StringValue;
        }

        public string GetCurrentVideoEncoderID()
        {
            return GetOptionById(VIDEO_ENCODER_CHOOSER_OPTION_ID).Value.StringValue;
        }

        public void SetCurrentVideoEncoder(string encoderId)
        {
            SetCurrentEncoder(encoderId, true);
        }

        public void SetCurrentAudioEncoder(string encoderId)
        {
            SetCurrentEncoder(encoderId, false);
        }

        /// <summary>
        /// Example: items [Discard, Pass-through, A, B] with current B: request A selects A,
        /// request Z (not listed) falls back to A at FIRST_ENCODER_POSITION, and request B changes
        /// nothing.
        /// </summary>
        private void SetCurrentEncoder(string encoderId, bool isVideo)
        {
            string encoderChooserOptionID = null;

            if (isVideo)
            {
                encoderChooserOptionID = VIDEO_ENCODER_CHOOSER_OPTION_ID;
            }
            else
            {
                encoderChooserOptionID = AUDIO_ENCODER_CHOOSER_OPTION_ID;
            }

            string currentEncoderId = GetOptionById(encoderChooserOptionID).Value.StringValue;

            // Set encoder pass-through or discard
            if (currentEncoderId == PASSTHROUGH_TEXT || currentEncoderId == DISCARD_TEXT)
            {
                GetOptionById(encoderChooserOptionID).Value.SetValue(currentEncoderId);
                return;
            }

            if (!currentEncoderId.Equals(encoderId))
            {
                // Check if encoder exists in the option item list
                if (GetOptionById(encoderChooserOptionID).IsValueInOptionItems(encoderId))
                {
                    GetOptionById(encoderChooserOptionID).Value.SetValue(encoderId);
                }
                // Use first option if encoder is not the in the list
                else if (GetOptionById(encoderChooserOptionID).OptionItems.Count > FIRST_ENCODER_POSITION)
                {
                    GetOptionById(encoderChooserOptionID).SetValue(GetOptionById(encoderChooserOptionID).OptionItems[FIRST_ENCODER_POSITION].Value.StringValue);
                }
            }
        }

        /// <summary>
        /// Pass-through is inserted at 0 and then Discard at 0, so [A, B] becomes [Discard,
        /// Pass-through, A, B], matching FIRST_ENCODER_POSITION; an empty chooser gets neither
        /// entry.
        /// </summary>
        private void SetupPassthroughDiscard()
        {
            if (GetOptionById(AUDIO_ENCODER_CHOOSER_OPTION_ID).OptionItems.Count > 0)
            {
                OptionItem passthrough = new OptionItem(GetOptionById(AUDIO_ENCODER_CHOOSER_OPTION_ID));
                passthrough.Title = PASSTHROUGH_TEXT;
                passthrough.Value.SetValue(PASSTHROUGH_TEXT);
                GetOptionById(AUDIO_ENCODER_CHOOSER_OPTION_ID).OptionItems.Insert(0, passthrough);

                OptionItem discard = new OptionItem(GetOptionById(AUDIO_ENCODER_CHOOSER_OPTION_ID));
                discard.Title = DISCARD_TEXT;
                discard.Value.SetValue(DISCARD_TEXT);
                GetOptionById(AUDIO_ENCODER_CHOOSER_OPTION_ID).OptionItems.Insert(0, discard);
            }

            if (GetOptionById(VIDEO_ENCODER_CHOOSER_OPTION_ID).OptionItems.Count > 0)
            {
                OptionItem passthrough = new OptionItem(GetOptionById(VIDEO_ENCODER_CHOOSER_OPTION_ID));
                passthrough.Title = PASSTHROUGH_TEXT;
                passthrough.Value.SetValue(PASSTHROUGH_TEXT);
                GetOptionById(VIDEO_ENCODER_CHOOSER_OPTION_ID).OptionItems.Insert(0, passthrough);

                OptionItem discard = new OptionItem(GetOptionById(VIDEO_ENCODER_CHOOSER_OPTION_ID));
                discard.Title = DISCARD_TEXT;
                discard.Value.SetValue(DISCARD_TEXT);
                GetOptionById(VIDEO_ENCODER_CHOOSER_OPTION_ID).OptionItems.Insert(0, discard);
            }


        }

        /// <summary>
        /// Reached through Option's value-change handler for every option parented to this
        /// configuration; the base class handles the change first.
        /// </summary>
        public override void ValueChanged(Option changedOption)
        {
            base.ValueChanged(changedOption);

            EncodingTask encodingTask = (EncodingTask)ConfigurationManager.GetConfigurationGroupById("encoding_task_group_id");

            // Change exporter if user changes exporter option
            if (changedOption.Id == EXPORTER_CHOOSER_OPTION_ID && isInitialized)
            {
                // Selecting this exporter again does nothing; any other id makes the task switch
                // to that exporter's configuration.
                if (!changedOption.Value.StringValue.Equals(Id))
                {
                    Logger.Log(Logger.LogLevel.trace, this, "Change exporter to: " + changedOption.Value.Value);
                    encodingTask.SetExporter((ExporterConfiguration)ConfigurationManager.GetConfigurationById(changedOption.Value.StringValue));
                }

            }
            // Change encoder if user changes encoder option
            else if ((changedOption.Id == VIDEO_ENCODER_CHOOSER_OPTION_ID || changedOption.Id == AUDIO_ENCODER_CHOOSER_OPTION_ID))
            {
                // Null values and changes made while isInitialized is false are ignored.
                if (changedOption.Value.Value != null && isInitialized)
                {
                    if (changedOption.Value.StringValue == PASSTHROUGH_TEXT || changedOption.Value.StringValue == DISCARD_TEXT)
                    {
                        if (changedOption.Id == AUDIO_ENCODER_CHOOSER_OPTION_ID)
                        {
                            //Keep and restore old value
                            if (oldAudioEncoderHelp == "")
                            {
                                oldAudioEncoderHelp = encodingTask.AudioEncoder.HelpLink;
                            }
                            if (changedOption.Value.StringValue == DISCARD_TEXT)
                            {
                                encodingTask.AudioEncoder.HelpLink = "Audio_Codecs/encoder_audio_discard.htm";
                            }
                            else
                            {
                                encodingTask.AudioEncoder.HelpLink = "Audio_Codecs/encoder_audio_passthrough.htm";
                            }
                        }
                        else
                        {
                            //Keep and restore old value
                            if (oldVideoEncoderHelp == "")
                            {
                                oldVideoEncoderHelp = encodingTask.VideoEncoder.HelpLink;
                            }
                            if (changedOption.Value.StringValue == DISCARD_TEXT)
                            {
                                encodingTask.VideoEncoder.HelpLink = "Video_Codecs/encoder_video_discard.htm";
                            }
                            else
                            {
                                encodingTask.VideoEncoder.HelpLink = "Video_Codecs/encoder_video_passthrough.htm";
                            }
                        }
                        // The task keeps its current encoder; only its help link is swapped for
                        // the discard or pass-through page.
                        return;
                    }

                    Configuration configurationByOptionValue = ConfigurationManager.GetConfigurationById(changedOption.Value.StringValue);
                    if (changedOption.Id == AUDIO_ENCODER_CHOOSER_OPTION_ID)
                    {
                        //Restore help link
                        if(oldAudioEncoderHelp != "")
                        {
                            encodingTask.AudioEncoder.HelpLink = oldAudioEncoderHelp;
                            oldAudioEncoderHelp = "";
                        }

                        // Reference comparison; the task is told to switch only when the chosen
                        // configuration is not already its audio encoder.
                        if (encodingTask.AudioEncoder != configurationByOptionValue)
                        {
                            encodingTask.SetAudioEncoder(configurationByOptionValue.Id);
                        }
                    }
                    else
                    {
                        //Restore help link
                        if (oldVideoEncoderHelp != "")
                        {
                            encodingTask.VideoEncoder.HelpLink = oldVideoEncoderHelp;
                            oldVideoEncoderHelp = "";
                        }

                        if (encodingTask.VideoEncoder != configurationByOptionValue)
                        {
                            encodingTask.SetVideoEncoder(configurationByOptionValue.Id);
                        }
                    }
                }
            }
        }
    }
}
