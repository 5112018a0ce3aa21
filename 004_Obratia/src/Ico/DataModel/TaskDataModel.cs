/*
 * Presents one TaskState as a bindable task row. Refresh copies status, scheduling state, priority
 * and message from the TaskState and derives the progress marker, colour and percent from them. It
 * runs in the constructor, on activation, and after each OnTaskStateUpdate while the row is
 * active. Updates arriving on another thread are queued to the row's dispatcher, so change
 * notifications are raised there. Setting WorkflowDataModel moves the row between workflow rows,
 * and SendPendingPriorityValue sends a priority change for the task to the current cluster.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using Obratia.Outrun;

namespace Obratia.Ico.DataModel
{
    using Properties = Obratia.Outrun.Properties;
    /// <summary>
    /// Monitor row of one task: mirrors its TaskState (updated on the status thread) on the
    /// dispatcher of the thread that made the row, and reports to its workflow row.
    /// </summary>
    public class TaskDataModel : DataModelBase
    {
        /// <summary>
        /// Shared by all rows; Interlocked.Increment gives concurrent constructors distinct
        /// numbers, 1, 2, 3 and so on.
        /// </summary>
        private static long lastInstanceNumber;

        private readonly TaskState taskState;
        /// <summary>
        /// Kept in a field so the same delegate is added in OnActivated and removed in
        /// OnDeactivated.
        /// </summary>
        private readonly TaskState.TaskStateUpdateHandler updateHandler;
        private WorkflowDataModel workflowDataModel;
        private bool isSelected;
        private TaskStatus jobStatus;
        private object progressObject;
        private double progress;
        /// <summary>
        /// Green by default; Refresh switches to red for failed tasks.
        /// </summary>
        private string progressColor = "#00DD00";
        private long schedulingState;
        private long priority;
        private string statusMessage = string.Empty;

        public TaskDataModel(TaskState ts)
        {
            taskState = ts;
            InstanceNumber = Interlocked.Increment(ref lastInstanceNumber);
            updateHandler = new TaskState.TaskStateUpdateHandler(TaskState_OnTaskStateUpdate);
            // Fills the row before any subscription, so it has values even if it is never
            // activated.
            Refresh();
        }

        /// <summary>Unique per row in this process; the priority slider's tag for a task.</summary>
        public long InstanceNumber { get; private set; }

        public string JobID
        {
            get { return taskState.TaskID; }
        }

        public string TaskName
        {
            get { return taskState.TaskName; }
        }

        public string TaskType
        {
            get { return taskState.TypeName ?? string.Empty; }
        }

        public string InputFile
        {
            get { return taskState.Workflow.InputFile ?? string.Empty; }
        }

        public string SubmitterClient
        {
            get { return taskState.Workflow.SubmissionClient; }
        }

        public string FailReason
        {
            get { return taskState.Message ?? string.Empty; }
        }

        public Properties StateVariables
        {
            get { return taskState.Variables; }
        }

        public DateTime? StartTime
        {
            get { return taskState.StartTime; }
        }

        public DateTime? EndTime
        {
            get { return taskState.EndTime; }
        }

        public WorkflowDataModel WorkflowDataModel
        {
            get { return workflowDataModel; }
            set
            {
                if (workflowDataModel != value)
                {
                    // Leaves the old workflow before joining the new one, so a row is registered
                    // with at most one workflow row; setting null detaches it.
                    if (workflowDataModel != null)
                        workflowDataModel.UnregisterChild(this);
                    workflowDataModel = value;
                    if (workflowDataModel != null)
                        workflowDataModel.RegisterChild(this);
                    SendPropertyChanged("WorkflowDataModel");
                }
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    SendPropertyChanged("IsSelected");
                }
            }
        }

        public TaskStatus JobStatus
        {
            get { return jobStatus; }
            private set
            {
                if (jobStatus != value)
                {
                    jobStatus = value;
                    SendPropertyChanged("JobStatus");
                }
            }
        }

        public bool IsCompleted
        {
            get
            {
                // Succeeded, failed, cancelled, invalid prerequisites and pre-start failure all
                // count as ended.
                return JobStatus == TaskStatus.Succeeded || JobStatus == TaskStatus.Failed ||
                    JobStatus == TaskStatus.Cancelled || JobStatus == TaskStatus.InvalidPreReqs ||
                    JobStatus == TaskStatus.PreStartFail;
            }
        }

        /// <summary>A task that has not ended can be paused unless the scheduler holds it already.</summary>
        public bool CanBePaused
        {
            // A scheduling state of 0 allows pausing and any other value allows resuming; ended
            // tasks allow neither.
            get { return !IsCompleted && SchedulingState == 0; }
        }

        public bool CanBeResumed
        {
            get { return !IsCompleted && SchedulingState != 0; }
        }

        public long SchedulingState
        {
            get { return schedulingState; }
            private set
            {
                if (schedulingState != value)
                {
                    schedulingState = value;
                    SendPropertyChanged("SchedulingState");
                }
            }
        }

        public long Priority
        {
            get { return priority; }
            private set
            {
                if (priority != value)
                {
                    priority = value;
                    SendPropertyChanged("Priority");
                }
            }
        }

        public object ProgressObject
        {
            get { return progressObject; }
            private set
            {
                // Replaced only when the marker's type changes or either side is null. A Refresh
                // that maps to the same state therefore keeps the instance and raises nothing.
                if (progressObject == null || value == null || progressObject.GetType() != value.GetType())
                {
                    progressObject = value;
                    SendPropertyChanged("ProgressObject");
                }
            }
        }

        /// <summary>Percent done: the progress fraction while running, 100 once ended.</summary>
        public double Progress
        {
            get { return progress; }
            private set
            {
                if (progress != value)
                {
                    progress = value;
                    SendPropertyChanged("Progress");
                }
            }
        }

        public string ProgressColor
        {
            get { return progressColor; }
            private set
            {
                if (progressColor != value)
                {
                    progressColor = value;
                    SendPropertyChanged("ProgressColor");
                }
            }
        }

        public string StatusMessage
        {
            get { return statusMessage; }
            private set
            {
                if (statusMessage != value)
                {
                    statusMessage = value;
                    SendPropertyChanged("StatusMessage");
                }
            }
        }

        /// <summary>
        /// Asks the cluster to give this task the priority the slider set.
        /// </summary>
        public void SendPendingPriorityValue(long value)
        {
            Properties req = new Properties();
            req.set("state-id", JobID);
            req.set("priority", (int)value);
            ClusterDataModel cluster = ClusterManagerModel.Instance.CurrentCluster;
            // Sent synchronously, and with no current cluster nothing is sent. Only an "error"
            // entry in the reply is reported, and only on the console.
            Properties res = cluster != null ? cluster.SendCommandSync("cluster.workflow.set-priority", req) : null;
            if (res != null && res.hasProperty("error"))
            {
                Console.WriteLine("Error setting prio for task (" + JobID + "): " + res.getString("error", string.Empty));
            }
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // Subscribes and then refreshes, picking up any changes made while the row was
            // inactive.
            taskState.OnTaskStateUpdate += updateHandler;
            Refresh();
        }

        protected override void OnDeactivated()
        {
            // Unsubscribed before the base deactivation; later updates no longer reach the row
            // until it is activated again.
            taskState.OnTaskStateUpdate -= updateHandler;
            base.OnDeactivated();
        }

        private void TaskState_OnTaskStateUpdate(TaskState ts, string propName, Type propType)
        {
            // Every update leads to a full Refresh, whichever property changed. On the
            // dispatcher's own thread it runs at once; from other threads it is queued at
            // Background priority and runs later.
            if (Dispatcher.CheckAccess())
                Refresh();
            else
                Dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)Refresh);
        }

        private void Refresh()
        {
            // Plain values go through their setters, which raise changes only for values that
            // differ.
            JobStatus = taskState.Status;
            SchedulingState = taskState.SchedulingState;
            Priority = taskState.Priority;
            StatusMessage = taskState.Message ?? string.Empty;
            // Maps status to marker: Succeeded to success; Failed, InvalidPreReqs and PreStartFail
            // to failed; Cancelled to not executed; Running to running; any other status to
            // pending.
            switch (JobStatus)
            {
                case TaskStatus.Succeeded:
                    ProgressObject = new ProgressObjectSuccess(this);
                    break;
                case TaskStatus.Failed:
                case TaskStatus.InvalidPreReqs:
                case TaskStatus.PreStartFail:
                    ProgressObject = new ProgressObjectFailed(this);
                    break;
                case TaskStatus.Cancelled:
                    ProgressObject = new ProgressObjectNotExecuted(this);
                    break;
                case TaskStatus.Running:
                    ProgressObject = new ProgressObjectRunning(this);
                    break;
                default:
                    ProgressObject = new ProgressObjectPending(this);
                    break;
            }
            // Only the failed marker turns the bar red; cancelled and pending tasks stay green.
            ProgressColor = ProgressObject is ProgressObjectFailed ? "#DD0000" : "#00DD00";
            // Ended tasks, cancelled ones included, show 100. Otherwise a fraction of 0.25 shows
            // 25, and a missing progress value shows 0.
            if (IsCompleted)
                Progress = 100;
            else
                Progress = taskState.Progress != null ? taskState.Progress.Fraction * 100 : 0;
            // These values are read straight from the TaskState rather than stored, so their
            // changes are always announced.
            SendPropertyChanged("TaskName");
            SendPropertyChanged("InputFile");
            SendPropertyChanged("StartTime");
            SendPropertyChanged("EndTime");
        }
    }
}
