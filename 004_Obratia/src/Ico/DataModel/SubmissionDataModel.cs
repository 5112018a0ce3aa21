/*
 * Rolls up one submission's workflow rows into a single monitor row. RegisterChild and
 * UnregisterChild maintain the Children list and subscribe to each workflow's PropertyChanged.
 * Every registration change and every Progress or ProgressObject change of a child calls Update,
 * which recomputes the averaged progress and, except for monitors, the state marker. Priority
 * changes flow the other way: SendPendingPriorityValue pushes a new value down to unfinished
 * workflows and, for monitors, to the cluster.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Obratia.Ico.EnvironmentMonitor;
using Obratia.Outrun;

namespace Obratia.Ico.DataModel
{
    using Properties = Obratia.Outrun.Properties;
    /// <summary>
    /// Monitor row of one submission (a manual submission or a monitor): its progress and state
    /// follow its workflow rows.
    /// </summary>
    public class SubmissionDataModel : DataModelBase
    {
        public enum SubmissionType { UnknownSourceSubmission = 0, FileSourceSubmission, MonitorSourceSubmission };

        private readonly ObservableCollection<WorkflowDataModel> children = new ObservableCollection<WorkflowDataModel>();
        private string name;
        private bool isSelected;
        private bool isRunning;
        private long workflowPriority;
        private double progress;
        private object progressObject;
        private MonitorLogDataSource monitorLog;
        private string submitterClient;
        private DateTime? submitTime;
        private bool sourceIsHistorized;

        public SubmissionDataModel(string id, string subName)
        {
            ID = id;
            name = subName;
            // A new submission shows as pending until Update finds a workflow running or all of
            // them ended.
            progressObject = new ProgressObjectPending(this);
        }

        public string ID { get; private set; }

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

        public SubmissionType SubType { get; set; }

        public bool IsMonitor
        {
            // Monitors are the one submission type whose marker Update leaves alone.
            get { return SubType == SubmissionType.MonitorSourceSubmission; }
        }

        public string MonitorSubmissionName { get; set; }

        public string URL { get; set; }

        public DateTime? SubmitTime
        {
            get { return submitTime; }
            set
            {
                if (submitTime != value)
                {
                    submitTime = value;
                    SendPropertyChanged("SubmitTime");
                }
            }
        }

        public string SourceID { get; set; }

        public long LatestSequenceNumber { get; set; }

        public ObservableCollection<WorkflowDataModel> Children
        {
            get { return children; }
        }

        public string SubmitterClient
        {
            get { return submitterClient; }
            set
            {
                if (submitterClient != value)
                {
                    submitterClient = value;
                    SendPropertyChanged("SubmitterClient");
                }
            }
        }

        public MonitorLogDataSource MonitorLog
        {
            get { return monitorLog; }
            set
            {
                if (monitorLog != value)
                {
                    monitorLog = value;
                    SendPropertyChanged("MonitorLog");
                }
            }
        }

        /// <summary>For a monitor: whether it watches its source now.</summary>
        public bool IsRunning
        {
            get { return isRunning; }
            set
            {
                if (isRunning != value)
                {
                    isRunning = value;
                    SendPropertyChanged("IsRunning");
                }
            }
        }

        public long WorkflowPriority
        {
            get { return workflowPriority; }
            set
            {
                if (workflowPriority != value)
                {
                    workflowPriority = value;
                    SendPropertyChanged("WorkflowPriority");
                }
            }
        }

        public bool SourceIsHistorized
        {
            get { return sourceIsHistorized; }
            set
            {
                if (sourceIsHistorized != value)
                {
                    sourceIsHistorized = value;
                    SendPropertyChanged("SourceIsHistorized");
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
            set
            {
                if (progressObject != value)
                {
                    progressObject = value;
                    SendPropertyChanged("ProgressObject");
                }
            }
        }

        public bool HasRunningChildren
        {
            // Pending counts as running here, so a submission whose workflows are all queued still
            // reports running children.
            get { return children.Any(w => w.ProgressObject is ProgressObjectRunning || w.ProgressObject is ProgressObjectPending); }
        }

        public bool CanBePaused
        {
            // True when at least one workflow row can be paused; with no workflows, both this and
            // CanBeResumed are false.
            get { return children.Any(w => w.CanBePaused); }
        }

        public bool CanBeResumed
        {
            get { return children.Any(w => w.CanBeResumed); }
        }

        public void RegisterChild(WorkflowDataModel wofl)
        {
            // The Contains check keeps a workflow from being listed or subscribed twice.
            if (!children.Contains(wofl))
            {
                children.Add(wofl);
                wofl.PropertyChanged += new PropertyChangedEventHandler(wofl_PropertyChanged);
                // Recomputes at once, so a new workflow's state shows without waiting for its next
                // change.
                Update();
            }
        }

        public void UnregisterChild(WorkflowDataModel wofl)
        {
            if (children.Contains(wofl))
            {
                // A new delegate with the same target and method removes the existing
                // subscription.
                wofl.PropertyChanged -= new PropertyChangedEventHandler(wofl_PropertyChanged);
                children.Remove(wofl);
                // Removal drops the workflow's share from the average. For example, with one
                // failed and one pending at 20, progress is 60; removing the failed one moves it
                // to 20, and the marker stays pending.
                Update();
            }
        }

        /// <summary>
        /// Recomputes the state once the initial status has been read.
        /// </summary>
        public void UpdateAfterInitialization()
        {
            Update();
        }

        /// <summary>
        /// Gives every workflow of the submission (and a monitor's own template) the new priority.
        /// </summary>
        public void SendPendingPriorityValue(long value)
        {
            // The row shows the new priority at once, before any request is sent.
            WorkflowPriority = value;
            // Iterates over a copy, so workflows that register or unregister during the calls do
            // not break the loop.
            foreach (WorkflowDataModel wofl in children.ToList())
            {
                // Workflows that already succeeded or failed are skipped; pending, running and
                // not-executed ones get the value.
                if (!(wofl.ProgressObject is ProgressObjectSuccess) && !(wofl.ProgressObject is ProgressObjectFailed))
                {
                    wofl.SendPendingPriorityValue(value);
                }
            }
            // A monitor also gets a set-priority command for its own ID. The command is sent
            // synchronously, and only when a cluster is current; the reply is not checked.
            if (SubType == SubmissionType.MonitorSourceSubmission)
            {
                Properties req = new Properties();
                req.set("state-id", ID);
                req.set("priority", (int)value);
                ClusterDataModel cluster = ClusterManagerModel.Instance.CurrentCluster;
                if (cluster != null)
                {
                    cluster.SendCommandSync("cluster.workflow.set-priority", req);
                }
            }
        }

        public void ShowMonitorLog()
        {
            if (MonitorLog != null)
            {
                new MonitorLogWindow(Name, MonitorLog).ShowWindow();
            }
        }

        /// <summary>
        /// Drops the monitor log (its entries are cleared and the row no longer holds it).
        /// </summary>
        public void DestroyMonitorLog()
        {
            if (MonitorLog != null)
            {
                // The entries are cleared before the reference is dropped.
                MonitorLog.ClearLog();
                MonitorLog = null;
            }
        }

        public void Dispose()
        {
            // Only unsubscribes from the workflows; they stay in Children.
            foreach (WorkflowDataModel wofl in children)
            {
                wofl.PropertyChanged -= new PropertyChangedEventHandler(wofl_PropertyChanged);
            }
        }

        private void wofl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two properties feed Update, so other changes are ignored.
            if (e.PropertyName == "Progress" || e.PropertyName == "ProgressObject")
            {
                Update();
            }
        }

        /// <summary>
        /// A monitor keeps its success marker (it never ends). Otherwise a failed workflow fails
        /// the submission once none runs, all ended ones succeeded give success, and the progress is
        /// the workflows' average.
        /// </summary>
        private void Update()
        {
            // Example: workflows that failed, succeeded and are running at 40 give a sum of 100 +
            // 100 + 40 = 240, with finished 2 and failed 1. Progress is then 80, and because one
            // still runs, the marker becomes running.
            double sum = 0;
            int finished = 0;
            int failed = 0;
            foreach (WorkflowDataModel wofl in children)
            {
                if (wofl.ProgressObject is ProgressObjectFailed)
                {
                    ++failed;
                    ++finished;
                    sum += 100;
                }
                else if (wofl.ProgressObject is ProgressObjectSuccess || wofl.ProgressObject is ProgressObjectNotExecuted)
                {
                    // Not-executed workflows count as finished without failing, so a submission
                    // whose workflows were all cancelled ends as a success.
                    ++finished;
                    sum += 100;
                }
                else
                {
                    sum += wofl.Progress;
                }
            }
            // With no workflows, progress is 0 and the marker below is left unchanged.
            progress = children.Count > 0 ? sum / children.Count : 0;

            // For a monitor only progress is recomputed here; its marker is not touched.
            if (SubType != SubmissionType.MonitorSourceSubmission && children.Count > 0)
            {
                // All workflows have ended: any failure makes the whole submission failed,
                // otherwise it succeeds.
                if (finished == children.Count)
                {
                    if (failed > 0)
                    {
                        // Markers are only replaced when their type changes, so repeated updates
                        // raise no ProgressObject change.
                        if (!(ProgressObject is ProgressObjectFailed)) ProgressObject = new ProgressObjectFailed(this);
                    }
                    else if (!(ProgressObject is ProgressObjectSuccess))
                    {
                        ProgressObject = new ProgressObjectSuccess(this);
                    }
                }
                else if (HasRunningChildren && children.Any(w => w.ProgressObject is ProgressObjectRunning))
                {
                    // The marker is running only when some workflow actually runs; the
                    // HasRunningChildren test alone would also accept pending ones.
                    if (!(ProgressObject is ProgressObjectRunning)) ProgressObject = new ProgressObjectRunning(this);
                }
                else if (!(ProgressObject is ProgressObjectPending))
                {
                    // Some workflows are still waiting and none runs, for example two pending and
                    // one succeeded, so the submission shows pending.
                    ProgressObject = new ProgressObjectPending(this);
                }
            }
            // Raised on every call, even when the value is the same, because the field is set
            // directly without a setter.
            SendPropertyChanged("Progress");
            SendPropertyChanged("HasRunningChildren");
        }
    }
}
