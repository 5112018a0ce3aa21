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
        static EncodingTask NewTask()
        {
            var task = new EncodingTask(new ConfigurationManager(), EncodingTask.GROUP_ID_ENCODING_TASK);
            task.Initialize();
            return task;
        }

        static XElement[] Items(XDocument job, string name)
        {
            return job.Root.Elements(name).ToArray();
        }

        static string Opt(XElement e, string name)
        {
            return e.Elements("option").Where(o => (string)o.Attribute("name") == name).Select(o => (string)o.Attribute("value")).SingleOrDefault();
        }

        [Fact]
        public void EncodingTaskSavesAJobThatLoadsBackIntoTheTask()
        {
            var task = NewTask();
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

            string xml = JobManager.Instance.MakeXmlOGCompatible(JobManager.Instance.Serialize(JobManager.Instance.SaveJob(task)));
            var doc = XDocument.Parse(xml);
            Assert.Equal("1.1", (string)doc.Root.Attribute("version"));

            var importers = Items(doc, "importer");
            Assert.Equal(new[] { "!SRCFILE!", "!INTRO!" }, importers.Select(i => (string)i.Attribute("in")));
            Assert.Equal("1.5", Opt(importers[0], "start-time"));
            Assert.Equal("1", Opt(importers[1], "intrimp"));
            string mainVideo = (string)importers[0].Element("video-out").Attribute("id");
            string introVideo = (string)importers[1].Element("video-out").Attribute("id");

            var filters = Items(doc, "filter");
            Assert.Equal(new[] { "ftim", "vtro", "ftim", "atro" }, filters.Select(f => (string)f.Attribute("type")));
            Assert.Equal(mainVideo, (string)filters[0].Element("in").Attribute("id"));
            Assert.Equal(new[] { introVideo, (string)filters[0].Element("out").Attribute("id") }, filters[1].Elements("in").Select(i => (string)i.Attribute("id")));

            var encoders = Items(doc, "encoder");
            Assert.Equal(new[] { "avc1", "aac_" }, encoders.Select(e => (string)e.Attribute("type")));
            Assert.Equal((string)filters[1].Element("out").Attribute("id"), (string)encoders[0].Element("in").Attribute("id"));
            Assert.Equal("8000", Opt(encoders[0], "bitrate"));
            Assert.Equal("256", Opt(encoders[1], "bitrate"));

            var exporter = Items(doc, "exporter").Single();
            Assert.Equal("mp4_", (string)exporter.Attribute("type"));
            Assert.Equal(encoders.Select(e => (string)e.Element("out").Attribute("id")), exporter.Elements("in").Select(i => (string)i.Attribute("id")));
            Assert.Equal("compressor_avc1_avc1", Opt(exporter, ExporterConfiguration.VIDEO_ENCODER_CHOOSER_OPTION_ID));

            var loaded = NewTask();
            loaded.VideoEncoder.GetOptionById("bitrate").SetValue(100);
            JobManager.Instance.LoadJob(JobManager.Instance.LoadJobXml(xml), loaded.Exporter.ConfigurationManager, loaded, "logo.png", "intro.mov", "outro.mov", null, "mp4");

            Assert.Equal(8000, loaded.VideoEncoder.GetOptionById("bitrate").Value.Value);
            Assert.Equal(256, loaded.AudioEncoder.GetOptionById("bitrate").Value.Value);
            Assert.False(loaded.WatermarkFilter.Enabled);
            Assert.True(loaded.IntroOutroFilter.Enabled);
            Assert.Equal("clips/intro.mov", loaded.IntroOutroFilter.GetOptionById("intro_url").Value.Value);
            Assert.True(loaded.FineTimeFilter.Enabled);
            Assert.Equal(9.5f, loaded.FineTimeFilter.GetOptionById("end-time").Value.Value);
            Assert.Equal("01:02:03:04@25", loaded.Timecode.GetOptionById("timeCode").Value.Value);
            Assert.Equal("Demo", loaded.Exporter.MetadataConfiguration.GetOptionById("title_id").Value.Value);
        }
    }
}
