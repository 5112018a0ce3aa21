using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Obratia.Ico.DataModel;
using Obratia.Outrun;
using Obratia.Outrun.Utilities;
using Xunit;

namespace Obratia.Tests
{
    /// <summary>
    /// The GUI's data layer (004 DataModel) against the stand-in server (stubs/ClusterServer) on a
    /// free port of 127.0.0.1, acting as client proxy, apphelper and cluster at once. The models
    /// live on a dispatcher thread, as on the GUI's.
    /// </summary>
    [Collection("ControlInterfaceManager")]
    public class DataModelTests : IClassFixture<DataModelTests.Server>
    {
        readonly Server server;

        public DataModelTests(Server server)
        {
            this.server = server;
        }

        [Fact]
        public void ControlInterfaceManagerLogsInToTheClientProxyAndReadsTheLocalNode()
        {
            Assert.True(ControlInterfaceManager.Instance.Connect("127.0.0.1", server.Port));

            Assert.StartsWith(Environment.MachineName.ToLower() + "-", UserDataHelper.Instance.LocalNodeID);
            Assert.NotEmpty(UserDataHelper.Instance.LocalNodeInfo.getDict());
        }

        [Fact]
        public void LicencesAreAddedListedAndClearedOnTheNode()
        {
            server.Connect();
            string error;

            Assert.True(ControlInterfaceManager.Instance.AddLicense("PE7S0000000000000000000000000000", out error));
            Assert.Equal(new[] { "PE7S0000000000000000000000000000" }, ControlInterfaceManager.Instance.GetLicenses(out error));
            Assert.True(ControlInterfaceManager.Instance.ClearLicenses(out error));
            Assert.Empty(ControlInterfaceManager.Instance.GetLicenses(out error));
        }

        [Fact]
        public void SharesAreAddedAndRemovedAndAShareNotHeldIsRefused()
        {
            server.Connect();
            string error;
            string share = Path.Combine(server.Dir, "share");

            Assert.True(ControlInterfaceManager.Instance.AddShare(share, out error));
            Assert.Contains(share, ControlInterfaceManager.Instance.ListShares(out error));
            Assert.True(ControlInterfaceManager.Instance.RemoveShare(share, out error));
            Assert.DoesNotContain(share, ControlInterfaceManager.Instance.ListShares(out error));

            Assert.False(ControlInterfaceManager.Instance.RemoveShare(share, out error));
            Assert.Contains("not stored", error);
        }

        [Fact]
        public void AppHelperWritesAConfigFileAndReadsItBack()
        {
            Assert.True(AppHelperDataProvider.Instance.Connect("127.0.0.1", server.Port));
            Properties task = new Properties();
            task.set("plugin-id", "task/encoder/h264");
            task.set("name", "H264 720p");
            task.set("bitrate", 5000);
            Properties values = new Properties();
            values.set("task", task);

            Properties written;
            AppHelperDataProvider.Instance.WriteConfiguration(values, out written, PluginTypes.encoder);
            string file = Path.Combine(server.Dir, "H264.epitask");
            File.WriteAllBytes(file, ((PropertyBinary)written.getProperty("file-content")).Value);

            Properties read;
            Assert.True(AppHelperDataProvider.Instance.LoadSubmission(new Uri(file).AbsoluteUri, out read));
            Assert.Equal(values.ToString(), read.ToString());

            Assert.False(AppHelperDataProvider.Instance.LoadSubmission(new Uri(file + ".missing").AbsoluteUri, out read) && !read.hasProperty("error"));
        }

        [Fact]
        public void ClusterDataModelLogsInAndAStatusUpdateReachesTheSubmissionWorkflowAndTaskModels()
        {
            server.Connect();
            ClientProxyDataProvider.Instance.Connection = ControlInterfaceManager.Instance.AdminControlInterface;
            server.Submit("SUB-1");

            ClusterDataModel cluster = server.OnUi(() =>
            {
                ClusterDataModel c = new ClusterDataModel() { ClusterAddress = "127.0.0.1", ClusterPort = server.Port, Name = "stand-in" };
                Assert.True(c.Connect());
                c.Activate();
                return c;
            });
            try
            {
                Assert.True(server.WaitOnUi(() => cluster.TaskDataModels.Count == 1 && cluster.SubmissionDataModels.Count == 1));
                TaskDataModel task = server.OnUi(() => cluster.TaskDataModels[0]);
                WorkflowDataModel workflow = server.OnUi(() => cluster.WorkflowDataModels.Single());
                SubmissionDataModel submission = server.OnUi(() => cluster.SubmissionDataModels[0]);
                Assert.Equal("SUB-1", submission.ID);
                Assert.Same(workflow, task.WorkflowDataModel);
                Assert.Same(submission, workflow.Submission);
                Assert.IsType<ProgressObjectPending>(server.OnUi(() => submission.ProgressObject));

                // The task is cancelled on the node; the change comes back on the status stream.
                Properties cancel = new Properties();
                cancel.set("parent-id", "SUB-1");
                Assert.False(ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.cancel", cancel).hasProperty("error"));

                Assert.True(server.WaitOnUi(() => task.JobStatus == TaskStatus.Cancelled));
                Assert.True(server.WaitOnUi(() => workflow.ProgressObject is ProgressObjectFailed && submission.ProgressObject is ProgressObjectFailed));
                Assert.Equal(100, server.OnUi(() => submission.Progress));
            }
            finally
            {
                server.OnUi(() => { cluster.Deactivate(); cluster.Disconnect(); return 0; });
            }
        }

        [Fact]
        public void ClusterDataModelReportsAClusterNobodyListensOnAsNotConnected()
        {
            string port = Server.FreePort();
            ClusterDataModel cluster = server.OnUi(() => new ClusterDataModel() { ClusterAddress = "127.0.0.1", ClusterPort = port });

            Assert.False(server.OnUi(() => cluster.Connect()));
            Assert.False(cluster.IsConnected);
        }

        /// <summary>
        /// The stand-in server in a temporary folder, started on a free port and killed at the end,
        /// and the dispatcher thread the models are made on.
        /// </summary>
        public sealed class Server : IDisposable
        {
            public readonly string Dir = Path.Combine(Path.GetTempPath(), "dm-" + Guid.NewGuid().ToString("N"));
            public readonly string Port;
            readonly Process process;
            readonly Dispatcher ui;

            public Server()
            {
                Directory.CreateDirectory(Dir);
                string bin = Path.GetDirectoryName(new Uri(typeof(Server).Assembly.CodeBase).LocalPath);
                foreach (string file in new[] { "ClusterServer.exe", "Obratia.Outrun.dll" })
                    File.Copy(Path.Combine(bin, file), Path.Combine(Dir, file));
                process = Process.Start(new ProcessStartInfo("mono", Path.Combine(Dir, "ClusterServer.exe") + " --port 0") { UseShellExecute = false });
                string log = Path.Combine(Dir, "ClusterServer.log");
                string listen = null;
                for (int i = 0; i < 300 && listen == null; i++, Thread.Sleep(100))
                    listen = File.Exists(log) ? File.ReadAllLines(log).FirstOrDefault(l => l.StartsWith("listen ")) : null;
                Port = listen.Substring(7);

                ManualResetEvent ready = new ManualResetEvent(false);
                Dispatcher made = null;
                Thread thread = new Thread(() =>
                {
                    made = Dispatcher.CurrentDispatcher;
                    ready.Set();
                    Dispatcher.Run();
                });
                thread.IsBackground = true;
                thread.Start();
                ready.WaitOne();
                ui = made;
            }

            /// <summary>ControlInterfaceManager on this server (others in the collection point it elsewhere).</summary>
            public void Connect()
            {
                ClusterConnection admin = ControlInterfaceManager.Instance.AdminControlInterface;
                if (admin == null || !admin.ToString().EndsWith(":" + Port))
                    Assert.True(ControlInterfaceManager.Instance.Connect("127.0.0.1", Port));
            }

            /// <summary>Submits aSubmission (one encoder task on one source file) to the node, which stores its job.</summary>
            public void Submit(string aSubmission)
            {
                Properties task = new Properties();
                task.set("plugin-id", "task/encoder/h264");
                task.set("name", "Encode");
                task.set("wtid", "task/encoder/h264#Encode-1");
                Properties workflow = new Properties();
                workflow.set("tasks", new PropertyList(new List<IProperty> { task }));
                Properties file = new Properties();
                file.set("url", new Uri(Path.Combine(Dir, "clip.mov")).AbsoluteUri);
                Properties source = new Properties();
                source.set("files", new PropertyList(new List<IProperty> { file }));
                Properties submission = new Properties();
                submission.set("name", "clip");
                submission.set("workflow", workflow);
                submission.set("file-source", source);
                Properties args = new Properties();
                args.set("id", aSubmission);
                args.set("submission", submission);
                Properties reply = ControlInterfaceManager.Instance.SendCommand("cluster.submission.add", args);
                Assert.False(reply.hasProperty("error"), reply.ToString());
            }

            public T OnUi<T>(Func<T> f)
            {
                return (T)ui.Invoke(DispatcherPriority.Normal, f);
            }

            /// <summary>Polls aCondition on the dispatcher (after what it has queued) for up to 10 s.</summary>
            public bool WaitOnUi(Func<bool> aCondition)
            {
                for (int i = 0; i < 100; i++, Thread.Sleep(100))
                    if ((bool)ui.Invoke(DispatcherPriority.ApplicationIdle, aCondition))
                        return true;
                return false;
            }

            public static string FreePort()
            {
                var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                listener.Start();
                string port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port.ToString();
                listener.Stop();
                return port;
            }

            public void Dispose()
            {
                if (!process.HasExited)
                    process.Kill();
                process.WaitForExit();
                ControlInterfaceManager.Instance.Disconnect();
                AppHelperDataProvider.Instance.Disconnect();
                ui.InvokeShutdown();
                try { Directory.Delete(Dir, true); } catch (IOException) { }
            }
        }
    }
}
