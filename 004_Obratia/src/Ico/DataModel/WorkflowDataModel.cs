using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Obratia.Outrun;

namespace Obratia.Ico.DataModel
{
    using Properties = Obratia.Outrun.Properties;
    /// <summary>
    /// Monitor row of one workflow: its progress and state follow its task rows, its priority and
    /// times its WorkflowState, and it reports to its submission row while active.
    /// </summary>
    public class WorkflowDataModel : DataModelBase
    {
        private readonly ObservableCollection<TaskDataModel> children = new ObservableCollection<TaskDataModel>();
        private readonly SubmissionDataModel submission;
        private readonly WorkflowState workflowState;
        private bool isExpanded;
        private bool isSelected;
        private string name;
        private double progress;
        private object progressObject;
        private string targetFile = string.Empty;

        public WorkflowDataModel(string id, string woflName, SubmissionDataModel submission, WorkflowState workflowState)
        {
            ID = id;
            name = woflName;
            this.submission = submission;
            this.workflowState = workflowState;
            progressObject = new ProgressObjectPending(this);
        }

        public string ID { get; private set; }

        public long SequenceNumber { get; set; }

        public ObservableCollection<TaskDataModel> Children
        {
            get { return children; }
        }

        public SubmissionDataModel Submission
        {
            get { return submission; }
        }

        public string SubmitterClient
        {
            get { return submission.SubmitterClient; }
        }

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    SendPropertyChanged("Name");
                }
            }
        }

        public long Priority
        {
            get { return workflowState.SpawnPriority; }
        }

        public DateTime? StartTime
        {
            get { return workflowState.Time; }
        }

        public DateTime? EndTime
        {
            get { return workflowState.EndTime; }
        }

        /// <summary>The input file of the workflow's tasks (the first task that names one).</summary>
        public string TargetFile
        {
            get { return targetFile; }
            private set
            {
                if (targetFile != value)
                {
                    targetFile = value;
                    SendPropertyChanged("TargetFile");
                }
            }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded != value)
                {
                    isExpanded = value;
                    SendPropertyChanged("IsExpanded");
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

        public double Progress
        {
            get { return progress; }
        }

        public object ProgressObject
        {
            get { return progressObject; }
            private set
            {
                if (progressObject != value)
                {
                    progressObject = value;
                    SendPropertyChanged("ProgressObject");
                }
            }
        }

        public bool CanBePaused
        {
            get { return children.Any(t => t.CanBePaused); }
        }

        public bool CanBeResumed
        {
            get { return children.Any(t => t.CanBeResumed); }
        }

        public void RegisterChild(TaskDataModel task)
        {
            if (!children.Contains(task))
            {
                children.Add(task);
                task.PropertyChanged += new PropertyChangedEventHandler(task_PropertyChanged);
                Update();
            }
        }

        public void UnregisterChild(TaskDataModel task)
        {
            if (children.Contains(task))
            {
                task.PropertyChanged -= new PropertyChangedEventHandler(task_PropertyChanged);
                children.Remove(task);
                Update();
            }
        }

        /// <summary>
        /// Asks the cluster to give this workflow the priority the slider set.
        /// </summary>
        public void SendPendingPriorityValue(long value)
        {
            Properties req = new Properties();
            req.set("state-id", ID);
            req.set("priority", (int)value);
            ClusterDataModel cluster = ClusterManagerModel.Instance.CurrentCluster;
            Properties res = cluster != null ? cluster.SendCommandSync("cluster.workflow.set-priority", req) : null;
            if (res != null && res.hasProperty("error"))
            {
                Console.WriteLine("Error setting prio for workflow (" + ID + "): " + res.getString("error", string.Empty));
            }
        }

        public void Dispose()
        {
            foreach (TaskDataModel task in children)
            {
                task.PropertyChanged -= new PropertyChangedEventHandler(task_PropertyChanged);
            }
            submission.UnregisterChild(this);
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            workflowState.OnWorkflowStateUpdate += new WorkflowState.WorkflowStateUpdateHandler(workflowState_OnWorkflowStateUpdate);
            Update();
            submission.RegisterChild(this);
        }

        protected override void OnDeactivated()
        {
            workflowState.OnWorkflowStateUpdate -= new WorkflowState.WorkflowStateUpdateHandler(workflowState_OnWorkflowStateUpdate);
            submission.UnregisterChild(this);
            base.OnDeactivated();
        }

        private void workflowState_OnWorkflowStateUpdate(WorkflowState ws, string propName, Type propType)
        {
            if (Dispatcher.CheckAccess())
                SendStateChanged();
            else
                Dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)SendStateChanged);
        }

        /// <summary>Raises the change of the members read from the WorkflowState.</summary>
        private void SendStateChanged()
        {
            SendPropertyChanged("Priority");
            SendPropertyChanged("StartTime");
            SendPropertyChanged("EndTime");
        }

        private void task_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Progress" || e.PropertyName == "ProgressObject" || e.PropertyName == "InputFile")
            {
                Update();
            }
        }

        /// <summary>
        /// A failed task fails the workflow; it succeeds once every task has ended and one
        /// succeeded; while tasks run the progress is their average.
        /// </summary>
        private void Update()
        {
            TaskDataModel named = children.FirstOrDefault(t => !string.IsNullOrEmpty(t.InputFile));
            if (named != null)
            {
                TargetFile = named.InputFile;
            }

            double sum = 0;
            int numSuccess = 0;
            int numNotExecuted = 0;
            bool failed = false;
            bool running = false;
            foreach (TaskDataModel task in children)
            {
                if (task.ProgressObject is ProgressObjectFailed)
                {
                    failed = true;
                }
                else if (task.ProgressObject is ProgressObjectNotExecuted)
                {
                    ++numNotExecuted;
                }
                else if (task.ProgressObject is ProgressObjectSuccess)
                {
                    ++numSuccess;
                }
                else if (task.ProgressObject is ProgressObjectRunning)
                {
                    running = true;
                }
                sum += task.IsCompleted ? 100 : task.Progress;
            }

            object newState;
            if (failed)
            {
                newState = ProgressObject is ProgressObjectFailed ? ProgressObject : new ProgressObjectFailed(this);
                progress = 100;
            }
            else if (children.Count > 0 && numSuccess + numNotExecuted == children.Count)
            {
                newState = numSuccess > 0 ? (ProgressObject is ProgressObjectSuccess ? ProgressObject : new ProgressObjectSuccess(this))
                                          : (ProgressObject is ProgressObjectFailed ? ProgressObject : new ProgressObjectFailed(this));
                progress = 100;
            }
            else if (running)
            {
                newState = ProgressObject is ProgressObjectRunning ? ProgressObject : new ProgressObjectRunning(this);
                progress = sum / children.Count;
            }
            else
            {
                newState = ProgressObject is ProgressObjectPending ? ProgressObject : new ProgressObjectPending(this);
                progress = children.Count > 0 ? sum / children.Count : 0;
            }
            ProgressObject = newState;
            SendPropertyChanged("Progress");
        }
    }
}
