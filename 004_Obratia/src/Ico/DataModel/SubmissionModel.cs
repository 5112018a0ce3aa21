/*
 * Tracks one submission and the workflows under it, turning their states into the submission's own
 * progress, status object, color and status message. Children added through RegisterChild are
 * listened to. A Progress change from any of them clears ProgressObject and rebuilds everything in
 * CalculateProgress, and a Priority change copies the first child's priority to the submission.
 * The Priority setter sends the new value through clusterModel for each unfinished child and for a
 * monitor's template workflow. Most setters raise a change notification only when the value really
 * differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Obratia.Outrun;

namespace Obratia.Ico.DataModel
{
    using Properties = Obratia.Outrun.Properties;
    public class SubmissionModel : DataModelBase
    {
        public enum SubmissionType { UnknownSourceSubmission = 0, FileSourceSubmission, MonitorSourceSubmission };

        /// <summary>
        /// The children collection is created here, before any RegisterChild call; ID can only be
        /// set through this constructor.
        /// </summary>
        public SubmissionModel(ClusterDataModel cm, string id, string subName)
        {
            clusterModel = cm;
            ID = id;
            Name = subName;

            children = new ObservableCollection<RunningWorkflowModel>();
        }


        /// <summary>
        /// Used only to send priority commands. When it is null, Priority still stores the value
        /// but sends nothing.
        /// </summary>
        private ClusterDataModel clusterModel;
        
        #region MonitorLog
        private string monitorLog = string.Empty;
        
        public string MonitorLog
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
        #endregion
        #region Priority
        private long priority;
        
        public long Priority
        {
            get { return priority; }
            set
            {
                if (priority != value)
                {
                    // Priority is only stored while the submission has not finished, and always
                    // for a monitor, which counts as success while it runs; for a finished one the
                    // change is dropped but PropertyChanged is still raised, so a bound view
                    // re-reads the old value.
                    if (IsMonitor || (!(ProgressObject is ProgressObjectSuccess) && !(ProgressObject is ProgressObjectFailed)))
                    {
                        // The requests are sent one after another inside the setter. An error
                        // reply is written to the console and the loop goes on with the next
                        // child, so the local value is kept even if the cluster refused it.
                        priority = value;
                        
                        // set prio for all childs
                        if (clusterModel != null)
                        {
                            foreach (RunningWorkflowModel wofl in children)
                            {
                                // Children that succeeded or failed are skipped; a child with any
                                // other status object, or none, gets the request.
                                if (!(wofl.ProgressObject is ProgressObjectSuccess) && !(wofl.ProgressObject is ProgressObjectFailed))
                                {
                                    Properties req = new Properties();
                                    req.set("state-id", wofl.ID);
                                    req.set("priority", (int)priority);
                                    Properties res = clusterModel.SendCommandSync("cluster.workflow.set-priority", req);
                                    if (res.hasProperty("error"))
                                    {
                                        Console.WriteLine("Error setting prio for workflow (" + wofl.ID + "): " + res.getString("error", string.Empty));
                                    }
                                }
                            }

                            // set prio for the template workflow of a monitor
                            if (SubType == SubmissionType.MonitorSourceSubmission && string.Empty != templateWorkflow)
                            {
                                // A monitor's template workflow receives the same priority, sent
                                // here as a double, while children receive an int.
                                Properties templateReq = new Properties();
                                templateReq.set("state-id", templateWorkflow);
                                templateReq.set("priority", (double)priority);
                                Properties templateRes = clusterModel.SendCommandSync("cluster.workflow.set-priority", templateReq);
                                if (templateRes.hasProperty("error"))
                                {
                                    Console.WriteLine("Error setting prio for template workflow (" + templateWorkflow + "): " + templateRes.getString("error", string.Empty));
                                }
                            }
                        }
                    }

                    SendPropertyChanged("Priority");
                }
            }
        }
        
        #endregion
        #region IsMonitor
        private bool isMonitor;
        
        public bool IsMonitor
        {
            get { return this.isMonitor; }
            // Set only from SubType, so it is true exactly when SubType is
            // MonitorSourceSubmission.
            private set
            {
                if (this.isMonitor != value)
                {
                    this.isMonitor = value;
                    SendPropertyChanged("IsMonitor");
                }
            }
        }
        #endregion
        #region Children
        private ObservableCollection<RunningWorkflowModel> children;
        
        public ObservableCollection<RunningWorkflowModel> Children
        {
            get { return children; }
            // Assigning a new collection bypasses RegisterChild. Its items get no PropertyChanged
            // handler, so their changes do not update this submission.
            set { children = value; }
        }
        #endregion
        #region SourceIsHistorized

        private bool sourceIsHistorized;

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

        #endregion
        #region ID
        private string id;
        
        public string ID
        {
            get { return id; }
            private set
            {
                if (id != value)
                {
                    id = value;
                    SendPropertyChanged("ID");
                }
            }
        }
        #endregion
        #region IsExpanded
        private bool isExpanded = true;
        
        public bool IsExpanded
        {
            get { return this.isExpanded; }
            set 
            { 
                if (this.isExpanded != value) 
                { 
                    this.isExpanded = value;
                    SendPropertyChanged("IsExpanded");
                }
            }
        }
        #endregion
        #region IsSelected
        private bool isSelected;
        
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
        #endregion
        #region Name
        private string name;
        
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
        #endregion
        #region Progress

        /// <summary>
        /// Written only by CalculateProgress; it is the average over the children, where every
        /// finished child counts as 100.
        /// </summary>
        private double progress;

        public double Progress
        {
            get { return progress; }
        }
        #endregion
        #region ProgressColor

        /// <summary>
        /// Starts green. CalculateProgress switches it to red when any child has failed, and back
        /// to green only while some children are unfinished and none has failed.
        /// </summary>
        private string progressColor = "#00DD00";
        private string progressColorRed = "#DD0000";
        private string progressColorGreen = "#00DD00";
        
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
        #endregion
        #region progressObject SUCCESS | FAILED | RUNNING

        private object progressObject;

        /// <summary>
        /// The type of the status object decides IsStillRunning. Success, failed and not-executed
        /// mean finished; anything else, null included, means still running.
        /// </summary>
        public object ProgressObject
        {
            get { return progressObject; }
            set
            {
                // Compared by reference, so a new status instance of the same type still counts as
                // a change and raises the notification.
                if (progressObject != value)
                {
                    progressObject = value;

                    if (progressObject is ProgressObjectSuccess)
                    {
                        IsStillRunning = false;
                    }
                    else if (progressObject is ProgressObjectFailed)
                    {
                        IsStillRunning = false;
                    }
                    else if (progressObject is ProgressObjectNotExecuted)
                    {
                        IsStillRunning = false;
                    }
                    else
                    {
                        IsStillRunning = true;
                    }

                    SendPropertyChanged("ProgressObject");
                }
            }
        }
        #endregion
        #region Running

        private bool running;

        public bool Running
        {
            get { return running; }
            set
            {
                // StatusMessage is reset on every assignment, even an unchanged one.
                // CalculateProgress may later overwrite it for a monitor with the active-job
                // count.
                if (value == true) StatusMessage = "Idle"; else StatusMessage = "Stopped";

                if (running != value)
                {
                    running = value;
                    SendPropertyChanged("Running");
                }
            }
        }
        #endregion
        #region IsStillRunning
        /// <summary>
        /// Starts true, so a new submission counts as running until a finished status object is
        /// assigned.
        /// </summary>
        private bool isStillRunning = true;
       
        public bool IsStillRunning
        {
            get { return isStillRunning; }
            private set
            {
                if (isStillRunning != value)
                {
                    isStillRunning = value;
                    SendPropertyChanged("IsStillRunning");
                }

            }
        }
        #endregion
        #region SourceID string
        private string sourceId = string.Empty;
        
        public string SourceID
        {
            get
            {
                return sourceId;
            }
            set
            {
                if (sourceId != value)
                {
                    sourceId = value;
                    SendPropertyChanged("SourceID");
                }
            }
        }
        #endregion
        #region SubmitTime date
        private DateTime submitTime = DateTime.MinValue;
        
        public DateTime SubmitTime
        {
            get
            {
                return submitTime;
            }
            set
            {
                if (submitTime != value)
                {
                    submitTime = value;
                    SendPropertyChanged("SubmitTime");
                }
            }
        }
        #endregion
        #region TemplateWorkflow
        /// <summary>
        /// The template priority is sent only for a monitor whose template ID is not empty, so this
        /// default suppresses it.
        /// </summary>
        private string templateWorkflow = string.Empty;

        public string TemplateWorkflow
        {
            get { return templateWorkflow; }
            set
            {
                if (templateWorkflow != value) 
                {
                    templateWorkflow = value;
                    SendPropertyChanged("TemplateWorkflow");
                }
            }
        }
        #endregion
        #region SubType
        private SubmissionType subType;
        
        public SubmissionType SubType
        {
            get
            {
                return subType;
            }
            set
            {
                if (subType != value)
                {
                    subType = value;
                    // Clearing first and then setting for a monitor gives at most one IsMonitor
                    // notification per SubType change. A change to or from MonitorSourceSubmission
                    // flips the flag once; between other types it stays false.
                    IsMonitor = false;
                    if (SubmissionType.MonitorSourceSubmission == subType)
                        IsMonitor = true;
                    SendPropertyChanged("SubType");
                }
            }
        }
        #endregion
        #region SubmitterClient

        private string submitterClient;

        public string SubmitterClient
        {
            get { return submitterClient; }
            set
            {
                if (submitterClient != value)
                {
                    submitterClient = value;
                    // also copy to all children
                    if (children != null)
                    {
                        // Only children already registered get the value; a child registered later
                        // keeps its own SubmitterClient.
                        foreach (RunningWorkflowModel child in children)
                        {
                            child.SubmitterClient = submitterClient;
                        }
                    }
                    SendPropertyChanged("SubmitterClient");
                }
            }
        }
        #endregion
        #region StatusMessage
        /// <summary>
        /// Starts as "Idle" and is changed only by the Running setter and CalculateProgress.
        /// </summary>
        private string statusMessage = "Idle";
        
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

        #endregion
        #region SubmissionProperties

        private Obratia.Outrun.Properties submissionProperties;
        
        public Obratia.Outrun.Properties SubmissionProperties
        {
            get { return submissionProperties; }
            set
            {
                if (submissionProperties != value)
                {
                    submissionProperties = value;
                    SendPropertyChanged("SubmissionProperties");
                }
            }
        }
        #endregion
        public void RegisterChild(RunningWorkflowModel wofl)
        {
            // Registering the same child twice is ignored, so its handler is never attached twice.
            if (!children.Contains(wofl))
            {
                children.Add(wofl);
                wofl.PropertyChanged += new PropertyChangedEventHandler(wofl_PropertyChanged);
                // Progress is announced but not recalculated here. The stored value changes only
                // on the next child Progress change or unregistration.
                SendPropertyChanged("Progress");
            }
        }

        public void UnregisterChild(RunningWorkflowModel wofl)
        {
            if (children.Contains(wofl))
            {
                // Removing with a new delegate instance works because delegates with the same
                // target and method compare equal.
                wofl.PropertyChanged -= new PropertyChangedEventHandler(wofl_PropertyChanged);
                children.Remove(wofl);
                // Recalculated as on a child's progress change, without the removed child.
                ProgressObject = null;
                CalculateProgress();
                SendPropertyChanged("Progress");
            }
        }
        /// <summary>
        /// Callers first set ProgressObject to null, so the guard below passes and the status
        /// object is rebuilt. When the status is already success or failed, nothing is recounted
        /// and progress is left at 0.
        /// </summary>
        private void CalculateProgress()
        {
            this.progress = 0;
            int nonFinishedChilds = 0;

            if (!(ProgressObject is ProgressObjectFailed) && !(ProgressObject is ProgressObjectSuccess))
            {
                int successfulChilds = 0;
                int errorWorkflowCount = 0;

                foreach (RunningWorkflowModel child in children)
                {
                    // Example: children that succeeded, failed and are running at 40 give (100 +
                    // 100 + 40) / 3 = 80, a red color and, for a non-monitor, a running status
                    // object.
                    if (child.ProgressObject is ProgressObjectFailed)  // child has error (e.g. Delivery error)
                    {
                        ProgressColor = progressColorRed; 
                        errorWorkflowCount++;
                        progress += 100;
                    }
                    else if (child.ProgressObject is ProgressObjectSuccess || child.ProgressObject is ProgressObjectNotExecuted)
                    {
                        successfulChilds++;
                        progress += 100;
                    }
                    else
                    {
                        nonFinishedChilds++;
                        progress += child.Progress;
                    }
                }

                if (ProgressObject == null)
                {
                    if (IsMonitor)
                    {
                        // A monitor counts as succeeded while its jobs run; only the status
                        // message separates active from idle, for example "3 active jobs" or
                        // "Stopped (3 active jobs)".
                        ProgressObject = new ProgressObjectSuccess(this);
                        if (nonFinishedChilds > 0)
                        {
                            if (Running)
                            {
                                StatusMessage = nonFinishedChilds + " active jobs";
                            }
                            else
                            {
                                StatusMessage = "Stopped (" + nonFinishedChilds + " active jobs)";
                            }
                        }
                        else
                        {
                            if (Running)
                            {
                                StatusMessage = "Idle";
                            }
                            else
                            {
                                StatusMessage = "Stopped";
                            }
                        }
                    }
                    else
                    {
                        // An ordinary submission counts as running until every child has finished.
                        ProgressObject = new ProgressObjectRunning(this);
                    }
                }

                // With no children this is 0.0 / 0, which gives NaN rather than an exception
                // because progress is a double. The success check below then fails on
                // successfulChilds > 0, so the status object set above stays.
                progress /= children.Count;

                if (nonFinishedChilds == 0) // all childs are finished!
                {
                    // Once nothing is left running, any failed child makes the whole submission
                    // failed, a monitor included, and progress is forced to 100.
                    if (errorWorkflowCount > 0)
                    {
                        ProgressObject = new ProgressObjectFailed(this);
                        progress = 100;
                    }
                    else
                    {
                        // Not-executed children count as successful here, so a mix of succeeded
                        // and not-executed children still ends in success.
                        if (successfulChilds == children.Count && successfulChilds > 0)
                        {
                            ProgressObject = new ProgressObjectSuccess(this);
                            progress = 100;
                        }
                    }
                }
                else if (errorWorkflowCount == 0)
                {
                    // Green is restored only while children are still running and none has failed.
                    // When all are finished, the color set earlier is left unchanged.
                    ProgressColor = progressColorGreen;
                }
                
            }
        }

        private void wofl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Progress and Priority changes of a child matter; other property names are
            // ignored.
            if (e.PropertyName.Equals("Progress"))
            {
                // Clearing first makes CalculateProgress rebuild the status object instead of
                // keeping a finished one.
                ProgressObject = null;
                CalculateProgress();

                SendPropertyChanged("Progress");
            }
            else if (e.PropertyName.Equals("Priority"))
            {
                // Takes the first child's priority, whichever child changed. If it differs, the
                // Priority setter sends it on to every unfinished child and to the template.
                this.Priority = this.Children[0].Priority;
            }
        }
    }
}
