using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Obratia.Ico.DataModel;
using Obratia.Ico.Editor;
using Obratia.Ico.Library;
using Obratia.Outrun;
using Obratia.Outrun.Utilities;
using Xunit;

namespace Obratia.Tests
{
    /// <summary>
    /// The editor's submission against the stand-in cluster (stubs/ClusterServer). What can run
    /// under Mono is NodeHelper's part that talks to the cluster: SubmitSubmissionPacket and the
    /// licence check before it. Building the packet from the graph (CreateSubmissionPacket,
    /// CreatePreviewSubmissionPacket) and the graph from a workflow file (BuildGraphFromSubmission)
    /// take GraphNode/EditorCanvas (WPF controls), and so does saving or opening a workflow: none of
    /// them runs here. The packets below are therefore built by sending the apphelper the commands
    /// CreateSubmissionPacket sends, in its order. A task is saved and opened through
    /// LibraryManager and AppHelperDataProvider.
    /// Shares ControlInterfaceManager's admin connection with LicenseTests, hence one collection.
    /// </summary>
    [Collection("ControlInterfaceManager")]
    public class EditorTests : IClassFixture<EditorTests.Server>
    {
        readonly Server server;

        public EditorTests(Server server)
        {
            this.server = server;
        }

        [Fact]
        public void ASubmissionReachesTheCluster()
        {
            // Packet(2) passes the licence check (see the next test), so it can be submitted.
            Properties packet = server.Packet(2);

            Properties reply = NodeHelper.SubmitSubmissionPacket(packet);

            // The reply ties back to the submission through its id.
            Assert.Equal(packet.getString("id", null), reply.getString("submission-state-id", null));
        }

        [Fact]
        public void ASubmissionWhoseLicencesTheClusterLacksFailsTheCheckAndIsRefusedUnlessItIsADemo()
        {
            Properties packet = server.Packet(0);
            // The second slot receives the out message, since MethodInfo.Invoke copies out
            // parameters back into the array.
            object[] args = { packet, null };

            Assert.False((bool)CheckLicenses.Invoke(null, args));
            Assert.Contains("A license for Episode", (string)args[1]);
            // SubmitSubmissionPacket runs the same check and throws when it fails.
            Exception e = Assert.Throws<Exception>(() => NodeHelper.SubmitSubmissionPacket(packet));
            Assert.Contains("holds no licence", e.Message);

            Properties demo = server.Packet(2);
            args = new object[] { demo, null };
            Assert.True((bool)CheckLicenses.Invoke(null, args));
            // A passing check leaves an empty message, not null.
            Assert.Equal(string.Empty, args[1]);
        }

        [Fact]
        public void TheLicencesATaskLacksAreListedWithTheirOptionsAndTheTaskThatNeedsThem()
        {
            // Built by hand, without the server: one task whose licence requirement lists three
            // values.
            ConstraintDb requirements = new ConstraintDb();
            requirements.Add("MPEG-2 Encoder", new ConstraintEnumString("Pro|Dolby|DTS"));
            Properties task = new Properties();
            task.set("license-requirements", new PropertyConstraint(requirements));
            Properties workflow = new Properties();
            workflow.set("tasks", new PropertyList(new List<IProperty> { task }));
            Properties submission = new Properties();
            submission.set("workflow", workflow);
            Properties packet = new Properties();
            packet.set("submission", submission);
            object[] args = { packet, null };

            Assert.False((bool)CheckLicenses.Invoke(null, args));
            // The first value is named as the licence and the rest as its options.
            Assert.Contains("• A license for Pro with the Dolby and DTS options.", (string)args[1]);
            Assert.Contains("• The MPEG-2 Encoder requires the Pro or Dolby or DTS license.", (string)args[1]);
        }

        /// <summary>
        /// Opening reads the file as AppHelperDataProvider.CreatePluginConfigurationModelFromUrl
        /// does (LoadPluginConfiguration); the model it then makes calls LibraryViewModel (a WPF
        /// view model) for its graphics, which Mono cannot load.
        /// </summary>
        [Fact]
        public void ATaskIsSavedAndOpened()
        {
            AppHelperDataProvider.Instance.Connect("127.0.0.1", server.Port);
            string file = Path.Combine(server.Dir, "H264.epitask");
            Properties task = new Properties();
            task.set("plugin-id", "task/regular/encoder/1.0");
            task.set("name", "Untitled");
            task.set("configuration", new Properties());
            task.getProperties("configuration").set("bitrate", 5000);
            Properties values = new Properties();
            values.set("configuration", task);
            try
            {
                LibraryManager.Instance.SavePluginConfiguration(new PluginConfigurationModel { PluginType = PluginTypes.encoder, ValuesProperty = values }, "H264", file);
                // LoadPluginConfiguration takes the url and fills the last two slots as out
                // parameters: a result and the configuration it read.
                object[] args = { new UrlModel { LocalPath = file }.Url, null, null };

                Assert.True((bool)typeof(AppHelperDataProvider).GetMethod("LoadPluginConfiguration", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(AppHelperDataProvider.Instance, args));
                Properties read = ((Properties)args[2]).getProperties("task");
                Assert.Equal("H264", read.getString("name", ""));
                // The read task equals task as a whole, name included, so saving wrote "H264" into
                // task itself in place of "Untitled".
                Assert.Equal(task.ToString(), read.ToString());
                Assert.False(((Properties)args[1]).hasProperty("error"));
            }
            finally
            {
                // Disconnected in finally so a failed assertion does not leave the shared data
                // provider connected for the next test.
                AppHelperDataProvider.Instance.Disconnect();
            }
        }

        /// <summary>
        /// A private static method reached by reflection, so it is invoked with a null target.
        /// </summary>
        static readonly MethodInfo CheckLicenses = typeof(NodeHelper).GetMethod("CheckLicensesSubmissionPacket", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// The stand-in on a free port, with the apphelper's, the admin interface's and the current
        /// cluster's connections to it.
        /// </summary>
        public sealed class Server : IDisposable
        {
            /// <summary>
            /// A unique folder per fixture keeps runs from sharing files. Dispose deletes it along
            /// with everything in it.
            /// </summary>
            readonly string dir = Path.Combine(Path.GetTempPath(), "ed-" + Guid.NewGuid().ToString("N"));
            readonly Process process;
            readonly string port;
            readonly List<ClusterConnection> connections = new List<ClusterConnection>();
            readonly ClusterConnection apphelper;
            /// <summary>
            /// Read when the fixture is built, before the constructor replaces it, so Dispose can
            /// put it back.
            /// </summary>
            readonly ClusterDataModel previous = ClusterManagerModel.Instance.CurrentCluster;
            static readonly FieldInfo CurrentCluster = typeof(ClusterManagerModel).GetField("_currentCluster", BindingFlags.NonPublic | BindingFlags.Instance);

            public Server()
            {
                port = DataModelTests.Server.Start(dir, out process);

                // The apphelper, the admin interface and the current cluster each get a connection
                // of their own.
                apphelper = Connect();
                ControlInterfaceManager.Instance.AdminControlInterface = Connect();
                ClusterDataModel cluster = new ClusterDataModel();
                cluster.ClusterConnection = Connect();
                CurrentCluster.SetValue(ClusterManagerModel.Instance, cluster);
            }

            ClusterConnection Connect()
            {
                ClusterConnection connection = new ClusterConnection(false);
                connection.Connect("127.0.0.1", port);
                // Every connection is started before use and recorded, so Dispose closes it.
                connection.Start();
                connections.Add(connection);
                return connection;
            }

            public string Port { get { return port; } }

            public string Dir { get { return dir; } }

            public Properties Send(string command, Properties args)
            {
                // Returns null if no answer comes within 10 s.
                return apphelper.SendSync(PacketType.Command, command, args, 10000);
            }

            /// <summary>
            /// A finalized packet of one source file, an encoder and a deployment under it, built
            /// as CreateSubmissionPacket builds it; demo as it writes into the encoder.
            /// </summary>
            public Properties Packet(int demo)
            {
                // The order matters: each command takes the workflow or submission from the reply
                // before it.
                Properties encoder = Task("task/regular/encoder/1.0", "H.264");
                encoder.getProperties("configuration").set("demo", demo);
                Properties request = new Properties();
                request.set("workflow", new Properties());
                request.set("task", encoder);
                Properties reply = Send("workflow.add.encoder-task", request);

                request = new Properties();
                request.set("workflow", reply.getProperties("workflow"));
                request.set("task", Task("task/regular/upload/1.0", "Desktop"));
                // Connects the deployment under the encoder through the wtid that the previous
                // reply gave.
                request.set("connect-from", reply.getString("wtid", ""));
                reply = Send("workflow.add.destination-task", request);

                Properties name = new Properties();
                name.set("name", "Workflow");
                request = new Properties();
                request.set("submission", name);
                request.set("workflow", reply.getProperties("workflow"));
                reply = Send("submission.set.workflow", request);

                Properties file = new Properties();
                file.set("url", "file:///tmp/source.mov");
                Properties source = new Properties();
                source.set("files", new PropertyList(new List<IProperty> { file }));
                request = new Properties();
                request.set("submission", reply.getProperties("submission"));
                request.set("file-source", source);
                reply = Send("submission.set.file-source", request);

                request = new Properties();
                request.set("submission", reply.getProperties("submission"));
                request.set("client-id", UserDataHelper.Instance.ClientID);
                return Send("submission.finalize", request);
            }

            static Properties Task(string pluginId, string name)
            {
                Properties task = new Properties();
                task.set("plugin-id", pluginId);
                task.set("name", name);
                task.set("configuration", new Properties());
                return task;
            }

            public void Dispose()
            {
                // The shared singletons are reset before the connections close, so no later test
                // finds this fixture's connections in them.
                ControlInterfaceManager.Instance.AdminControlInterface = null;
                CurrentCluster.SetValue(ClusterManagerModel.Instance, previous);
                foreach (ClusterConnection connection in connections)
                    connection.Dispose();
                // Only a process still running is killed. After that the folder can be deleted.
                if (!process.HasExited)
                    process.Kill();
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// The inspector's panel for a Desktop deployment, as PluginConfigurationModel.Initialize
        /// builds it from the plugin's info (plugin.get-info, through GetConstraints); an option
        /// changed there is in the task saved.
        /// </summary>
        [Fact]
        public void ADeploymentsInfoGivesItsPanelTheOptionsOfItsGuiXmlAndAChangedOptionIsInTheTaskSaved()
        {
            Properties task = new Properties();
            task.set("plugin-id", "task/regular/upload/1.0");
            task.set("configuration", new Properties());
            task.getProperties("configuration").set("dest-dir-url", "file:///tmp/out");
            Properties values = new Properties();
            values.set("configuration", task);
            Properties info;
            string file = Path.Combine(server.Dir, "Desktop.epitask");
            AppHelperDataProvider.Instance.Connect("127.0.0.1", server.Port);
            try
            {
                // GetConstraints fills info from the plugin's info.
                AppHelperDataProvider.Instance.GetConstraints(task, PluginTypes.destination, out info);
                PluginConfigurationModel model = new PluginConfigurationModel { PluginType = PluginTypes.destination, ValuesProperty = values, ConfigurationProperty = info };

                model.Initialize();

                // The panel holds the gui-xml's options in this order, with the value taken from
                // task's configuration.
                Assert.Equal(new[] { "dest-dir-url", "try-rename", "re-create-source-sub-dirs", "increment-filename", "ftp-ssl-mode" }, model.Configuration.Options.Keys);
                Assert.Equal("file:///tmp/out", model.Configuration.GetOptionById("dest-dir-url").Value.Value);

                model.Configuration.GetOptionById("try-rename").SetValue((object)true);
                LibraryManager.Instance.SavePluginConfiguration(model, "Desktop", file);
                object[] args = { new UrlModel { LocalPath = file }.Url, null, null };
                // The return value is not checked here; only the configuration read back is.
                typeof(AppHelperDataProvider).GetMethod("LoadPluginConfiguration", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(AppHelperDataProvider.Instance, args);
                Properties read = ((Properties)args[2]).getProperties("task").getProperties("configuration");
                Assert.True(read.getBoolean("try-rename", false));
                Assert.Equal("file:///tmp/out", read.getString("dest-dir-url", ""));
            }
            finally
            {
                AppHelperDataProvider.Instance.Disconnect();
            }
        }
    }
}
