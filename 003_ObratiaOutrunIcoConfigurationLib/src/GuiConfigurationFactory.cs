/*
 * Builds Configuration objects from the old gui XML model (guis, guisGui, options, groups,
 * controls) together with its info metadata, and finds gui/info file pairs on disk. A
 * GenerateConfigurationsFromGui overload picks a Configuration subclass per guisGui from
 * info.common's subType, media and type, then GenerateConfiguration fills in the name, option
 * groups, options, value restrictions, controls, list items, enablers, filters and external value
 * setters. ParseValue turns the raw attribute strings into typed values for defaults and list
 * items. FindAllGuisInfos walks a directory tree and pairs each info.xml with a .tix file loaded
 * through GuiConfigurationManager. The factory holds no per-call state, so calls need no set
 * order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui;

using Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations;
using Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations.Handlers;

using Obratia.Outrun.Utilities.Localization;
using Obratia.Outrun.Utilities.Logging;

using OptionType = Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui.guisGuiOptionsOptionType;

namespace Obratia.Outrun.Ico.ConfigurationLibrary {
    /// <summary>
    /// Singleton factory; the only state is the shared instance and a constant group id, so results
    /// depend only on the arguments passed.
    /// </summary>
    public sealed class GuiConfigurationFactory {

        /// <summary>
        /// Private so the static instance below is the only object of this type.
        /// </summary>
        private GuiConfigurationFactory() {
        }

        /// <summary>
        /// Created once when the type is initialised and returned by Instance.
        /// </summary>
        private static readonly GuiConfigurationFactory instance = new GuiConfigurationFactory();

        public static GuiConfigurationFactory Instance {
            get {
                return instance;
            }
        }

        /// <summary>
        /// Key of the group that GenerateConfiguration creates for options without an
        /// optionGroupId; the same key is used to add that group to the root dictionary and to look
        /// it up again.
        /// </summary>
        private const String defaultGroupId = "defaultGroupId";

        /// <summary>
        /// Converts a raw attribute string to the boxed CLR value for the given option type.
        /// Strings pass through unchanged, bool is true only for exactly "1", int goes through
        /// int.Parse, and both double and float come back as a float. Lists throw, and any type
        /// without a case returns null.
        /// </summary>
        public object ParseValue(string value, OptionType valueType) {

            switch (valueType) {
                case OptionType.@string:
                    return value;
                case OptionType.@bool:
                    // Only the literal "1" counts as true; "true", "0", an empty string or null
                    // all give false.
                    if (value == "1")
                        return true;
                    else
                        return false;
                case OptionType.list:
                    // List options are mapped to int by GenerateConfiguration before this is
                    // called, so reaching this case means a caller passed the list type directly.
                    throw new Exception("Lists should not be value parsed");
                case OptionType.@int:
                    // Throws on null or non-numeric text; GenerateConfiguration catches that and
                    // rethrows with the option id in the message.
                    return int.Parse(value);
                case OptionType.@double:

                    Object vData;

                    try {
                        // First tries treating "." as the decimal point by swapping it for the
                        // current culture's separator. Example with a "," culture: "2.5" becomes
                        // "2,5" and parses to 2.5.
                        vData = float.Parse(value.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), NumberStyles.Float);
                    } catch ( System.Exception ) {
                        // Fallback for text written with a comma. Example with a "." culture:
                        // "2,5" fails above because NumberStyles.Float allows no group separators,
                        // then becomes "2.5" here and parses. A null value throws here and leaves
                        // the method.
                        vData = float.Parse( value.Replace( ",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator ) );
                    }

                    return vData;
                case OptionType.@float:

                    try {
                        // Same two-step parse as the double case, so both types give a float.
                        vData = float.Parse(value.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), NumberStyles.Float);
                    } catch ( System.Exception ) {
                        vData = float.Parse( value.Replace( ",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator ) );
                    }

                    return vData;

                default:
                    // Covers enum values with no case above; the caller then stores null as the
                    // value.
                    return null;

            }
        }

        /// <summary>
        /// Used for old gui.xml, not for old info.xml+tix
        /// </summary>
        public Configuration GenerateConfigurationFromGui(ConfigurationManager configurationManager, guis guis) {

            // Takes only the first configuration. An empty guis.gui array makes the list empty and
            // this index throws, and a "size" subtype would put the watermark resize configuration
            // first, though the blank info built by the overload carries no subtype.
            return this.GenerateConfigurationsFromGui(configurationManager, guis)[0];

        }

        public List<Configuration> GenerateConfigurationsFromGui(ConfigurationManager configurationManager, guis guis) {

            // Blank info so the shared builder can read info.common. The uniqueId then starts with
            // whatever type and subType infoCommon holds by default; if both are null the
            // concatenation turns them into empty strings, giving "__" + id.
            info lInfo = new info();
            lInfo.common = new infoCommon();

            return this.GenerateConfigurationsFromGui(configurationManager, guis, lInfo, XmlConfiguration.XmlConfigurationTypes.noncomponentGui);
        }

        public List<Configuration> GenerateComponentConfigurationsFromGui(ConfigurationManager configurationManager, guis guis, info info) {

            XmlConfiguration.XmlConfigurationTypes xmlConfigurationType = XmlConfiguration.XmlConfigurationTypes.undefined;

            try {
                // Enum.Parse is case-sensitive and needs the exact member name; a null or unknown
                // type is rethrown as an Exception that names the bad value.
                xmlConfigurationType = (XmlConfiguration.XmlConfigurationTypes)Enum.Parse( typeof( XmlConfiguration.XmlConfigurationTypes ), info.common.type );
            } catch {
                throw new Exception( "XmlConfigurationType type not defined: " + info.common.type );
            }

            return this.GenerateConfigurationsFromGui(configurationManager, guis, info, xmlConfigurationType);

        }

        public List<Configuration> GenerateConfigurationsFromGui(ConfigurationManager configurationManager, guis guis, info info, XmlConfiguration.XmlConfigurationTypes xmlConfigurationType) {

            List<Configuration> configurations = new List<Configuration>();

            // Each guisGui yields one configuration, except the "size" subtype, which yields two.
            foreach (guisGui gui in guis.gui) {
                String id = gui.id;

                if (id == null) {
                    // Fallback so every uniqueId has a third part even when the gui element has no
                    // id.
                    id = "undefined_id";
                }

                // Example: type "filter", subType "wate", id "main" give "filter_wate_main", which
                // matches the watermark check below. The checks run in this order, so a special
                // subtype wins over the generic choice by xmlConfigurationType.
                String uniqueId = info.common.type + "_" + info.common.subType + "_" + id;

                XmlConfiguration configuration = null;

                // Matched against the whole uniqueId, so "_wate_" inside the type or id can select
                // this branch too.
                if (uniqueId.Contains("_wate_")) {
                    configuration = new WatermarkFilter(configurationManager, uniqueId, gui, info);
                } else if (info.common.subType == "vtro" || info.common.subType == "atro") {
                    configuration = new IntroOutroFilter(configurationManager, uniqueId, gui, info);
                } else if (info.common.subType == "ftim") {
                    configuration = new FineTimeFilter(configurationManager, uniqueId, gui, info);
                } else if (info.common.subType == "size") // Resize filter
                {
                    // Resize guis also produce a watermark resize configuration under a fixed id.
                    // It is fully built and added here, and its name and help link are set after
                    // GenerateConfiguration so they replace whatever the gui supplied.
                    configuration = new WatermarkResizeFilterConfiguration(configurationManager, "watermark_resize_id", gui, info);
                    this.GenerateConfiguration(configuration, gui, info);
                    configuration.Name = "Watermark Resize";
                    configuration.HelpLink = "Video_Filters/filter_watr.htm";
                    configurations.Add(configuration);

                    // The normal resize configuration then goes through the shared build and add
                    // steps at the end of the loop.
                    configuration = new ResizeFilterConfiguration(configurationManager, uniqueId, gui, info);

                } else if (info.common.subType == "wma_") // wma_wind to WindowsMediaAudio
                {
                    configuration = new WindowsMediaAudioEncoder(configurationManager, uniqueId, gui, info);
                } else if (info.common.subType == "qt__") // qt__quic to QuickTimeVideo
                {
                    configuration = new QuickTimeVideoEncoder(configurationManager, uniqueId, gui, info);
                } else {
                    // Generic fallback: the class comes from xmlConfigurationType, and for
                    // compressors and filters also from info.common.media.
                    if (xmlConfigurationType == XmlConfiguration.XmlConfigurationTypes.noncomponentGui) {
                        configuration = new XmlConfiguration(configurationManager, uniqueId, gui, info);
                        // Only the plain XmlConfiguration gets its type set here; the other
                        // constructors receive the type implicitly or, for ComponentConfiguration,
                        // as an argument.
                        configuration.XmlConfigurationType = xmlConfigurationType;

                    } else if (xmlConfigurationType == XmlConfiguration.XmlConfigurationTypes.exporter) {
                        configuration = new ComponentConfigurations.ExporterConfiguration(configurationManager, uniqueId, gui, info);
                    } else if (xmlConfigurationType == XmlConfiguration.XmlConfigurationTypes.compressor) {

                        // Any media other than "video", including null, gives an audio encoder.
                        if( info.common.media == "video" ) {
                            configuration = new ComponentConfigurations.VideoEncoderConfiguration( configurationManager, uniqueId, gui, info );
                        } else {
                            configuration = new ComponentConfigurations.AudioEncoderConfiguration( configurationManager, uniqueId, gui, info );
                        }

                    } else if (xmlConfigurationType == XmlConfiguration.XmlConfigurationTypes.packetizer) {
                        configuration = new ComponentConfigurations.PacketizerConfiguration(configurationManager, uniqueId, gui, info);
                    } else { // filters
                        // Filter-like types; a media value other than audio, video or any falls
                        // back to ComponentConfiguration, which is the only constructor here that
                        // is passed xmlConfigurationType.
                        if( info.common.media == "audio" ) {

                            configuration = new AudioFilterConfiguration( configurationManager, uniqueId, gui, info );

                        } else if( info.common.media == "video" ) {
                            configuration = new VideoFilterConfiguration( configurationManager, uniqueId, gui, info );
                        } else if( info.common.media == "any" ) {
                            configuration = new AnyFilterConfiguration( configurationManager, uniqueId, gui, info );
                        } else {
                            // Also reached for every xmlConfigurationType not tested above, such
                            // as undefined.
                            configuration = new ComponentConfigurations.ComponentConfiguration(configurationManager, uniqueId, gui, info, xmlConfigurationType);
                        }
                    }

                }
                // Shared build step for every branch; for "size" this handles the second, resize
                // configuration.
                this.GenerateConfiguration(configuration, gui, info);
                configurations.Add(configuration);
            }


            return configurations;

        }

        /// <summary>
        /// Copies one guisGui into a configuration. Groups are handled first so options can be
        /// placed in them, and each option gets its value type, default, restrictions, controls and
        /// items before AddOption is called. Any malformed value throws, leaving the configuration
        /// partly filled.
        /// </summary>
        public void GenerateConfiguration(Configuration configuration, guisGui gui, info info) {

            // Local index of every group in this gui by id, nested ones included, so both child
            // groups and options can find their group; the configuration's root dictionary holds
            // only the top-level groups.
            Dictionary<String, OptionGroup> optionGroupDictionary = new Dictionary<string, OptionGroup>();

            // Name precedence is gui.name, then info.common.name, then "no name".
            if (gui.name != null) {
                configuration.Name = gui.name;
            } else if (info.common.name != null) {
                configuration.Name = info.common.name;
            } else {
                configuration.Name = "no name";
                if (configuration is ComponentConfigurations.ExporterConfiguration) {
                    configuration.Name = "no name";
                }
            }

            // Whichever name was chosen, the fallback included, is passed through the localizer,
            // so the stored name is the translated text.
            configuration.Name = Localizer.GetText(configuration.Name);

            // Without a helpLink in the gui, the configuration keeps its existing HelpLink.
            if (gui.helpLink != null) {
                configuration.HelpLink = gui.helpLink;
            }

            if (gui.options != null) {
                if (gui.options.optiongroup != null) {
                    // A group's parent must appear earlier in this list; otherwise the parent
                    // lookup below throws KeyNotFoundException.
                    foreach (guisGuiOptionsOptiongroup optionGroup in gui.options.optiongroup) {
                        OptionGroup group = new OptionGroup();
                        group.Id = optionGroup.id;
                        group.Title = optionGroup.title;
                        // Maps by enum member name, so both enums need matching names; a missing
                        // name makes Enum.Parse throw.
                        group.Type = (OptionGroup.OptionGroupTypes)Enum.Parse( typeof( OptionGroup.OptionGroupTypes ), optionGroup.type.ToString() );

                        // Dictionary.Add throws ArgumentException on a repeated group id within
                        // this gui, before the group is placed anywhere.
                        optionGroupDictionary.Add( group.Id, group );

                        if( optionGroup.parentId != null ) {
                            group.ParentId = optionGroup.parentId;

                            // Child groups live only inside their parent's ChildGroups, not in the
                            // root dictionary.
                            optionGroupDictionary[group.ParentId].ChildGroups.Add( group );
                        } else {
                            // A top-level id already in the root dictionary is logged as a warning
                            // and rethrown with the id in the message.
                            try {
                                configuration.RootOptionGroupDictionary.Add(group.Id, group);
                            } catch (ArgumentException aException) {
                                String lMessage = "The option group id is already defined: " + group.Id;
                                Logger.Log(Logger.LogLevel.warning, this, lMessage);
                                throw new ArgumentException(lMessage, aException);
                            }
                        }
                    }
                }

                // Create default optiongroup for all top level options
                OptionGroup defaultGroup = new OptionGroup();
                // Created whenever the gui has an options element, even with no groups, so options
                // without a group always have a home.
                defaultGroup.Id = defaultGroupId;

                // Added after the explicit groups; a top-level group already using the id
                // "defaultGroupId" makes this Add throw.
                configuration.RootOptionGroupDictionary.Add( defaultGroup.Id, defaultGroup );

            }
            if (gui.options != null && gui.options.option != null) {
                foreach (guisGuiOptionsOption guiOption in gui.options.option) {

                    // Every "private::" in the id is removed, so "private::quality" is stored as
                    // "quality".
                    Option option = new Option(configuration, guiOption.id.Replace("private::", ""));

                    OptionType loopOptionType = guiOption.type;

                    // List options hold the numeric value of the chosen item, so they are parsed
                    // and typed as int.
                    if (loopOptionType == Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui.guisGuiOptionsOptionType.list) {
                        loopOptionType = OptionType.@int;
                    }

                    OptionType tValue = loopOptionType;

                    switch (tValue) {
                        case OptionType.@string:
                            option.ValueType = OptionValue.ValueTypes.String;
                            break;
                        case OptionType.@bool:
                            option.ValueType = OptionValue.ValueTypes.Boolean;
                            break;
                        case OptionType.@int:
                            option.ValueType = OptionValue.ValueTypes.Integer;
                            break;
                        case OptionType.@double:
                            option.ValueType = OptionValue.ValueTypes.Float;
                            break;
                        case OptionType.@float:
                            option.ValueType = OptionValue.ValueTypes.Float;
                            break;
                    }

                    // A string option with no default stores null, while numeric types with no
                    // default throw and are rethrown below naming the value, type and option id.
                    try {
                        option.DefaultValue.SetValue(this.ParseValue(guiOption.@default, loopOptionType));
                    } catch (Exception lUnhandledException) {
                        String lMessage = "Default value is not in the right format: " + guiOption.@default + ", " + loopOptionType + ", option: " + option.Id;
                        Logger.Log(Logger.LogLevel.warning, this, lMessage);
                        throw new Exception(lMessage);
                    }

                    if (guiOption.limited != null) {
                        foreach (guisGuiOptionsOptionLimited optionLimited in guiOption.limited) {
                            // Stores the referenced id with each "limit::" removed.
                            option.FilteredBy.Add(optionLimited.by.Replace("limit::", ""));
                        }
                    }
                    option.Title = guiOption.title;

                    // Appends the unit to the title, e.g. "Bitrate" and "kbps" give "Bitrate
                    // (kbps)".
                    if (guiOption.unit != null && guiOption.unit != "") {
                        option.Title = option.Title + " (" + guiOption.unit + ")";
                    }

                    if (guiOption.optionGroupId != null) {
                        // The id must name a group from this gui's local dictionary, nested groups
                        // included; an unknown id throws KeyNotFoundException, which is not caught
                        // here.
                        optionGroupDictionary[guiOption.optionGroupId].Options.Add( option );
                    } else {
                        try {
                            // Ungrouped options go to the default group; a failed lookup is logged
                            // and the original exception is rethrown.
                            configuration.RootOptionGroupDictionary[defaultGroupId].Options.Add(option);
                        } catch (Exception lUnhandledException) {
                            String lMessage = "Groups are defined but this option is not contained in one (put it in a group): " + option.Id;
                            Logger.Log(Logger.LogLevel.warning, this, lMessage);
                            throw;
                        }
                    }

                    // min and max are only applied when their Specified flags are set, and both
                    // are stored as inclusive float limits on the option's value.
                    if (guiOption.minSpecified) {
                        FormatRestriction formatRestriction = new FormatRestriction();
                        formatRestriction.RestrictionValueAsFloat = guiOption.min;
                        option.Value.AddFormatRestriction(FormatRestriction.FormatRestrictionType.minInclusive, formatRestriction);
                    }

                    if (guiOption.maxSpecified) {
                        FormatRestriction formatRestriction = new FormatRestriction();
                        formatRestriction.RestrictionValueAsFloat = guiOption.max;
                        option.Value.AddFormatRestriction(FormatRestriction.FormatRestrictionType.maxInclusive, formatRestriction);
                    }

                    // Controls are attached before any items, whichever control types the gui
                    // lists.
                    this.CreateControls(guiOption, option);

                    // An enables list turns the option into a two-item switch: the true item gets
                    // no enablers, and the false item gets one enabler built with false for each
                    // listed option id.
                    if (guiOption.enables != null) {
                        OptionItem optionItem = new OptionItem(option);
                        optionItem.Value.SetValue(true);

                        option.OptionItems.Add(optionItem);

                        optionItem = new OptionItem(option);
                        // Reuses the variable for the second item; the true item was already added
                        // to OptionItems.
                        optionItem.Value.SetValue(false);

                        foreach (guisGuiOptionsOptionOption tOption in guiOption.enables) {
                            String optionString = tOption.Value;
                            // Option ids from enables are taken as they stand and always refer to
                            // this configuration.
                            OptionEnabler optionEnabler = new OptionEnabler(configuration.Id, optionString, false);
                            optionItem.Enablers.Add(optionEnabler);
                        }

                        option.OptionItems.Add(optionItem);

                    }

                    // For list options each item becomes an OptionItem. The ids any item enables
                    // are gathered, every item then gets an enabler built with false for each
                    // gathered id it does not name, and at the end every enabler whose IsEnabling
                    // is true is removed.
                    if (guiOption.list != null) {
                        // Distinct ids named in any item's enables element, in the order first
                        // seen.
                        List<String> allOptionIds = new List<string>();

                        // item values are parsed with loopOptionType, which is int for list
                        // options, so they must be numeric.
                        foreach (guisGuiOptionsOptionListItem item in guiOption.list.item) {
                            OptionItem optionItem = new OptionItem(option);

                            try {
                                // A bad item value is rethrown with the value, type and option id,
                                // so one bad entry stops the whole configuration.
                                optionItem.Value.SetValue(this.ParseValue(item.value, loopOptionType));
                            } catch (Exception lUnhandledException) {
                                String lMessage = "Item value is not in the right format: " + item.value + ", " + loopOptionType + ", option: " + option.Id;
                                Logger.Log(Logger.LogLevel.warning, this, lMessage);
                                throw new Exception(lMessage);
                            }



                            optionItem.Title = item.title;

                            if (item.Items != null) {
                                foreach (object itemObject in item.Items) {
                                    // Enablers

                                    if (itemObject is guisGuiOptionsOptionListItemEnables) {

                                        // Enablers from list items are built with true and refer
                                        // to this configuration; their ids are also gathered for
                                        // the fill-in pass below.
                                        guisGuiOptionsOptionListItemEnables optionEnable = (guisGuiOptionsOptionListItemEnables)itemObject;

                                        foreach (String key in optionEnable.option) {
                                            String optionId = key;

                                            if (!allOptionIds.Contains(optionId)) {
                                                allOptionIds.Add(optionId);
                                            }

                                            OptionEnabler optionEnabler = new OptionEnabler(configuration.Id, optionId, true);
                                            optionItem.Enablers.Add(optionEnabler);
                                        }

                                    // Filters 
                                    } else if (itemObject.GetType() == typeof(guisGuiOptionsOptionListItemLimits)) {
                                        // Uses an exact type match, unlike the enables branch,
                                        // which also accepts derived types.
                                        guisGuiOptionsOptionListItemLimits optionLimits = (guisGuiOptionsOptionListItemLimits)itemObject;

                                        foreach (guisGuiOptionsOptionListItemLimitsLimit limit in optionLimits.limit) {
                                            // Each limit becomes a Filter with that id whose
                                            // Values hold the permitted values from the limit's
                                            // list.
                                            Filter filter = new Filter {Id = limit.id};

                                            foreach (guisGuiOptionsOptionListItemLimitsLimitItem limitValueItem in limit.list) {
                                                OptionValue limitValue = new OptionValue();
                                                // Values are stored from the raw item text without
                                                // setting a value type.
                                                limitValue.SetValue(limitValueItem.value);
                                                filter.Values.Add(limitValue);

                                            }

                                            optionItem.Filters.Add(filter);
                                        }
                                
                                    // Object
                                    } else if (itemObject.GetType() == typeof(guisGuiOptionsOptionListItemObject)) {
                                        // Each dict key pairs with the string at the same index,
                                        // so dict.string must be at least as long as dict.key or
                                        // the lookup throws IndexOutOfRangeException.
                                        guisGuiOptionsOptionListItemObject tObject = (guisGuiOptionsOptionListItemObject)itemObject;

                                        for (int iter = 0; iter < tObject.dict.key.Length; iter++) {
                                            ExternalValueSetter tExternalValueSetter = new ExternalValueSetter();

                                            String tId = tObject.dict.key[iter];
                                            String tConfigurationId = configuration.Id;

                                            // A dotted key points at another configuration:
                                            // "other.bitrate" gives configuration "other" and
                                            // option "bitrate". With more dots only the first two
                                            // parts are used, so "a.b.c" gives "a" and "b".
                                            if (tObject.dict.key[iter].Contains(".")) {
                                                String[] tStrings = tObject.dict.key[iter].Split('.');

                                                tConfigurationId = tStrings[0];
                                                tId = tStrings[1];
                                            }

                                            tExternalValueSetter.OptionId = tId;
                                            tExternalValueSetter.ConfigurationId = tConfigurationId;

                                            OptionValue tValue1 = new OptionValue();
                                            tValue1.ValueType = OptionValue.ValueTypes.String;
                                            // The value to write is always typed as a string.
                                            tValue1.SetValue(tObject.dict.@string[iter]);

                                            tExternalValueSetter.Value = tValue1;


                                            optionItem.ExternalValueSetters.Add(tExternalValueSetter);
                                        }

                                    }
                                }
                            }

                            option.OptionItems.Add(optionItem);
                        }


                        // Also visits items added by the enables switch above. Example: item A
                        // enables x, item B enables y, so allOptionIds is [x, y]; A gets an
                        // enabler built with false for y, B one for x.
                        foreach (OptionItem optionItem in option.OptionItems) {
                            foreach (String optionId in allOptionIds) {
                                bool optionIdExists = false;

                                foreach (OptionEnabler optionEnabler in optionItem.Enablers) {
                                    if (optionEnabler.OptionId.Equals(optionId)) {
                                        optionIdExists = true;
                                    }
                                }

                                if (!optionIdExists) {
                                    OptionEnabler optionEnabler = new OptionEnabler(configuration.Id, optionId, false);
                                    optionItem.Enablers.Add(optionEnabler);
                                }
                            }
                        }

                        foreach (OptionItem lOptionItem in option.OptionItems) {
                            // Iterates a snapshot from ToArray so removing from Enablers does not
                            // disturb the loop.
                            foreach (OptionEnabler lOptionEnabler in lOptionItem.Enablers.ToArray()) {
                                if (lOptionEnabler.IsEnabling) {
                                    lOptionItem.Enablers.Remove(lOptionEnabler);
                                }
                            }
                        }
                    }

                    // Registered only after items are built, so the configuration receives the
                    // completed option.
                    configuration.AddOption(option);
                }
            }
        }


        /// <summary>
        /// Turns each control element of a gui option into an OptionControl attached to that
        /// option. Orientation, title alignment or title position values without a case leave the
        /// OptionControl's own defaults.
        /// </summary>
        private void CreateControls(guisGuiOptionsOption guiOption, Option option) {
            if (guiOption.control != null) {

                foreach (Control guiControl in guiOption.control) {
                    OptionControl control = new OptionControl(option);

                    try {
                        // Maps by member name; an unknown name is rethrown as an Exception naming
                        // the type.
                        control.Type = (OptionControl.ControlType)Enum.Parse( typeof( OptionControl.ControlType ), guiControl.type.ToString() );
                    } catch {
                        throw new Exception( "Contol type not defined: " + guiControl.type );
                    }
                    switch (guiControl.orientation) {
                        case ControlOrientation.horizontal:
                            control.ControlOrientation = OptionControl.ControlOrientationTypes.horizontal;
                            break;
                        case ControlOrientation.vertical:
                            control.ControlOrientation = OptionControl.ControlOrientationTypes.vertical;
                            break;
                    }

                    switch (guiControl.titleAlign) {
                        case ControlTitleAlign.left:
                            control.TitleAlign = OptionControl.TitleAlignTypes.left;
                            break;
                        case ControlTitleAlign.right:
                            control.TitleAlign = OptionControl.TitleAlignTypes.right;
                            break;
                        case ControlTitleAlign.center:
                            control.TitleAlign = OptionControl.TitleAlignTypes.center;
                            break;
                    }

                    switch (guiControl.titlePosition) {
                        case ControlTitlePosition.left:
                            control.TitlePosition = OptionControl.TitlePositionTypes.left;
                            break;
                        case ControlTitlePosition.right:
                            control.TitlePosition = OptionControl.TitlePositionTypes.right;
                            break;
                        case ControlTitlePosition.top:
                            control.TitlePosition = OptionControl.TitlePositionTypes.top;
                            break;
                        case ControlTitlePosition.bottom:
                            control.TitlePosition = OptionControl.TitlePositionTypes.bottom;
                            break;
                    }

                    // width and height are text in the XML; int.Parse throws on null or
                    // non-numeric values, and the exception is not caught here.
                    control.WidthInChars = int.Parse(guiControl.width);
                    control.HeightInChars = int.Parse(guiControl.height);

                    control.NewLine = guiControl.newLine;

                    if (guiControl.controlparameter != null) {
                        foreach (ControlControlparameter controlParameter in guiControl.controlparameter) {
                            // Parameters are stored by name; a repeated name within one control
                            // depends on how ControlParameterDictionary.Add treats duplicates.
                            control.ControlParameterDictionary.Add(controlParameter.name, controlParameter.value);
                        }
                    }

                    option.OptionControls.Add(control);
                }

            }
        }

        //Old infoxml + tix
        public List<GuisInfoPair> LoadAllGuisInfos( string basePath ) {
            // Starts the recursive search with a fresh list; the same list object is returned
            // filled.
            return this.FindAllGuisInfos( basePath, new List<GuisInfoPair>() );
        }

        /// <summary>
        /// Depth-first walk that appends a pair for each directory where both an info.xml and a
        /// .tix file loaded, then recurses into subdirectories with the same list. Load errors are
        /// logged and skipped, but a missing or unreadable directory throws out of the walk.
        /// </summary>
        public List<GuisInfoPair> FindAllGuisInfos( string basePath, List<GuisInfoPair> currentList ) {
            DirectoryInfo directoryInfo = new DirectoryInfo( basePath );

            GuisInfoPair lGuisInfoPair = new GuisInfoPair();

            foreach( FileInfo fileInfo in directoryInfo.GetFiles( "*.xml" ) ) {
                try {
                    // Exact, case-sensitive name match; other .xml files in the directory are
                    // ignored.
                    if( fileInfo.Name == "info.xml" ) {
                        lGuisInfoPair.info = InfoConfigurationManager.Instance.LoadInfoXml( fileInfo.FullName );
                    }
                } catch( Exception exception ) {
                    Logger.Log( Logger.LogLevel.error, this, "Load of configuration failed: " + fileInfo.FullName + "\n" + exception.ToString() );
                }
            }

            FileInfo[] lInfoFileInfos = directoryInfo.GetFiles( "*.tix" );

            // Only the first .tix returned by GetFiles is used, and that order is not guaranteed,
            // so with several files the one chosen may vary.
            if( lInfoFileInfos.Length > 1 ) {
                Logger.Log( Logger.LogLevel.warning, this, "Multiple tix-files for: " + basePath );
            }

            if( lInfoFileInfos.Length > 0 ) {
                try {
                    // The .tix content is read as a gui XML document.
                    lGuisInfoPair.guis = GuiConfigurationManager.Instance.LoadGuiXmlFile( lInfoFileInfos[0].FullName );
                } catch( Exception exception ) {
                    Logger.Log( Logger.LogLevel.error, this, "Load of configuration (tix) failed: " + lInfoFileInfos[0].FullName + "\n" + exception.ToString() );
                }
            }

            // A directory with only one of the two files, or a failed load, contributes nothing.
            if( lGuisInfoPair.info != null && lGuisInfoPair.guis != null )
                currentList.Add( lGuisInfoPair );

            foreach( DirectoryInfo subDirectoryInfo in directoryInfo.GetDirectories() ) {
                this.FindAllGuisInfos( subDirectoryInfo.FullName, currentList );
            }

            return currentList;
        }

        /// <summary>
        /// Holds one directory's deserialized guis and info; the fields are public and may be set
        /// directly or through the constructor.
        /// </summary>
        public class GuisInfoPair {
            public guis guis;
            public info info;

            public GuisInfoPair() {}
            public GuisInfoPair(
                guis _guis,
                info _info
            ) {
                this.guis = _guis;
                this.info = _info;
            }
        }
    }
}
