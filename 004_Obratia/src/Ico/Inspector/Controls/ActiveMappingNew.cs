/*
 * Tracks one selected combination of in channel, out channel and out track, and maps it to one
 * Option in the configuration mapper's flat AllMappings list. All three dependency properties
 * share one change callback, which does nothing until every one of them is set. Once they are, it
 * stores the matching Option in MappingOption, then calls SetValue(0, true) on every option in
 * AllMappings, followed by SetValue(1, true) on the MappingOption of each entry in the mapper's
 * ActiveMappingNews. Both passes are skipped while the mapper reports IsUpdatingControlValue. The
 * mapper comes from the constructor, and the callback reads it directly.
 */
namespace Obratia.Ico.Inspector.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using Obratia.Outrun.Ico.ConfigurationLibrary;

    public class ActiveMappingNew : DependencyObject
    {
        /// <summary>
        /// Registered with a null default, like OutChannel and OutTrack, so a new instance has no
        /// mapping until all three are assigned.
        /// </summary>
        public static readonly DependencyProperty InChannelProperty
          = DependencyProperty.Register("InChannel", typeof(ChannelDefinition), typeof(ActiveMappingNew), new UIPropertyMetadata(null, new PropertyChangedCallback(ActiveMappingNew.ChannelChanged)));

        public static readonly DependencyProperty OutChannelProperty
          = DependencyProperty.Register("OutChannel", typeof(ChannelDefinition), typeof(ActiveMappingNew), new UIPropertyMetadata(null, new PropertyChangedCallback(ActiveMappingNew.ChannelChanged)));

        public static readonly DependencyProperty OutTrackProperty
          = DependencyProperty.Register("OutTrack", typeof(ChannelDefinition), typeof(ActiveMappingNew), new UIPropertyMetadata(null, new PropertyChangedCallback(ActiveMappingNew.ChannelChanged)));
        /// <summary>
        /// Supplies the AllMappings table, the MAX_CHANNELS stride and the list of active mappings
        /// that the callback updates.
        /// </summary>
        private ConfigurationMapperNew configurationMapper;
        private Option mappingOption;

        public ChannelDefinition InChannel
        {
            get
            {
                return (ChannelDefinition)this.GetValue(ActiveMappingNew.InChannelProperty);
            }
            set
            {
                this.SetValue(ActiveMappingNew.InChannelProperty, value);
            }
        }

        public ChannelDefinition OutChannel
        {
            get
            {
                return (ChannelDefinition)this.GetValue(ActiveMappingNew.OutChannelProperty);
            }
            set
            {
                this.SetValue(ActiveMappingNew.OutChannelProperty, value);
            }
        }

        public ChannelDefinition OutTrack
        {
            get
            {
                return (ChannelDefinition)this.GetValue(ActiveMappingNew.OutTrackProperty);
            }
            set
            {
                this.SetValue(ActiveMappingNew.OutTrackProperty, value);
            }
        }

        private static void ChannelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ActiveMappingNew activeMappingNew = d as ActiveMappingNew;
            // A partial selection returns early and leaves MappingOption unchanged.
            if (activeMappingNew.InChannel == null || activeMappingNew.OutChannel == null || activeMappingNew.OutTrack == null)
                return;
            // Channel numbers are 1-based and become 0-based here. Out channel varies fastest,
            // then in channel, then out track. If MAX_CHANNELS were 8, in channel 2, out channel 3
            // and track 1 would give 1*8 + 2 + 0*64 = 10.
            int index = (activeMappingNew.InChannel.Channel - 1) * ConfigurationMapperNew.MAX_CHANNELS + (activeMappingNew.OutChannel.Channel - 1) + (activeMappingNew.OutTrack.Channel - 1) * ConfigurationMapperNew.MAX_CHANNELS * ConfigurationMapperNew.MAX_CHANNELS;
            activeMappingNew.MappingOption = activeMappingNew.ConfigurationMapper.AllMappings[index];

            // This pass must run before the one below, so that an option used by an active mapping
            // gets SetValue(1, true) as its last call.
            foreach (Option mapping in activeMappingNew.ConfigurationMapper.AllMappings)
            {
                // The flag is checked on each iteration, so a change to it partway through stops
                // the remaining calls.
                if (!activeMappingNew.ConfigurationMapper.IsUpdatingControlValue)
                {
                    mapping.SetValue(0, true);
                }
            }


            // Goes over every mapping registered with the shared mapper, not only this one, so
            // each active selection re-applies its own option.
            foreach (ActiveMappingNew otherMapping in activeMappingNew.ConfigurationMapper.ActiveMappingNews)
            {


                if (!activeMappingNew.ConfigurationMapper.IsUpdatingControlValue)
                {
                    otherMapping.MappingOption.SetValue(1,true);
                } 
            }
        }

        public ConfigurationMapperNew ConfigurationMapper
        {
            get
            {
                return this.configurationMapper;
            }
            set
            {
                this.configurationMapper = value;
            }
        }

        public Option MappingOption
        {
            get
            {
                return this.mappingOption;
            }
            set
            {
                this.mappingOption = value;
            }
        }

        /// <summary>
        /// The callback dereferences ConfigurationMapper without a null check, so the mapper must
        /// be supplied here.
        /// </summary>
        public ActiveMappingNew(ConfigurationMapperNew configurationMapper)
        {
            ConfigurationMapper = configurationMapper;
        }
    }
}
