/*
 * Tests that drive the configuration library as the GUI does. Plugin wraps an inline gui XML in
 * server-style configuration Properties and sends it through the binary codec with Wire. The gui
 * factory then turns it into a PluginConfiguration, whose groups, titles, values, controls and
 * enable and limit rules are checked. The job tests fill an EncodingTask from NewTask, save it as
 * job XML, follow the importer, filter, encoder and exporter chain by in/out ids, and load the XML
 * into a fresh task. The culture-dependent tests restore the thread culture in finally blocks, so
 * a failing assert leaves no foreign culture behind on the thread.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Obratia.Outrun;
using Obratia.Outrun.Ico.ConfigurationLibrary;
using Obratia.Outrun.Ico.ConfigurationLibrary.ComponentConfigurations;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OutrunGui;
using Obratia.Soa.Media;
using Xunit;

namespace Obratia.Tests
{
    /// <summary>
    /// The configuration library (003) as the GUI drives it. The encoding task reads the sample
    /// engine catalogue (stubs/component), which the build copies to ..\component beside the test
    /// folder, and the special gui files that 003 ships under Resources.
    /// </summary>
    public class ConfigurationLibraryTests
    {
        /// <summary>
        /// Each task gets its own ConfigurationManager, so a task that saves and a task that loads
        /// the job share no option state.
        /// </summary>
        static EncodingTask NewTask()
        {
            var task = new EncodingTask(new ConfigurationManager(), EncodingTask.GROUP_ID_ENCODING_TASK);
            task.Initialize();
            return task;
        }

        /// <summary>
        /// Direct children of the job root with that element name, in document order; the tests
        /// index them by position, so the order the job writes them in is part of what they check.
        /// </summary>
        static XElement[] Items(XDocument job, string name)
        {
            return job.Root.Elements(name).ToArray();
        }

        /// <summary>
        /// The value attribute of the one option child with that name, or null if there is none;
        /// SingleOrDefault throws if the element carries two options of the same name.
        /// </summary>
        static string Opt(XElement e, string name)
        {
            return e.Elements("option").Where(o => (string)o.Attribute("name") == name).Select(o => (string)o.Attribute("value")).SingleOrDefault();
        }

        /// <summary>
        /// Protocol's ftp item enables port and carries the limit "modes", which allows only active
        /// and passive, so mode's third item, auto, is off while ftp is chosen. Verify defaults to
        /// 1 and enables mode; it has no optionGroupId. Rate's list value 2.5 is there for the
        /// culture check.
        /// </summary>
        const string GuiXml = @"<guis><gui id=""upload""><options>
  <optiongroup id=""server"" title=""Server"" type=""TitledGroup""/>
  <option id=""protocol"" type=""string"" optionGroupId=""server""><control type=""ComboBox""/>
    <list><item value=""ftp"" title=""FTP""><enables><option>port</option></enables>
        <limits><limit id=""modes""><list><item value=""active""/><item value=""passive""/></list></limit></limits></item>
      <item value=""file"" title=""Folder""/></list></option>
  <option id=""port"" type=""int"" min=""1"" max=""65535"" optionGroupId=""server""><control type=""TextBox"" width=""6"" newLine=""false""/></option>
  <option id=""mode"" type=""string"" optionGroupId=""server""><limited by=""modes""/><control type=""RadioButtonGroup""/>
    <list><item value=""active""/><item value=""passive""/><item value=""auto""/></list></option>
  <option id=""verify"" type=""bool"" value=""1""><control type=""CheckBox""/><enables><option>mode</option></enables></option>
  <option id=""rate"" type=""double"" optionGroupId=""server""><control type=""ComboBox""/><list><item value=""2.5""/></list></option>
</options></gui></guis>";

        /// <summary>
        /// What the server sends for a plugin: its configuration Properties (the gui-xml, labels,
        /// defaults and constraints) and the values set for it, through the binary codec.
        /// </summary>
        static PluginConfiguration Plugin(ConfigurationManager cm)
        {
            // Labels are given only for protocol, port and mode, with the first letter raised
            // ("protocol" becomes "Protocol"); verify has none, so its title stays its id.
            var labels = new Properties();
            foreach (var id in new[] { "protocol", "port", "mode" })
            {
                var label = new Properties();
                label.set("label", char.ToUpper(id[0]) + id.Substring(1));
                labels.set(id, label);
            }
            var info = new Properties();
            info.set("gui-xml", GuiXml);
            info.set("configuration", labels);
            // The default port 21 is later overridden by the value 2121 set for the plugin.
            var defaults = new Properties();
            defaults.set("protocol", "ftp");
            defaults.set("port", 21);
            defaults.set("mode", "passive");
            // One type constraint per option of the gui, each with the kind that matches the
            // option's type in the XML.
            var constraints = new ConstraintDb();
            constraints.Add("protocol", new ConstraintType(PropertyKind.String));
            constraints.Add("port", new ConstraintType(PropertyKind.Int));
            constraints.Add("mode", new ConstraintType(PropertyKind.String));
            constraints.Add("verify", new ConstraintType(PropertyKind.Boolean));
            constraints.Add("rate", new ConstraintType(PropertyKind.Real));
            var configuration = new Properties();
            configuration.set("info", info);
            configuration.set("default-configuration", defaults);
            configuration.set("configuration-constraints", new PropertyConstraint(constraints));
            // The set values sit at configuration.configuration inside outer, the shape passed as
            // the fourth argument of GenerateConfigurationsFromGui.
            var set = new Properties();
            set.set("port", 2121);
            var outer = new Properties();
            outer.set("configuration", new Properties());
            outer.getProperties("configuration").set("configuration", set);
            // Both Properties go through Wire, so the factory reads what decode produced rather
            // than the objects built here.
            configuration = Wire(configuration);

            guis guis = OutrunGuiConfigurationManager.Instance.LoadGuiXml(configuration.getProperties("info").getString("gui-xml", ""));
            // Only the first generated configuration is used, cast to PluginConfiguration.
            var plugin = (PluginConfiguration)OutrunGuiConfigurationFactory.Instance.GenerateConfigurationsFromGui(cm, guis, configuration, Wire(outer))[0];
            // Post-initialization runs on the same manager after generation, before any test reads
            // the enabled state of options and items.
            cm.PerformPostInitialization();
            return plugin;
        }

        /// <summary>
        /// Encodes to a memory stream, rewinds it to 0 so decode reads from the start, and returns
        /// a new Properties decoded from those bytes.
        /// </summary>
        static Properties Wire(Properties p)
        {
            var stream = new MemoryStream();
            p.encode(stream);
            stream.Position = 0;
            var back = new Properties();
            back.decode(stream);
            return back;
        }

        [Fact]
        public void GuiXmlWithServerPropertiesBecomesAPluginConfiguration()
        {
            var plugin = Plugin(new ConfigurationManager());
            Option protocol = plugin.GetOptionById("protocol"), port = plugin.GetOptionById("port"), mode = plugin.GetOptionById("mode"), verify = plugin.GetOptionById("verify");

            // The server group lists its options in gui order; verify has no optionGroupId and is
            // the only option in the default group.
            var server = plugin.RootOptionGroupDictionary["server"];
            Assert.Equal(OptionGroup.OptionGroupTypes.TitledGroup, server.Type);
            Assert.Equal(new[] { "protocol", "port", "mode", "rate" }, server.Options.Select(o => o.Id));
            Assert.Equal(new[] { verify }, plugin.RootOptionGroupDictionary[OutrunGuiConfigurationFactory.Instance.DefaultGroupId].Options);
            Assert.Equal("Protocol", protocol.Title);
            Assert.Equal("verify", verify.Title);

            // default-configuration, then the gui's own value, then the values set for the plugin
            Assert.Equal("ftp", protocol.Value.Value);
            // 2121 rather than the default 21: the value set for the plugin comes last and wins.
            Assert.Equal(2121, port.Value.Value);
            Assert.Equal(true, verify.Value.Value);
            // The XML's max="65535" becomes a maxInclusive restriction, read back as a float.
            Assert.Equal(65535f, port.Value.GetFormatRestriction(FormatRestriction.FormatRestrictionType.maxInclusive).RestrictionValueAsFloat);
            var control = port.OptionControls.Single();
            Assert.Equal(OptionControl.ControlType.TextBox, control.Type);
            // width="6" becomes WidthInChars 6, and newLine="false" becomes NewLine false.
            Assert.Equal(6, control.WidthInChars);
            Assert.False(control.NewLine);

            // ftp enables the port and allows only the active and passive modes
            Assert.Equal(new[] { "ftp", "file" }, protocol.OptionItems.Select(i => i.Value.Value));
            Assert.True(port.Enabled);
            // The mode items are active, passive and auto; ftp's limit names only the first two,
            // which gives true, true, false.
            Assert.Equal(new[] { true, true, false }, mode.OptionItems.Select(i => i.Enabled));

            // A list value with a decimal point keeps it under a decimal comma culture.
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes the decimal separator as a comma, so "2.5" must be read in a
            // culture-independent way to come out as 2.5f.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // A fresh manager and plugin are built under de-DE, because the list value is
                // parsed when the configuration is generated.
                Assert.Equal(new object[] { 2.5f }, Plugin(new ConfigurationManager()).GetOptionById("rate").OptionItems.Select(i => i.Value.Value));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SettingAnOptionRaisesOptionChangedAndEnablesTheOptionsItNames()
        {
            var cm = new ConfigurationManager();
            var plugin = Plugin(cm);
            Option protocol = plugin.GetOptionById("protocol"), port = plugin.GetOptionById("port"), mode = plugin.GetOptionById("mode");
            var changed = new System.Collections.Generic.List<object>();
            // Records the sender of each OptionChanged event.
            cm.OptionChanged += (sender, e) => changed.Add(sender);

            // The file item enables nothing and carries no limit, so port goes off and every mode
            // item comes on.
            protocol.SetValue("file");
            Assert.Equal(new object[] { protocol }, changed);
            Assert.False(port.Enabled);
            Assert.True(mode.OptionItems.All(i => i.Enabled));

            // Verify enables mode, so clearing it turns mode off.
            plugin.GetOptionById("verify").SetValue(false);
            Assert.False(mode.Enabled);

            protocol.SetValue("ftp");
            Assert.True(port.Enabled);
            Assert.Equal(new[] { true, true, false }, mode.OptionItems.Select(i => i.Enabled));
            // Three SetValue calls give exactly three events; the enable changes they cause on
            // port and mode raise none of their own.
            Assert.Equal(3, changed.Count);
        }

        [Fact]
        public void EncodingTaskSavesAJobThatLoadsBackIntoTheTask()
        {
            var task = NewTask();
            // The defaults the sample catalogue gives a new task.
            Assert.Equal("exporter_mp4__mp4", task.Exporter.Id);
            Assert.Equal("compressor_avc1_avc1", task.VideoEncoder.Id);
            Assert.Equal("compressor_aac__aac", task.AudioEncoder.Id);

            task.VideoEncoder.GetOptionById("bitrate").SetValue(8000);
            task.AudioEncoder.GetOptionById("bitrate").SetValue(256);
            task.WatermarkFilter.Enabled = false;
            task.ResizeFilter.Enabled = false;
            task.IntroOutroFilter.GetOptionById("intro_url_enable").SetValue(true);
            task.IntroOutroFilter.GetOptionById("intro_url").SetValue("clips/intro.mov");
            task.FineTimeFilter.GetOptionById("start-time").SetValue(1.5f);
            task.FineTimeFilter.GetOptionById("end-time").SetValue(9.5f);
            task.Timecode.GetOptionById("timeCode").SetValue("01:02:03:04@25");
            task.Exporter.MetadataConfiguration.GetOptionById("title_id").SetValue("Demo");

            // Save, serialize and make compatible; the later load reads this same string.
            string xml = JobManager.Instance.MakeXmlOGCompatible(JobManager.Instance.Serialize(JobManager.Instance.SaveJob(task)));
            var doc = XDocument.Parse(xml);
            Assert.Equal("1.1", (string)doc.Root.Attribute("version"));

            var importers = Items(doc, "importer");
            // The main source comes first and the intro clip second, each named by a placeholder
            // that is filled in when the job runs.
            Assert.Equal(new[] { "!SRCFILE!", "!INTRO!" }, importers.Select(i => (string)i.Attribute("in")));
            // The fine-time start lands on the main importer, and the intro importer is marked
            // with intrimp 1.
            Assert.Equal("1.5", Opt(importers[0], "start-time"));
            Assert.Equal("1", Opt(importers[1], "intrimp"));
            string mainVideo = (string)importers[0].Element("video-out").Attribute("id");
            string introVideo = (string)importers[1].Element("video-out").Attribute("id");

            var filters = Items(doc, "filter");
            // The expected filter chain, in order: ftim, vtro, ftim, atro.
            Assert.Equal(new[] { "ftim", "vtro", "ftim", "atro" }, filters.Select(f => (string)f.Attribute("type")));
            Assert.Equal(mainVideo, (string)filters[0].Element("in").Attribute("id"));
            // vtro takes two inputs: the intro video, then the output of the first ftim.
            Assert.Equal(new[] { introVideo, (string)filters[0].Element("out").Attribute("id") }, filters[1].Elements("in").Select(i => (string)i.Attribute("id")));

            var encoders = Items(doc, "encoder");
            Assert.Equal(new[] { "avc1", "aac_" }, encoders.Select(e => (string)e.Attribute("type")));
            // The video encoder reads the output of vtro.
            Assert.Equal((string)filters[1].Element("out").Attribute("id"), (string)encoders[0].Element("in").Attribute("id"));
            Assert.Equal("8000", Opt(encoders[0], "bitrate"));
            Assert.Equal("256", Opt(encoders[1], "bitrate"));

            var exporter = Items(doc, "exporter").Single();
            Assert.Equal("mp4_", (string)exporter.Attribute("type"));
            // The exporter's inputs are the encoders' outputs, in the same order.
            Assert.Equal(encoders.Select(e => (string)e.Element("out").Attribute("id")), exporter.Elements("in").Select(i => (string)i.Attribute("id")));
            Assert.Equal("compressor_avc1_avc1", Opt(exporter, ExporterConfiguration.VIDEO_ENCODER_CHOOSER_OPTION_ID));

            var loaded = NewTask();
            // The bitrate is preset to 100, so the 8000 asserted below can only have come from the
            // loaded job.
            loaded.VideoEncoder.GetOptionById("bitrate").SetValue(100);
            // Passes the logo, intro and outro file names, with the null and the extension "mp4"
            // after them.
            JobManager.Instance.LoadJob(JobManager.Instance.LoadJobXml(xml), loaded.Exporter.ConfigurationManager, loaded, "logo.png", "intro.mov", "outro.mov", null, "mp4");

            Assert.Equal(8000, loaded.VideoEncoder.GetOptionById("bitrate").Value.Value);
            Assert.Equal(256, loaded.AudioEncoder.GetOptionById("bitrate").Value.Value);
            Assert.False(loaded.WatermarkFilter.Enabled);
            // The intro filter is enabled after load because the job carries intro_url_enable.
            Assert.True(loaded.IntroOutroFilter.Enabled);
            Assert.Equal("clips/intro.mov", loaded.IntroOutroFilter.GetOptionById("intro_url").Value.Value);
            Assert.True(loaded.FineTimeFilter.Enabled);
            Assert.Equal(9.5f, loaded.FineTimeFilter.GetOptionById("end-time").Value.Value);
            Assert.Equal("01:02:03:04@25", loaded.Timecode.GetOptionById("timeCode").Value.Value);
            Assert.Equal("Demo", loaded.Exporter.MetadataConfiguration.GetOptionById("title_id").Value.Value);
        }
    
        [Fact]
        public void AudioPassThroughGoesFromTheImporterStraightToTheExporterAndLoadsBack()
        {
            var task = NewTask();
            // Choosing the pass-through text for the audio encoder puts the exporter in the
            // passthrough state.
            task.Exporter.AudioEncoderChooserOption.SetValue(ExporterConfiguration.PASSTHROUGH_TEXT);
            Assert.Equal(ExporterConfiguration.EncoderState.passthrough, task.Exporter.AudioEncoderState);

            string xml = JobManager.Instance.Serialize(JobManager.Instance.SaveJob(task));
            var doc = XDocument.Parse(xml);
            var audioOut = Items(doc, "importer")[0].Element("audio-out");
            // In passthrough the importer's audio-out is flagged copy, and no audio encoder is
            // written.
            Assert.Equal("copy", (string)audioOut.Attribute("flags"));
            Assert.Equal(new[] { "avc1" }, Items(doc, "encoder").Select(e => (string)e.Attribute("type")));
            // The exporter reads the importer's audio-out id directly.
            Assert.Contains((string)audioOut.Attribute("id"), Items(doc, "exporter").Single().Elements("in").Select(i => (string)i.Attribute("id")));

            var loaded = NewTask();
            // No intro or outro file names are passed here.
            JobManager.Instance.LoadJob(JobManager.Instance.LoadJobXml(xml), loaded.Exporter.ConfigurationManager, loaded, "logo.png", null, null, null, "mp4");
            Assert.Equal(ExporterConfiguration.PASSTHROUGH_TEXT, loaded.Exporter.AudioEncoderChooserOption.Value.Value);
            // The watermark was never turned off, so its default enabled state comes back.
            Assert.True(loaded.WatermarkFilter.Enabled);
        }

        [Fact]
        public void TimeCodeParsesFormatsAndAddsDropAndNonDropFrames()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // An hour at 29.97 in drop frame: 108000 nominal frames, less 2 labels in each of
                // the 54 minutes not divisible by ten, 108 in all, gives 107892.
                Assert.Equal(107892, TimeCode.Parse("01:00:00;00@29.97").TotalFrames);
                Assert.Equal("00:01:00;02@29.97", (TimeCode.Parse("00:00:59;29@29.97") + 1).ToString());
                // At 25 fps, frame 24 is the last of a second, so adding 1 carries to 00:01:00:00.
                Assert.Equal("00:01:00:00@25", (TimeCode.Parse("00:00:59:24@25") + 1).ToString());
                // 10 s 12 f plus 50 s 13 f is 60 s 25 f; 25 frames carry to a second, giving
                // 00:01:01:00.
                var sum = TimeCode.Parse("00:00:10:12@25") + TimeCode.Parse("00:00:50:13@25");
                Assert.Equal("00:01:01:00", sum.ToString("00:00:00:00"));
                // The format argument picks the separators, so the same time prints with a dot
                // before the frames.
                Assert.Equal("00:01:01.00", sum.ToString("00:00:00.00"));
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                // 5.5 s at 25 fps is 137.5 frames, stored as 137; the dot parses under de-DE too.
                Assert.Equal(137, TimeCode.Parse("00:00:05.5", 25.0).TotalFrames);
                Assert.Equal(107892, TimeCode.Parse("01:00:00;00@29.97").TotalFrames);
                Assert.Equal(2.5, OutrunGuiConfigurationFactory.Instance.ParseValue("2.5", guisGuiOptionsOptionType.@double));
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                // Under en-US the old gui parser still reads the comma in "1,5" as 1.5f.
                Assert.Equal(1.5f, GuiConfigurationFactory.Instance.ParseValue("1,5", Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OldGui.guisGuiOptionsOptionType.@float));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TimeCodeRejectsFramesPastItsBaseAndSkipsDroppedLabels()
        {
            // Frame 25 is not below the base of 25, so the parse fails.
            Assert.Throws<FormatException>(() => TimeCode.Parse("00:00:00:25@25"));
            // A text with no @ rate and no rate argument is refused.
            Assert.Throws<FormatException>(() => TimeCode.Parse("00:00:00:00"));
            // The semicolon asks for drop frame, which the integer base 25 does not allow, so the
            // error type differs here.
            Assert.Throws<ArgumentException>(() => TimeCode.Parse("00:00:00;00@25"));
            // 00:01:00;00 and ;01 are not counted in drop frame, so the label moves on to ;02
            var time = TimeCode.FromTime(new TimeCodeTime { Minutes = 1 }, 29.97, true).ToTimeCodeTime();
            Assert.Equal(new byte[] { 0, 1, 0, 2 }, new[] { time.Hours, time.Minutes, time.Seconds, time.Frames });
        }
    }
}
