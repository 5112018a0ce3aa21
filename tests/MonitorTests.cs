using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Obratia.Ico.DataModel;
using Obratia.Outrun;
using Xunit;

namespace Obratia.Tests
{
    /// <summary>
    /// The job status monitor's side of the status stream and its commands, against the stand-in
    /// client proxy (stubs/ClusterServer, Commands.Monitor.cs). The monitor's command classes
    /// (JobStatusViewModel) set the WPF wait cursor around their send and its views are WPF
    /// collection views, so they do not run here: the tests send the requests those commands build
    /// for a selected task or job, through the same ClientProxyDataProvider, and read the result in
    /// the models the monitor's views show (ClusterDataModel's task, workflow and submission models).
    /// </summary>
    [Collection("ControlInterfaceManager")]
    public class MonitorTests : IClassFixture<DataModelTests.Server>, IDisposable
    {
        readonly DataModelTests.Server server;
        readonly Dispatcher ui;
        readonly DispatcherFrame frame = new DispatcherFrame();

        /// <summary>
        /// The stand-in (DataModelTests.Server) and a dispatcher thread the models are made on. It
        /// runs a frame of its own: Mono lets only one thread in a process use Dispatcher.Run.
        /// </summary>
        public MonitorTests(DataModelTests.Server server)
        {
            this.server = server;
            ManualResetEvent ready = new ManualResetEvent(false);
            Dispatcher made = null;
            Thread thread = new Thread(() =>
            {
                made = Dispatcher.CurrentDispatcher;
                ready.Set();
                try { Dispatcher.PushFrame(frame); } catch (Exception e) { System.IO.File.WriteAllText("/tmp/monprobe/ui-error.txt", e.ToString()); }
            });
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            ui = made;
        }

        public void Dispose()
        {
            ui.BeginInvoke(DispatcherPriority.Background, (Action)(() => frame.Continue = false));
        }

        [Fact]
        public void PauseOnASelectedTaskAndResumeOnItsJobReachTheProxyAndComeBackAsTheTasksState()
        {
            ClusterDataModel cluster = Open("MON-PAUSE");
            try
            {
                TaskDataModel task = TaskOf(cluster, "MON-PAUSE");
                OnUi(() => task.IsSelected = true);
                Assert.True(OnUi(() => task.CanBePaused));

                // What PauseTaskCommand sends for each selected task that can be paused.
                Properties pause = new Properties();
                pause.set("target-node-info", cluster.TargetNodeInfo);
                pause.set("workflow-id", task.WorkflowDataModel.ID);
                pause.set("wtid", task.JobID);
                Assert.False(ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.pause", pause).hasProperty("error"));
                Assert.True(WaitOnUi(() => task.SchedulingState == 1 && task.CanBeResumed && !task.CanBePaused));

                // What ResumeJobCommand sends for a selected job: every task of it resumes.
                Properties resume = new Properties();
                resume.set("target-node-info", cluster.TargetNodeInfo);
                resume.set("workflow-id", task.WorkflowDataModel.ID);
                Assert.False(ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.resume", resume).hasProperty("error"));
                Assert.True(WaitOnUi(() => task.SchedulingState == 0 && task.CanBePaused));
            }
            finally
            {
                Close(cluster);
            }
        }

        [Fact]
        public void StopThenRequeueOnASelectedTaskEndItAndQueueItAgain()
        {
            ClusterDataModel cluster = Open("MON-REQUEUE");
            try
            {
                TaskDataModel task = TaskOf(cluster, "MON-REQUEUE");
                OnUi(() => task.IsSelected = true);

                // What StopTaskCommand and RequeueTaskCommand send for the selected task.
                Properties request = new Properties();
                request.set("target-node-info", cluster.TargetNodeInfo);
                request.set("workflow-id", task.WorkflowDataModel.ID);
                request.set("wtid", task.JobID);
                Assert.False(ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.cancel", request).hasProperty("error"));
                Assert.True(WaitOnUi(() => task.JobStatus == TaskStatus.Cancelled && task.IsCompleted && !task.CanBePaused));

                Assert.False(ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.requeue", request).hasProperty("error"));
                Assert.True(WaitOnUi(() => task.JobStatus == TaskStatus.Queued && !task.IsCompleted && task.ProgressObject is ProgressObjectPending));
            }
            finally
            {
                Close(cluster);
            }
        }

        [Fact]
        public void AStatusUpdateMovesTheTasksProgressAndStateAndItsJobAndSubmissionFollow()
        {
            ClusterDataModel cluster = Open("MON-PROGRESS");
            try
            {
                TaskDataModel task = TaskOf(cluster, "MON-PROGRESS");
                WorkflowDataModel workflow = OnUi(() => task.WorkflowDataModel);

                // The update as the status stream hands it on (ClusterDataModel's status handlers).
                cluster.DataSource.EnqueueStatusUpdate(Update(workflow.ID, task.JobID, TaskStatus.Running, 0.4));
                Assert.True(WaitOnUi(() => task.JobStatus == TaskStatus.Running && task.ProgressObject is ProgressObjectRunning));
                Assert.Equal(40, OnUi(() => task.Progress), 6);
                Assert.True(WaitOnUi(() => workflow.ProgressObject is ProgressObjectRunning && Math.Abs(workflow.Progress - 40) < 1e-6));

                cluster.DataSource.EnqueueStatusUpdate(Update(workflow.ID, task.JobID, TaskStatus.Succeeded, 1.0));
                Assert.True(WaitOnUi(() => task.IsCompleted && task.ProgressObject is ProgressObjectSuccess && task.Progress == 100));
                Assert.True(WaitOnUi(() => workflow.ProgressObject is ProgressObjectSuccess && workflow.Submission.ProgressObject is ProgressObjectSuccess));
            }
            finally
            {
                Close(cluster);
            }
        }

        /// <summary>
        /// Submits a one-task job as aSubmission to the stand-in, makes a connection to it the
        /// client proxy's, and opens the cluster's status stream.
        /// </summary>
        ClusterDataModel Open(string aSubmission)
        {
            ClusterConnection proxy = new ClusterConnection();
            proxy.Connect("127.0.0.1", server.Port);
            proxy.Start();
            Assert.False(proxy.LoginSync("monitor", "", 0, "monitor-tests", 10).hasProperty("error"));
            ClientProxyDataProvider.Instance.Connection = proxy;

            Properties task = new Properties();
            task.set("plugin-id", "task/encoder/h264");
            task.set("name", "Encode");
            task.set("wtid", "task/encoder/h264#Encode-1");
            Properties workflow = new Properties();
            workflow.set("tasks", new PropertyList(new System.Collections.Generic.List<IProperty> { task }));
            Properties file = new Properties();
            file.set("url", "file:///clip.mov");
            Properties source = new Properties();
            source.set("files", new PropertyList(new System.Collections.Generic.List<IProperty> { file }));
            Properties submission = new Properties();
            submission.set("name", aSubmission);
            submission.set("workflow", workflow);
            submission.set("file-source", source);
            Properties args = new Properties();
            args.set("id", aSubmission);
            args.set("submission", submission);
            Assert.False(proxy.SendSync(PacketType.Command, "cluster.submission.add", args, 10000).hasProperty("error"));

            // "localhost": the cluster on this machine, for which ClusterDataModel reads no settings
            // (Settings, with its WPF-typed window state, cannot be built under Mono).
            return OnUi(() =>
            {
                ClusterDataModel c = new ClusterDataModel() { ClusterAddress = "localhost", ClusterPort = server.Port, Name = "stand-in" };
                Assert.True(c.Connect());
                c.Activate();
                return c;
            });
        }

        TaskDataModel TaskOf(ClusterDataModel aCluster, string aSubmission)
        {
            Func<TaskDataModel> find = () => aCluster.TaskDataModels.FirstOrDefault(t => t.WorkflowDataModel != null && t.WorkflowDataModel.Submission.ID == aSubmission);
            Assert.True(WaitOnUi(() => find() != null));
            return OnUi(find);
        }

        void Close(ClusterDataModel aCluster)
        {
            OnUi(() => { aCluster.Deactivate(); aCluster.Disconnect(); return 0; });
            ClientProxyDataProvider.Instance.Connection.Stop();
        }

        /// <summary>Runs f on the dispatcher thread (Mono's Dispatcher.Invoke from another thread does not return).</summary>
        T OnUi<T>(Func<T> f)
        {
            T result = default(T);
            Exception error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            ui.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                try { result = f(); }
                catch (Exception e) { error = e; }
                done.Set();
            }));
            Assert.True(done.WaitOne(30000));
            if (error != null)
                throw error;
            return result;
        }

        /// <summary>Polls aCondition on the dispatcher, after what it has queued, for up to 10 s.</summary>
        bool WaitOnUi(Func<bool> aCondition)
        {
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
                if (OnUi(aCondition))
                    return true;
            return false;
        }

        static Properties Update(string aWorkflow, string aTask, TaskStatus aStatus, double aFraction)
        {
            Properties progress = new Properties();
            progress.set("fraction", aFraction);
            Properties task = new Properties();
            task.set("status", (int)aStatus);
            task.set("progress", progress);
            Properties tasks = new Properties();
            tasks.set(aTask, task);
            Properties workflow = new Properties();
            workflow.set("tasks", tasks);
            Properties workflows = new Properties();
            workflows.set(aWorkflow, workflow);
            Properties update = new Properties();
            update.set("workflows", workflows);
            return update;
        }
    }
}
