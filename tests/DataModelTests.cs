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
    /// free port of 127.0.0.1, acting as client proxy, apphelper and cluster at once (a second one is
    /// the node behind the proxy in the status test). The models are made on the test's thread,
    /// whose dispatcher the test runs while it waits.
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
        public void SharesAreAddedAndRemovedAndALicenceOrAShareNotHeldIsRefused()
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
            Assert.False(ControlInterfaceManager.Instance.AddLicense("PE7S0000000000000000000000000000", out error));
            Assert.NotEmpty(error);
            Assert.Empty(ControlInterfaceManager.Instance.GetLicenses(out error));
        }

        [Fact]
        public void ClusterDataModelLogsInToTheCluster()
        {
            server.Connect();
            ClientProxyDataProvider.Instance.Connection = ControlInterfaceManager.Instance.AdminControlInterface;
            ClusterDataModel cluster = new ClusterDataModel() { ClusterAddress = "127.0.0.1", ClusterPort = server.Port, Name = "stand-in" };

            Assert.True(cluster.Connect());
            Assert.True(cluster.IsConnected);
            Assert.Contains(":" + server.Port, cluster.ClusterConnection.ToString());
            // Its disconnect handler and its status handlers lock on the job monitor's lists
            // (JobStatusViewModel, a WPF view model) and open WPF windows: they can't run under Mono.
        }

        /// <summary>
        /// A job stored on the node (a second stand-in) comes through this client proxy's status
        /// stream, which names the node in its target-node-info as ClusterDataModel.OnActivated sets it.
        /// </summary>
        [Fact]
        public void AJobOnTheNodeComesThroughTheProxysStatusStreamIntoTheRowsAndACancelSentToTheProxyReachesIt()
        {
            using (Server node = new Server())
            {
                node.Connect();
                node.Submit("SUB-1");
                server.Connect();
                ClientProxyDataProvider.Instance.Connection = ControlInterfaceManager.Instance.AdminControlInterface;
                Properties target = new Properties();
                target.set("iid", "Ico");
                target.set("port", node.Port);
                target.set("host", "127.0.0.1");

                // Wired as ClusterDataModel.OnActivated wires it: the proxy connection's status events
                // feed the StatusDataSource, whose new states become rows on this thread's dispatcher.
                Dispatcher ui = Dispatcher.CurrentDispatcher;
                var submissions = new Dictionary<string, SubmissionDataModel>();
                var workflows = new Dictionary<string, WorkflowDataModel>();
                var tasks = new List<TaskDataModel>();
                StatusDataSource source = new StatusDataSource();
                source.TargetNodeInfo = target;
                ClusterConnection.StatusUpdateHandler enqueue = (c, p) => source.EnqueueStatusUpdate(p);
                ClientProxyDataProvider.Instance.Connection.OnWorkflowStatusUpdate += enqueue;
                source.OnNewWorkflowState += ws => ui.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                {
                    if (!submissions.ContainsKey(ws.ParentID))
                    {
                        submissions[ws.ParentID] = new SubmissionDataModel(ws.ParentID, ws.SubmissionName) { SubmitTime = ws.SubmissionTime };
                        submissions[ws.ParentID].Activate();
                    }
                    workflows[ws.WorkflowID] = new WorkflowDataModel(ws.WorkflowID, ws.WorkflowName, submissions[ws.ParentID], ws);
                    workflows[ws.WorkflowID].Activate();
                }));
                source.OnNewTaskState += ts => ui.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                {
                    TaskDataModel tdm = new TaskDataModel(ts);
                    tdm.WorkflowDataModel = workflows[ts.Workflow.WorkflowID];
                    tasks.Add(tdm);
                    tdm.Activate();
                }));
                // A change that comes in before the source's first replies are handled is overwritten by them.
                ManualResetEvent initialized = new ManualResetEvent(false);
                source.OnStatusInitialized += () => initialized.Set();
                source.Start();
                try
                {
                    Assert.True(server.WaitOnUi(() => tasks.Count == 1 && initialized.WaitOne(0)));
                    TaskDataModel task = tasks[0];
                    WorkflowDataModel workflow = task.WorkflowDataModel;
                    SubmissionDataModel submission = submissions["SUB-1"];
                    Assert.Same(submission, workflow.Submission);
                    Assert.Same(workflow, submission.Children.Single());
                    Assert.Equal(TaskStatus.Queued, task.JobStatus);
                    Assert.IsType<ProgressObjectPending>(submission.ProgressObject);
                    Assert.Equal("clip", submission.Name);
                    Assert.Equal("clip.mov", workflow.TargetFile);
                    Assert.InRange(submission.SubmitTime.Value, DateTime.Now.AddMinutes(-1), DateTime.Now);
                    Assert.Equal(7, workflow.Priority);

                    // The task is cancelled on the node through the proxy; the change comes back on the status stream.
                    Properties cancel = new Properties();
                    cancel.set("target-node-info", target);
                    cancel.set("parent-id", "SUB-1");
                    Assert.False(ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.cancel", cancel).hasProperty("error"));

                    // The end time is read from the same update after the status, so both are waited for.
                    Assert.True(server.WaitOnUi(() => task.JobStatus == TaskStatus.Cancelled && task.EndTime != null));
                    Assert.IsType<ProgressObjectNotExecuted>(task.ProgressObject);
                    Assert.IsType<ProgressObjectFailed>(workflow.ProgressObject);
                    Assert.IsType<ProgressObjectFailed>(submission.ProgressObject);
                    Assert.Equal(100, submission.Progress);
                }
                finally
                {
                    source.Stop();
                    ClientProxyDataProvider.Instance.Connection.OnWorkflowStatusUpdate -= enqueue;
                }
            }
        }

        [Fact]
        public void ClusterDataModelReportsAClusterNobodyListensOnAsNotConnected()
        {
            string port = Server.FreePort();
            ClusterDataModel cluster = new ClusterDataModel() { ClusterAddress = "127.0.0.1", ClusterPort = port };

            Assert.False(cluster.Connect());
            Assert.False(cluster.IsConnected);
        }

        /// <summary>
        /// The stand-in server in a temporary folder, started on a free port and killed at the end.
        /// </summary>
        public sealed class Server : IDisposable
        {
            public readonly string Dir = Path.Combine(Path.GetTempPath(), "dm-" + Guid.NewGuid().ToString("N"));
            public readonly string Port;
            readonly Process process;

            public Server()
            {
                Port = Start(Dir, out process);
                // Also when the test run ends without disposing the fixture.
                AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { if (!process.HasExited) process.Kill(); } catch (InvalidOperationException) { } };
            }

            /// <summary>Starts the stand-in from aDir (made here, with its plugin catalogue) on a free port, and returns the port.</summary>
            public static string Start(string aDir, out Process aProcess)
            {
                Directory.CreateDirectory(aDir);
                string bin = Path.GetDirectoryName(new Uri(typeof(Server).Assembly.CodeBase).LocalPath);
                foreach (string file in new[] { "ClusterServer.exe", "Obratia.Outrun.dll" })
                    File.Copy(Path.Combine(bin, file), Path.Combine(aDir, file));
                Directory.CreateDirectory(Path.Combine(aDir, "plugins"));
                foreach (string file in Directory.GetFiles(Path.Combine(bin, "plugins")))
                    File.Copy(file, Path.Combine(aDir, "plugins", Path.GetFileName(file)));
                aProcess = Process.Start(new ProcessStartInfo("mono", Path.Combine(aDir, "ClusterServer.exe") + " --port 0") { UseShellExecute = false });
                string log = Path.Combine(aDir, "ClusterServer.log");
                string listen = null;
                for (int i = 0; i < 300 && listen == null; i++, Thread.Sleep(100))
                    listen = File.Exists(log) ? File.ReadAllLines(log).FirstOrDefault(l => l.StartsWith("listen ")) : null;
                return listen.Substring(7);
            }

            /// <summary>ControlInterfaceManager on this server (others in the collection point it elsewhere).</summary>
            public void Connect()
            {
                ClusterConnection admin = ControlInterfaceManager.Instance.AdminControlInterface;
                if (admin == null || !admin.ToString().EndsWith(":" + Port))
                    Assert.True(ControlInterfaceManager.Instance.Connect("127.0.0.1", Port));
            }

            /// <summary>Submits aSubmission (one encoder task in demo mode, needing no licence, on one source file, priority 7) to the node, which stores its job.</summary>
            public void Submit(string aSubmission)
            {
                Properties task = new Properties();
                task.set("plugin-id", "task/encoder/h264");
                task.set("name", "Encode");
                task.set("wtid", "task/encoder/h264#Encode-1");
                Properties demo = new Properties();
                demo.set("demo", 2);
                task.set("configuration", demo);
                Properties workflow = new Properties();
                workflow.set("tasks", new PropertyList(new List<IProperty> { task }));
                workflow.set_create_referenced("configuration{priority}", new PropertyInt(7));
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

            /// <summary>Runs what has been queued on this thread's dispatcher, then tests aCondition; for up to 10 s.</summary>
            public bool WaitOnUi(Func<bool> aCondition)
            {
                for (int i = 0; i < 100; i++, Thread.Sleep(100))
                {
                    DispatcherFrame frame = new DispatcherFrame();
                    Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() => frame.Continue = false));
                    Dispatcher.PushFrame(frame);
                    if (aCondition())
                        return true;
                }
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
                try { Directory.Delete(Dir, true); } catch (IOException) { }
            }
        }
    }
}
