/*
 * Edits channel-to-output-channel-to-track routing options as a list of rows in a WPF user control
 * that binds to itself. AttachOption takes the channel-mode option and the three count options by
 * their position in the parent configuration. It collects the mapping options from the attached
 * option onward and builds rows from those whose value is 1. When a count changes, rows outside
 * the new limits have their option set to 0 and are dropped, and the selectable lists are rebuilt.
 * A mode change only refreshes the help text. The limit properties work only after AttachOption
 * has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Obratia.Outrun.Ico.ConfigurationLibrary;
using System.Collections.ObjectModel;

namespace Obratia.Ico.Inspector.Controls
{
    /// <summary>
    /// Interaction logic for ConfigurationMapperNew.xaml
    /// </summary>

    public partial class ConfigurationMapperNew : UserControl, ControlInterface, INotifyPropertyChanged
    {
        /// <summary>
        /// These caps limit how many options AttachOption collects: 24 * 24 * 24 = 13824.
        /// </summary>
        public const int MAX_CHANNELS = 24;
        public const int MAX_TRACKS = 24;

        /// <summary>
        /// Holds the attached option and every option after it in the parent configuration, in
        /// dictionary order; UpdateControlValue scans it to find active mappings.
        /// </summary>
        private List<Option> allMappings = new List<Option>();
        /// <summary>
        /// The full lists hold 24 entries each, built once in the constructor; rows point at these
        /// same instances, and the Current collections below are prefixes of them.
        /// </summary>
        private List<ChannelDefinition> inChannels = new List<ChannelDefinition>();
        private List<ChannelDefinition> outChannels = new List<ChannelDefinition>();
        private List<ChannelDefinition> outTracks = new List<ChannelDefinition>();

        private ObservableCollection<ActiveMappingNew> activeMappingNews = new ObservableCollection<ActiveMappingNew>();
        private ObservableCollection<ChannelDefinition> currentInChannels = new ObservableCollection<ChannelDefinition>();
        private ObservableCollection<ChannelDefinition> currentOutChannels = new ObservableCollection<ChannelDefinition>();
        private ObservableCollection<ChannelDefinition> currentOutTracks = new ObservableCollection<ChannelDefinition>();
        private string helpTextIn = "";
        private string helpTextOut = "";

        private Option channelModeOption;

        private Option in_channelsOption;
        private Option out_channelsOption;
        private Option out_tracksOption;

        private Option option;

        /// <summary>
        /// Channel order text keyed by channel count, used when the channel-mode option is 0;
        /// helpDicSMTPE is used for any other mode value and has no 2-channel entry.
        /// </summary>
        Dictionary<int, string> helpDic = new Dictionary<int, string>(){
            {2, "L, R"},
            {3, "C, L, R"},
            {4, "L, R, C, LFE"},
            {5, "C, L, R, Ls, Rs"},
            {6, "C, L, R, Ls, Rs, LFE"},
            {8, "C, L, R, Ls, Rs, Lsd, Rsd, LFE"}
        };

        Dictionary<int, string> helpDicSMTPE = new Dictionary<int, string>(){
            {3, "L, R, C"},
            {4, "L, R, C, LFE"},
            {5, "L, R, C, Ls, Rs"},
            {6, "L, R, C, LFE, Ls, Rs"},
            {8, "L, R, C, LFE, Ls, Rs, Lsd, Rsd"}
        };

        public List<Option> AllMappings
        {
            get { return allMappings; }
            set { allMappings = value; }
        }
        public List<ChannelDefinition> InChannels
        {
            get { return inChannels; }
            set { inChannels = value; }
        }
        public List<ChannelDefinition> OutChannels
        {
            get { return outChannels; }
            set { outChannels = value; }
        }
        public List<ChannelDefinition> OutTracks
        {
            get { return outTracks; }
            set { outTracks = value; }
        }

        public ObservableCollection<ActiveMappingNew> ActiveMappingNews
        {
            get { return activeMappingNews; }
            set { activeMappingNews = value; }
        }

        public ObservableCollection<ChannelDefinition> CurrentInChannels
        {
            get { return currentInChannels; }
            set { currentInChannels = value; NotifyPropertyChanged("CurrentInChannels"); }
        }
        public ObservableCollection<ChannelDefinition> CurrentOutChannels
        {
            get { return currentOutChannels; }
            set { currentOutChannels = value; NotifyPropertyChanged("CurrentOutChannels"); }
        }
        public ObservableCollection<ChannelDefinition> CurrentOutTracks
        {
            get { return currentOutTracks; }
            set { currentOutTracks = value; NotifyPropertyChanged("CurrentOutTracks"); }
        }

        public string HelpTextIn
        {
            get { return helpTextIn; }
            set { helpTextIn = value; NotifyPropertyChanged("HelpTextIn"); }
        }

        public string HelpTextOut
        {
            get { return helpTextOut; }
            set { helpTextOut = value; NotifyPropertyChanged("HelpTextOut"); }
        }

        /// <summary>
        /// These read the live option values, so they return the current counts on each call and
        /// depend on AttachOption having set the option fields.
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

        public ConfigurationMapperNew()
        {
            // Builds channels 1 to 24 with two-digit titles, e.g. 7 gives "07" and 12 gives "12";
            // index i - 1 holds channel i, which UpdateControlValue relies on.
            for (int i = 1; i < 25; i++)
            {
                InChannels.Add(new ChannelDefinition() { Channel = i, Title = i < 10 ? "0" + i : "" + i });
                OutChannels.Add(new ChannelDefinition() { Channel = i, Title = i < 10 ? "0" + i : "" + i });
            }

            for (int i = 1; i < 25; i++)
            {
                OutTracks.Add(new ChannelDefinition() { Channel = i, Title = i < 10 ? "0" + i : "" + i });
            }

            // The control is its own DataContext so the XAML bindings resolve against the
            // properties above; this is set before InitializeComponent.
            this.DataContext = this;

            InitializeComponent();
        }

        public void AttachOption(Option option, OptionControl optionControl)
        {
            this.option = option;

            int i = 0;
            // Positions 3 to 6 of the parent's option values are taken as channel mode, input
            // count, output count and track count, so the configuration must keep that order.
            channelModeOption = option.ParentConfiguration.Options.Values.ElementAt(3);

            //in channels
            in_channelsOption = option.ParentConfiguration.Options.Values.ElementAt(4);
            out_channelsOption = option.ParentConfiguration.Options.Values.ElementAt(5);
            out_tracksOption = option.ParentConfiguration.Options.Values.ElementAt(6);


            channelModeOption.OptionOptionValueChanged += new OptionChanged(channelModeOption_OptionOptionValueChanged);

            in_channelsOption.OptionOptionValueChanged += new OptionChanged(helperOptions_OptionOptionValueChanged);
            out_channelsOption.OptionOptionValueChanged += new OptionChanged(helperOptions_OptionOptionValueChanged);
            out_tracksOption.OptionOptionValueChanged += new OptionChanged(helperOptions_OptionOptionValueChanged);

            // ok turns true at the attached option, so it and every later option are added until
            // the count passes the cap.
            bool ok = false;
            foreach (Option item in option.ParentConfiguration.Options.Values)
            {
                if (item == option) ok = true;
                if (ok)
                {
                    AllMappings.Add(item);
                    i++;
                    if (i > MAX_CHANNELS * MAX_CHANNELS * MAX_TRACKS)
                        break;
                }
            }

            // GetRange needs each limit between 0 and 24, or it throws.
            CurrentInChannels = new ObservableCollection<ChannelDefinition>(InChannels.GetRange(0, CurrentInChannelsLimit));
            CurrentOutChannels = new ObservableCollection<ChannelDefinition>(OutChannels.GetRange(0, CurrentOutChannelsLimit));
            CurrentOutTracks = new ObservableCollection<ChannelDefinition>(OutTracks.GetRange(0, CurrentOutTracksLimit));

            UpdateHelpText();


            // Rows are built before the enabled state is applied and before the state-change
            // handler is hooked.
            UpdateControlValue();


            UpdateState();
            option.OptionStateChanged += new OptionChanged(option_OptionStateChanged);
        }

        public void DetachOption()
        {
            // Removing a fresh delegate works because delegates compare equal by target and
            // method.
            option.OptionStateChanged -= new OptionChanged(option_OptionStateChanged);



            channelModeOption.OptionOptionValueChanged -= new OptionChanged(channelModeOption_OptionOptionValueChanged);

            in_channelsOption.OptionOptionValueChanged -= new OptionChanged(helperOptions_OptionOptionValueChanged);
            out_channelsOption.OptionOptionValueChanged -= new OptionChanged(helperOptions_OptionOptionValueChanged);
            out_tracksOption.OptionOptionValueChanged -= new OptionChanged(helperOptions_OptionOptionValueChanged);

        }

        void option_OptionStateChanged(object sender, ConfigurationEventArgs e)
        {
            UpdateState();
        }

        #region control_events

        private void channelModeOption_OptionOptionValueChanged(object sender, ConfigurationEventArgs e)
        {
            UpdateHelpText();
        }

        /// <summary>
        /// Matching rows are gathered first and removed in a second loop, because removing from
        /// ActiveMappingNews while enumerating it would throw. For example, cutting the output
        /// count from 8 to 6 sets the option of a row on output 7 to 0 and removes that row.
        /// </summary>
        private void helperOptions_OptionOptionValueChanged(object sender, ConfigurationEventArgs e)
        {
            List<ActiveMappingNew> tempList = new List<ActiveMappingNew>();
            foreach (ActiveMappingNew item in ActiveMappingNews)
            {
                if (item.InChannel.Channel > CurrentInChannelsLimit || item.OutChannel.Channel > CurrentOutChannelsLimit || item.OutTrack.Channel > CurrentOutTracksLimit)
                {
                    tempList.Add(item);
                }
            }

            foreach (ActiveMappingNew item in tempList)
            {
                item.MappingOption.SetValue(0);
                ActiveMappingNews.Remove(item);
            }

            // New collections are assigned, not edited in place, so the setters raise
            // PropertyChanged and the bound lists refresh.
            CurrentInChannels = new ObservableCollection<ChannelDefinition>(InChannels.GetRange(0, CurrentInChannelsLimit));
            CurrentOutChannels = new ObservableCollection<ChannelDefinition>(OutChannels.GetRange(0, CurrentOutChannelsLimit));
            CurrentOutTracks = new ObservableCollection<ChannelDefinition>(OutTracks.GetRange(0, CurrentOutTracksLimit));

            UpdateHelpText();
        }

        #endregion

        /// <summary>
        /// Equal counts give one text in HelpTextIn. If only one count has an entry, its text goes
        /// into HelpTextIn even when it is the output count. Otherwise each count fills its own
        /// text, or an empty one if it has no entry. For example, mode 1 with 6 in and 2 out gives
        /// HelpTextIn "Channel order for 6 channels: L, R, C, LFE, Ls, Rs" and an empty
        /// HelpTextOut.
        /// </summary>
        private void UpdateHelpText()
        {

            Dictionary<int, string> tempHelpDic = null;
            if (channelModeOption.Value.IntegerValue == 0)
            {
                tempHelpDic = helpDic;
            }
            else
            {
                tempHelpDic = helpDicSMTPE;
            }

            if (CurrentInChannelsLimit == CurrentOutChannelsLimit)
            {
                HelpTextIn = tempHelpDic.ContainsKey(CurrentInChannelsLimit) ? "Channel order for " + CurrentInChannelsLimit + " channels: " + tempHelpDic[(CurrentInChannelsLimit)] : "";
                HelpTextOut = "";
            }
            else
            {
                if (tempHelpDic.ContainsKey(CurrentInChannelsLimit) && !tempHelpDic.ContainsKey(CurrentOutChannelsLimit))
                {
                    HelpTextIn = tempHelpDic.ContainsKey(CurrentInChannelsLimit) ? "Channel order for " + CurrentInChannelsLimit + " channels: " + tempHelpDic[CurrentInChannelsLimit] : "";
                    HelpTextOut = "";
                }
                else if (!tempHelpDic.ContainsKey(CurrentInChannelsLimit) && tempHelpDic.ContainsKey(CurrentOutChannelsLimit))
                {
                    HelpTextIn = tempHelpDic.ContainsKey(CurrentOutChannelsLimit) ? "Channel order for " + CurrentOutChannelsLimit + " channels: " + tempHelpDic[(CurrentOutChannelsLimit)] : "";
                    HelpTextOut = "";
                }
                else
                {
                    HelpTextIn = tempHelpDic.ContainsKey(CurrentInChannelsLimit) ? "Channel order for " + CurrentInChannelsLimit + " channels: " + tempHelpDic[(CurrentInChannelsLimit)] : "";
                    HelpTextOut = tempHelpDic.ContainsKey(CurrentOutChannelsLimit) ? "Channel order for " + CurrentOutChannelsLimit + " channels: " + tempHelpDic[(CurrentOutChannelsLimit)] : "";
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property only when a handler is attached.
        /// </summary>
        public void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private void UpdateState()
        {
            // The whole control follows the attached option's enabled flag, and
            // option_OptionStateChanged reapplies it.
            IsEnabled = option.Enabled;
        }

        /// <summary>
        /// True only while UpdateControlValue rebuilds the rows.
        /// </summary>
        private bool isUpdatingControlValue = false;
        public bool IsUpdatingControlValue
        {
            get { return isUpdatingControlValue; }
            set { isUpdatingControlValue = value; }
        }

        public void UpdateControlValue()
        {
            IsUpdatingControlValue = true;

            // Rows are rebuilt from scratch, so any row not backed by an option with value 1
            // disappears.
            ActiveMappingNews.Clear();

            int i = 0;

            foreach (Option item in AllMappings)
            {
                if (item.Value.IntegerValue == 1)
                {
                    // Each active option id gives three one-based numbers, e.g.
                    // "channel_3_to_5_track_2" maps to InChannels[2], OutChannels[4] and
                    // OutTracks[1]; an id that does not match leaves empty groups and int.Parse
                    // throws.
                    Match matches = Regex.Match(item.Id, @"channel_([0-9]*)_to_([0-9]*)_track_([0-9]*)");

                    ActiveMappingNews.Add(new ActiveMappingNew(this) { InChannel = InChannels[int.Parse(matches.Groups[1].Value) - 1], OutChannel = OutChannels[int.Parse(matches.Groups[2].Value) - 1], OutTrack = OutTracks[int.Parse(matches.Groups[3].Value) - 1] });
                }
                i++;
            }


            IsUpdatingControlValue = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A new row starts at input 1, output 1, track 1; this handler sets no option value.
            ActiveMappingNews.Add(new ActiveMappingNew(this) { InChannel = InChannels[0], OutChannel = OutChannels[0], OutTrack = OutTracks[0] });
        }

        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            ((sender as Button).DataContext as ActiveMappingNew).MappingOption.SetValue(0);
            // The row's option is reset to 0 before the row leaves the list, so the configuration
            // no longer holds that mapping.
            ActiveMappingNews.Remove((sender as Button).DataContext as ActiveMappingNew);
        }
    }
}
