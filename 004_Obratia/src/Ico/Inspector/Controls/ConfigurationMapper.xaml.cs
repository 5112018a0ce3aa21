/*
 * Edits a routing matrix of input channel, output channel and output track as a list of rows,
 * where each row stands for one on/off option in the parent configuration. AttachOption reads four
 * leading options by position (channel mode and three counts), collects the mapping options from
 * the attached option onward, and hooks change events; DetachOption unhooks the same handlers, so
 * the two calls must be paired. UpdateControlValue turns options whose value is 1 into rows. Each
 * row edit runs ActiveMapping.ChannelChanged, which rewrites the mapping options from the rows. A
 * change to a count prunes out-of-range rows and rebuilds the selectable lists and the
 * channel-order help text.
 */
namespace Obratia.Ico.Inspector.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using Obratia.Outrun.Ico.ConfigurationLibrary;

    /// <summary>
    /// Interaction logic for ConfigurationMapper.xaml
    /// </summary>
    public partial class ConfigurationMapper : UserControl, ControlInterface, INotifyPropertyChanged
    {
        /// <summary>
        /// Dimensions of the mapping matrix; ChannelChanged uses them to compute each row's
        /// position in AllMappings, and AttachOption uses them to cap that list at 24 × 24 × 8 =
        /// 4608 entries.
        /// </summary>
        public const int MAX_CHANNELS = 24;
        public const int MAX_TRACKS = 8;

        #region ViewModel

        /// <summary>
        /// Mapping options in configuration order, starting at the attached option; ChannelChanged
        /// indexes them track-major, then by input channel, then by output channel.
        /// </summary>
        List<Option> allMappings = new List<Option>();
        public List<Option> AllMappings
        {
            get { return allMappings; }
            set { allMappings = value; }
        }

        /// <summary>
        /// Full lists of selectable channels and tracks, filled in the constructor; the Current
        /// collections below are leading ranges of these and hold the same instances.
        /// </summary>
        List<ChannelDefinition> inChannels = new List<ChannelDefinition>();
        public List<ChannelDefinition> InChannels
        {
            get { return inChannels; }
            set { inChannels = value; }
        }

        List<ChannelDefinition> outChannels = new List<ChannelDefinition>();
        public List<ChannelDefinition> OutChannels
        {
            get { return outChannels; }
            set { outChannels = value; }
        }

        List<ChannelDefinition> outTracks = new List<ChannelDefinition>();
        public List<ChannelDefinition> OutTracks
        {
            get { return outTracks; }
            set { outTracks = value; }
        }

        /// <summary>
        /// Rows for the enabled mappings; ChannelChanged writes the option values from this
        /// collection.
        /// </summary>
        ObservableCollection<ActiveMapping> activeMappings = new ObservableCollection<ActiveMapping>();
        public ObservableCollection<ActiveMapping> ActiveMappings
        {
            get { return activeMappings; }
            set { activeMappings = value; }
        }

        /// <summary>
        /// Replaced as a whole rather than edited in place, so the setter raises PropertyChanged
        /// whenever the allowed range changes.
        /// </summary>
        ObservableCollection<ChannelDefinition> currentInChannels = new ObservableCollection<ChannelDefinition>();
        public ObservableCollection<ChannelDefinition> CurrentInChannels
        {
            get { return currentInChannels; }
            set
            {
                currentInChannels = value;
                NotifyPropertyChanged("CurrentInChannels");
            }
        }

        ObservableCollection<ChannelDefinition> currentOutChannels = new ObservableCollection<ChannelDefinition>();
        public ObservableCollection<ChannelDefinition> CurrentOutChannels
        {
            get { return currentOutChannels; }
            set
            {
                currentOutChannels = value;
                NotifyPropertyChanged("CurrentOutChannels");
            }
        }


        ObservableCollection<ChannelDefinition> currentOutTracks = new ObservableCollection<ChannelDefinition>();
        public ObservableCollection<ChannelDefinition> CurrentOutTracks
        {
            get { return currentOutTracks; }
            set
            {
                currentOutTracks = value;
                NotifyPropertyChanged("CurrentOutTracks");
            }
        }

        string helpTextIn = "";
        public string HelpTextIn
        {
            get { return helpTextIn; }
            set
            {
                helpTextIn = value;
                NotifyPropertyChanged("HelpTextIn");
            }
        }

        string helpTextOut = "";
        public string HelpTextOut
        {
            get { return helpTextOut; }
            set
            {
                helpTextOut = value;
                NotifyPropertyChanged("HelpTextOut");
            }
        }

        /// <summary>
        /// Speaker order per channel count, used when channel mode is 0; a count without an entry
        /// gets empty help text.
        /// </summary>
        Dictionary<int, string> helpDic = new Dictionary<int, string>()
        {
            { 2, "L, R"},
            { 3, "C, L, R"},
            { 4, "L, R, C, LFE"},
            { 5, "C, L, R, Ls, Rs"},
            { 6, "C, L, R, Ls, Rs, LFE"},
            { 8, "C, L, R, Ls, Rs, Lsd, Rsd, LFE"}
        };

        /// <summary>
        /// Order used for any channel mode other than 0; it has no entry for 2 channels, so stereo
        /// shows no help text in this mode.
        /// </summary>
        Dictionary<int, string> helpDicSMTPE = new Dictionary<int, string>()
        {
            { 3, "L, R, C"},
            { 4, "L, R, C, LFE"},
            { 5, "L, R, C, Ls, Rs"},
            { 6, "L, R, C, LFE, Ls, Rs"},
            { 8, "L, R, C, LFE, Ls, Rs, Lsd, Rsd"}
        };

        #endregion

        public ConfigurationMapper()
        {
            // Builds channels 1–24 and tracks 1–8 with zero-padded titles: channel 7 gets "07" and
            // channel 12 gets "12".
            for (int c = 1; c < 25; c++)
            {
                InChannels.Add(new ChannelDefinition() { Channel = c, Title = c < 10 ? "0" + c : "" + c });
                OutChannels.Add(new ChannelDefinition() { Channel = c, Title = c < 10 ? "0" + c : "" + c });
            }
            for (int t = 1; t < 9; t++)
            {
                OutTracks.Add(new ChannelDefinition() { Channel = t, Title = t < 10 ? "0" + t : "" + t });
            }

            // DataContext is set before InitializeComponent so bindings created while the XAML
            // loads resolve against this control.
            this.DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Helper options assigned in AttachOption and null until then, so the limit properties
        /// below must not be read before attaching.
        /// </summary>
        Option channelModeOption;
        Option in_channelsOption;
        Option out_channelsOption;
        Option out_tracksOption;

        /// <summary>
        /// The three limits are read from their options on every access and double as GetRange
        /// lengths, so channel counts must lie between 0 and 24 and the track count between 0 and
        /// 8, or GetRange throws.
        /// </summary>
        public int CurrentInChannelsLimit
        {
            get { return in_channelsOption.Value.IntegerValue; }
        }

        public int CurrentOutChannelsLimit
        {
            get { return out_channelsOption.Value.IntegerValue; }
        }

        public int CurrentOutTracksLimit
        {
            get { return out_tracksOption.Value.IntegerValue; }
        }


        private Option option;

        public void AttachOption(Option option, OptionControl optionControl)
        {
            this.option = option;

            int count = 0;

            // The first four options of the parent configuration are taken, by position only, as
            // channel mode, input count, output count and track count.
            channelModeOption     = option.ParentConfiguration.Options.Values.ElementAt(0);
            in_channelsOption     = option.ParentConfiguration.Options.Values.ElementAt(1);
            out_channelsOption    = option.ParentConfiguration.Options.Values.ElementAt(2);
            out_tracksOption      = option.ParentConfiguration.Options.Values.ElementAt(3);

            // A mode change only affects the help text, while a count change can drop rows, so the
            // two kinds of change get separate handlers.
            channelModeOption.OptionOptionValueChanged += channelModeOption_OptionOptionValueChanged;

            in_channelsOption.OptionOptionValueChanged  += helperOptions_OptionOptionValueChanged;
            out_channelsOption.OptionOptionValueChanged += helperOptions_OptionOptionValueChanged;
            out_tracksOption.OptionOptionValueChanged   += helperOptions_OptionOptionValueChanged;

            // Collects the attached option and every option after it; the loop stops once count
            // passes 24 × 24 × 8 = 4608.
            bool found = false;
            foreach (Option otherOption in option.ParentConfiguration.Options.Values)
            {
                if (otherOption == option)
                {
                    found = true;
                }
                if (found)
                {
                    AllMappings.Add(otherOption);
                    count++;
                    if (count > MAX_CHANNELS * MAX_CHANNELS * MAX_TRACKS)
                    {
                        break;
                    }
                }
            }

            // AllMappings must be complete before UpdateControlValue, because the rows it creates
            // look up their option in that list through ChannelChanged.
            CurrentInChannels = new ObservableCollection<ChannelDefinition>(inChannels.GetRange(0, CurrentInChannelsLimit));
            CurrentOutChannels = new ObservableCollection<ChannelDefinition>(outChannels.GetRange(0, CurrentOutChannelsLimit));
            CurrentOutTracks = new ObservableCollection<ChannelDefinition>(outTracks.GetRange(0, CurrentOutTracksLimit));

            UpdateHelpText();

            UpdateControlValue();
            UpdateState();

            // Subscribed after the first state sync. DetachOption assumes AttachOption has run,
            // because option is null until then.
            option.OptionStateChanged += option_OptionStateChanged;
        }

        /// <summary>
        /// Must undo every subscription made in AttachOption; a handler left attached would keep
        /// changing this control after it is detached.
        /// </summary>
        public void DetachOption()
        {
            option.OptionStateChanged -= option_OptionStateChanged;

            channelModeOption.OptionOptionValueChanged  -= channelModeOption_OptionOptionValueChanged;

            in_channelsOption.OptionOptionValueChanged  -= helperOptions_OptionOptionValueChanged;
            out_channelsOption.OptionOptionValueChanged -= helperOptions_OptionOptionValueChanged;
            out_tracksOption.OptionOptionValueChanged   -= helperOptions_OptionOptionValueChanged;
        }

        #region Event handling

        private void option_OptionStateChanged(Object sender, ConfigurationEventArgs e)
        {
            UpdateState();
        }

        private void channelModeOption_OptionOptionValueChanged(object sender, ConfigurationEventArgs e)
        {
            UpdateHelpText();
        }

        /// <summary>
        /// Runs when any count option changes. Rows that use a channel or track beyond the new
        /// count are dropped and their option is reset to 0; for example, lowering the input count
        /// from 8 to 6 removes rows with input 7 or 8.
        /// </summary>
        void helperOptions_OptionOptionValueChanged(object sender, ConfigurationEventArgs e)
        {
            // Rows are collected first and removed in a second loop, because removing from an
            // ObservableCollection while enumerating it throws.
            List<ActiveMapping> mappingsToRemove = new List<ActiveMapping>();
            foreach (ActiveMapping activeMapping in ActiveMappings)
            {
                if (activeMapping.InChannel.Channel > CurrentInChannelsLimit ||
                    activeMapping.OutChannel.Channel > CurrentOutChannelsLimit ||
                    activeMapping.OutTrack.Channel > CurrentOutTracksLimit)
                {
                    mappingsToRemove.Add(activeMapping);
                }
            }
            foreach (ActiveMapping activeMapping in mappingsToRemove)
            {
                activeMapping.MappingOption.SetValue(0);
                ActiveMappings.Remove(activeMapping);
            }

            // New collections replace the old ones so that the setters raise PropertyChanged for
            // each list.
            CurrentInChannels = new ObservableCollection<ChannelDefinition>(inChannels.GetRange(0, CurrentInChannelsLimit));
            CurrentOutChannels = new ObservableCollection<ChannelDefinition>(outChannels.GetRange(0, CurrentOutChannelsLimit));
            CurrentOutTracks = new ObservableCollection<ChannelDefinition>(outTracks.GetRange(0, CurrentOutTracksLimit));

            UpdateHelpText();
        }

        #endregion



        /// <summary>
        /// Equal counts give a single line in HelpTextIn. With different counts, if only the output
        /// count has an order it goes into HelpTextIn; otherwise each side shows its own order or
        /// empty text. Example in mode 0: in 2, out 6 gives "…2 channels: L, R" and "…6 channels:
        /// C, L, R, Ls, Rs, LFE"; in 7, out 6 puts the 6-channel order in HelpTextIn and clears
        /// HelpTextOut.
        /// </summary>
        private void UpdateHelpText()
        {
            Dictionary<int, string> dic;
            if (channelModeOption.Value.IntegerValue == 0)
            {
                dic = helpDic;
            }
            else
            {
                dic = helpDicSMTPE;
            }

            if (CurrentInChannelsLimit == CurrentOutChannelsLimit)
            {
                HelpTextIn = dic.ContainsKey(CurrentInChannelsLimit) ? "Channel order for " + CurrentInChannelsLimit + " channels: " + dic[CurrentInChannelsLimit] : "";
                HelpTextOut = "";
            }
            else
            {
                if (!dic.ContainsKey(CurrentInChannelsLimit) && dic.ContainsKey(CurrentOutChannelsLimit))
                {
                    HelpTextIn = "Channel order for " + CurrentOutChannelsLimit + " channels: " + dic[CurrentOutChannelsLimit];
                    HelpTextOut = "";
                }
                else
                {
                    HelpTextIn = dic.ContainsKey(CurrentInChannelsLimit) ? "Channel order for " + CurrentInChannelsLimit + " channels: " + dic[CurrentInChannelsLimit] : "";
                    HelpTextOut = dic.ContainsKey(CurrentOutChannelsLimit) ? "Channel order for " + CurrentOutChannelsLimit + " channels: " + dic[CurrentOutChannelsLimit] : "";
                }
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Event used to notifiy things when a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies an object that a property with the given name has changed.
        /// </summary>
        /// <param name="name">the name of the property that changed.</param>
        public void NotifyPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        /// <summary>
        /// Mirrors the option's Enabled flag; called on attach and on every OptionStateChanged.
        /// </summary>
        private void UpdateState()
        {
            this.IsEnabled = this.option.Enabled;
        }

        /// <summary>
        /// True while UpdateControlValue rebuilds rows from the options; ChannelChanged checks it
        /// so that loading rows does not write option values back.
        /// </summary>
        bool isUpdatingControlValue = false;

        public bool IsUpdatingControlValue
        {
            get { return isUpdatingControlValue; }
            set { isUpdatingControlValue = value; }
        }

        /// <summary>
        /// Rebuilds all rows from scratch: each mapping option whose value is 1 becomes one row,
        /// and every other value is skipped.
        /// </summary>
        public void UpdateControlValue()
        {
            this.IsUpdatingControlValue = true;

            ActiveMappings.Clear();
            int count = 0;
            foreach (Option termOption in AllMappings)
            {
                if (termOption.Value.IntegerValue == 1)
                {
                    // The id carries 1-based numbers: channel_3_to_5_track_2 selects
                    // InChannels[2], OutChannels[4] and OutTracks[1]. An id that does not match
                    // leaves the groups empty, and int.Parse then throws.
                    Match match = Regex.Match(termOption.Id, @"channel_([0-9]*)_to_([0-9]*)_track_([0-9]*)");
                    // OutTrack, set last in the initializer, fires ChannelChanged with all three
                    // values present, which assigns MappingOption; the flag set above keeps that
                    // call from writing values.
                    ActiveMappings.Add(new ActiveMapping(this)
                    {
                        InChannel  = InChannels [int.Parse(match.Groups[1].Value) - 1],
                        OutChannel = OutChannels[int.Parse(match.Groups[2].Value) - 1],
                        OutTrack   = OutTracks  [int.Parse(match.Groups[3].Value) - 1],
                    });
                }
                count++;
            }

            this.IsUpdatingControlValue = false;
        }

        /// <summary>
        /// Adds a row for input 1 to output 1. The row is added before OutTrack is set, so when
        /// that last assignment fires ChannelChanged, the new row is already in ActiveMappings and
        /// its option is switched to 1 along with the others.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ActiveMapping activeMapping = new ActiveMapping(this)
            {
                InChannel = InChannels[0],
                OutChannel = OutChannels[0]
            };
            ActiveMappings.Add(activeMapping);
            activeMapping.OutTrack = OutTracks[0];
        }

        /// <summary>
        /// The button's DataContext is the row it belongs to; that row's option is cleared before
        /// the row is removed, and no other option is rewritten.
        /// </summary>
        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            ((sender as Button).DataContext as ActiveMapping).MappingOption.SetValue(0);
            ActiveMappings.Remove((sender as Button).DataContext as ActiveMapping);
        }
    }

    /// <summary>
    /// One selectable channel or track: Channel is the 1-based number used in range checks and
    /// index arithmetic, and Title is the zero-padded label.
    /// </summary>
    public class ChannelDefinition : DependencyObject
    {
        int channel;
        public int Channel
        {
            get { return channel; }
            set { channel = value; }
        }

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title",
                                        typeof(string),
                                        typeof(ChannelDefinition),
                                        new UIPropertyMetadata(""));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
    }

    /// <summary>
    /// One row of the matrix; each change to its three selections re-resolves which option it maps
    /// to.
    /// </summary>
    public class ActiveMapping : DependencyObject
    {
        public static readonly DependencyProperty InChannelProperty =
            DependencyProperty.Register("InChannel",
                                        typeof(ChannelDefinition),
                                        typeof(ActiveMapping),
                                        new UIPropertyMetadata(null, ChannelChanged));

        public ChannelDefinition InChannel
        {
            get { return (ChannelDefinition)GetValue(InChannelProperty); }
            set { SetValue(InChannelProperty, value); }
        }

        public static readonly DependencyProperty OutChannelProperty =
            DependencyProperty.Register("OutChannel",
                                        typeof(ChannelDefinition),
                                        typeof(ActiveMapping),
                                        new UIPropertyMetadata(null, ChannelChanged));


        public ChannelDefinition OutChannel
        {
            get { return (ChannelDefinition)GetValue(OutChannelProperty); }
            set { SetValue(OutChannelProperty, value); }
        }

        public static readonly DependencyProperty OutTrackProperty =
            DependencyProperty.Register("OutTrack",
                                        typeof(ChannelDefinition),
                                        typeof(ActiveMapping),
                                        new UIPropertyMetadata(null, ChannelChanged));

        public ChannelDefinition OutTrack
        {
            get { return (ChannelDefinition)GetValue(OutTrackProperty); }
            set { SetValue(OutTrackProperty, value); }
        }

        

        /// <summary>
        /// Runs on every change of InChannel, OutChannel or OutTrack, but acts only once all three
        /// are set.
        /// </summary>
        static void ChannelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
           ActiveMapping termMapping = d as ActiveMapping;

           if (termMapping.InChannel != null && termMapping.OutChannel != null && termMapping.OutTrack != null)
           {
               // Position in AllMappings: track-major, then input, then output. Input 2, output 3,
               // track 1 gives (2−1)×24 + 3−1 + 0 = 26; input 1, output 1, track 2 gives 576. It
               // must be below AllMappings.Count or the lookup throws.
               int nr = (termMapping.InChannel.Channel - 1) * ConfigurationMapper.MAX_CHANNELS + termMapping.OutChannel.Channel - 1 + (termMapping.OutTrack.Channel - 1) * ConfigurationMapper.MAX_CHANNELS * ConfigurationMapper.MAX_CHANNELS;
               
               // Assigned even while loading, so rows built by UpdateControlValue know their
               // option.
               termMapping.MappingOption = termMapping.ConfigurationMapper.AllMappings[nr];

               // Every mapping option is cleared and then each row's option is set to 1, so the
               // option values follow the rows; two rows on the same triple share one option.
               foreach (Option termOption in termMapping.ConfigurationMapper.AllMappings)
               {
                   if (!termMapping.ConfigurationMapper.IsUpdatingControlValue)
                   {
                       termOption.SetValue(0, true);
                   }
               }

               foreach (ActiveMapping termActiveMapping in termMapping.ConfigurationMapper.ActiveMappings)
               {
                   if (!termMapping.ConfigurationMapper.IsUpdatingControlValue)
                   {
                       termActiveMapping.MappingOption.SetValue(1, true);
                   }
               }
           }
        } 

        /// <summary>
        /// Keeps the owning mapper, whose AllMappings, ActiveMappings and loading flag
        /// ChannelChanged relies on.
        /// </summary>
        public ActiveMapping(ConfigurationMapper configurationMapper)
        {
            this.ConfigurationMapper = configurationMapper;
        }

        private ConfigurationMapper configurationMapper;
        public ConfigurationMapper ConfigurationMapper
        {
            get { return configurationMapper; }
            set { configurationMapper = value; }
        }

        private Option mappingOption;
        public Option MappingOption
        {
            get { return mappingOption; }
            set { mappingOption = value; }
        }
    }
}
