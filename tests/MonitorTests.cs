using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using Obratia.Ico.DataModel;
using Obratia.Outrun;
using Xunit;

namespace Obratia.Tests
{
    /// <summary>
    /// The job status monitor's commands and status stream against the stand-in client proxy
    /// (stubs/ClusterServer, Commands.Monitor.cs). The monitor's command classes (JobStatusViewModel)
    /// set the WPF wait cursor around their send and its views are WPF collection views, so they do
    /// not run here: the tests send the requests those commands build for a selected job or task
    /// through the same ClientProxyDataProvider, and read the result in the task model the monitor's
    /// views show.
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
                Dispatcher.PushFrame(frame);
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
        public void CommandsOnASelectedTaskAndJobChangeItsStateInTheProxyAndComeBack()
        {
            StatusDataSource source;
            string job;
            TaskDataModel task = Watch("MON-PAUSE", out source, out job);
            try
            {
                OnUi(() => task.IsSelected = true);
                Assert.True(OnUi(() => task.CanBePaused));

                // What PauseTaskCommand sends for each selected task that can be paused.
                Properties pause = new Properties();
                pause.set("workflow-id", job);
                pause.set("wtid", task.JobID);
                Assert.False(ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.pause", pause).hasProperty("error"));
                Assert.True(WaitOnUi(() => task.SchedulingState == 1 && task.CanBeResumed && !task.CanBePaused));

                // What ResumeJobCommand sends for a selected job: its tasks resume.
                Properties resume = new Properties();
                resume.set("workflow-id", job);
                Assert.False(ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.resume", resume).hasProperty("error"));
                Assert.True(WaitOnUi(() => task.SchedulingState == 0 && task.CanBePaused));
            }
            finally
            {
                source.Stop();
                ClientProxyDataProvider.Instance.Connection.Stop();
            }
        }

        [Fact]
        public void AStatusUpdateMovesTheTasksProgressAndState()
        {
            StatusDataSource source;
            string job;
            TaskDataModel task = Watch("MON-PROGRESS", out source, out job);
            try
            {

                // Sent again on each poll: a task refresh the source started on its own may still
                // bring the proxy's stored (queued) state after the first one.
                Assert.True(WaitOnUi(() => task.JobStatus == TaskStatus.Running && task.ProgressObject is ProgressObjectRunning && Math.Abs(task.Progress - 40) < 1e-6,
                    () => source.EnqueueStatusUpdate(Update(job, task.JobID, TaskStatus.Running, 0.4))));
                Assert.True(OnUi(() => task.CanBePaused && !task.IsCompleted));

                Assert.True(WaitOnUi(() => task.IsCompleted && task.ProgressObject is ProgressObjectSuccess && task.Progress == 100,
                    () => source.EnqueueStatusUpdate(Update(job, task.JobID, TaskStatus.Succeeded, 1.0))));
            }
            finally
            {
                source.Stop();
                ClientProxyDataProvider.Instance.Connection.Stop();
            }
        }

        /// <summary>
        /// A monitor-source submission becomes a running monitor; what StopMonitorCommand and
        /// ResumeMonitorCommand send for it (its SourceID, the monitor's id) comes back on the stream.
        /// </summary>
        [Fact]
        public void AMonitorIsStoppedAndStartedAgainThroughTheProxy()
        {
            server.Connect();
            ClusterConnection admin = ControlInterfaceManager.Instance.AdminControlInterface;
            ClientProxyDataProvider.Instance.Connection = admin;
            Properties folder = new Properties();
            folder.set("url", "file:///watch/");
            Properties source = new Properties();
            source.set("manager-configuration", folder);
            Properties workflow = new Properties();
            workflow.set("tasks", new PropertyList(new List<IProperty>()));
            Properties submission = new Properties();
            submission.set("name", "watch");
            submission.set("workflow", workflow);
            submission.set("monitor-source", source);
            Properties args = new Properties();
            args.set("id", "MON-WATCH");
            args.set("submission", submission);
            Assert.False(ControlInterfaceManager.Instance.SendCommand("cluster.submission.add", args).hasProperty("error"));

            StatusDataSource status = new StatusDataSource();
            MonitorState monitor = null;
            status.OnNewMonitorState += ms => { if (ms.WorkflowID == "MON-WATCH") monitor = ms; };
            // A handler that throws once stops none of the updates after it.
            bool thrown = false;
            status.OnNewMonitorState += ms => { if (!thrown) { thrown = true; throw new InvalidOperationException(); } };
            ClusterConnection.StatusUpdateHandler enqueue = (c, p) => status.EnqueueStatusUpdate(p);
            admin.OnMonitorStatusUpdate += enqueue;
            status.Start();
            try
            {
                Assert.True(WaitOnUi(() => monitor != null && monitor.IsRunning));
                foreach (string command in new[] { "proxy.node.monitor.stop", "proxy.node.monitor.start" })
                {
                    Properties request = new Properties();
                    request.set("id", monitor.MonitorID);
                    Assert.False(ClientProxyDataProvider.Instance.SendCommandSync(command, request).hasProperty("error"));
                    bool running = command.EndsWith("start");
                    Assert.True(WaitOnUi(() => monitor.IsRunning == running));
                }
            }
            finally
            {
                status.Stop();
                admin.OnMonitorStatusUpdate -= enqueue;
            }
        }

        /// <summary>
        /// Submits a one-task job as aSubmission to the stand-in, makes a connection to it the
        /// client proxy's, and follows the status stream as ClusterDataModel does (its status
        /// handlers lock JobStatusViewModel's lists, a WPF class Mono cannot load): the stream's
        /// updates go to a StatusDataSource, whose new task becomes a TaskDataModel on the
        /// dispatcher thread. Returns that task row (and the id of its job).
        /// </summary>
        TaskDataModel Watch(string aSubmission, out StatusDataSource aSource, out string aJob)
        {
            ClusterConnection proxy = new ClusterConnection();
            proxy.Connect("127.0.0.1", server.Port);
            proxy.Start();
            Assert.False(proxy.LoginSync("monitor", "", 0, "monitor-tests", 10).hasProperty("error"));
            ClientProxyDataProvider.Instance.Connection = proxy;
            server.Connect();
            server.Submit(aSubmission);

            StatusDataSource status = new StatusDataSource();
            Properties target = new Properties();
            target.set("iid", "Ico");
            status.TargetNodeInfo = target;
            // A task may come (from tasks2) before its job's parent is known (from workflows2).
            List<TaskState> tasks = new List<TaskState>();
            status.OnNewTaskState += ts => { lock (tasks) tasks.Add(ts); };
            // Its first replies carry the proxy's state as it was asked for: a change that comes in
            // before they are handled is overwritten by them.
            ManualResetEvent initialized = new ManualResetEvent(false);
            status.OnStatusInitialized += () => initialized.Set();
            proxy.OnWorkflowStatusUpdate += (c, p) => status.EnqueueStatusUpdate(p);
            proxy.OnTaskStatusUpdate += (c, p) => status.EnqueueStatusUpdate(p);
            status.Start();
            aSource = status;
            TaskState state = null;
            for (int i = 0; i < 100 && state == null; i++, Thread.Sleep(100))
                lock (tasks)
                    state = tasks.Find(ts => ts.Workflow.ParentID == aSubmission);
            Assert.NotNull(state);
            Assert.True(initialized.WaitOne(10000));
            aJob = state.Workflow.WorkflowID;
            return OnUi(() => { TaskDataModel row = new TaskDataModel(state); row.Activate(); return row; });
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

        /// <summary>Polls aCondition on the dispatcher, after what it has queued (and aBefore each time), for up to 10 s.</summary>
        bool WaitOnUi(Func<bool> aCondition, Action aBefore = null)
        {
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
            {
                aBefore?.Invoke();
                if (OnUi(aCondition))
                    return true;
            }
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
