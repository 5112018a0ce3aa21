/*
 * Aggregates the jobs registered under one workflow into workflow-level values for binding:
 * progress with its outcome object, scheduling state, priority, name and submitter client. Jobs
 * join through RegisterChild, which subscribes to their PropertyChanged, and job_PropertyChanged
 * routes each change by property name to the matching recomputation. Activation computes progress
 * once and registers the workflow with its submission, and deactivation undoes that registration.
 * Most properties raise a change notice only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;

namespace Obratia.Ico.DataModel
{
    /// <summary>
    /// Represent a running workflow, which may has more than one job under it.
    /// </summary>
    public class RunningWorkflowModel : DataModelBase
    {
        #region private members section

        private ObservableCollection<JobDataModel> children;
        private string id;
        private bool isExpanded;
        private bool isSelected;
        private string name;
        private long priority;
        private double progress = 0.0f;
        /// <summary>
        /// Holds the outcome as one of the ProgressObject classes; Failed and Success are final for
        /// CalculateProgress, and null means not yet computed.
        /// </summary>
        private object progressObject;
        private string progressColor = "#00DD00";
        private string progressColorGreen = "#00DD00";
        private string progressColorRed = "#DD0000";
        private long schedulingState;
        private SubmissionModel submission;
        private string submitterClient;
        private DateTime submitTime;
        private DateTime? startTime = null;
                
        #endregion
        
        public RunningWorkflowModel(string id, string woflName, SubmissionModel submission)
        {
            ID = id;
            Name = woflName;
            Submission = submission;
            if (submission != null)
            {
                // SubmitterClient is assigned here before children is created, which is why its
                // setter checks children for null.
                SubmitterClient = submission.SubmitterClient;
                SubmitTime = submission.SubmitTime; 
            }
            
            children = new ObservableCollection<JobDataModel>();
        }

        #region public properties
        
        public ObservableCollection<JobDataModel> Children
        { 
            get {return children;} 
            set {children = value;}
        }

        public string ID
        { 
            get {return id;}
            private set
            {
                if (id != value)
                {
                    id = value;
                    SendPropertyChanged("ID");
                }
            }
        }

        public bool IsExpanded
        { 
            get {return isExpanded;} 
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
            get {return isSelected;} 
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    SendPropertyChanged("IsSelected");
                }
            }
        }

        public string Name
        { 
            get {return name;} 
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
            get {return priority;} 
            private set
            {
                if (priority != value)
                {
                    priority = value;
                    SendPropertyChanged("Priority");
                }
            }
        }

        /// <summary>
        /// in the range of [0, 100], which is for binding with UI
        /// </summary>
        public double Progress
        { 
            get {return progress;} 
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

        public object ProgressObject
        { 
            get {return progressObject;} 
            private set
            {
                if (progressObject != value)
                {
                    progressObject = value;
                    SendPropertyChanged("ProgressObject");
                }
            }
        }
        
        public long SchedulingState
        { 
            get {return schedulingState;} 
            private set
            {
                if (schedulingState != value)
                {
                    schedulingState = value;
                    SendPropertyChanged("SchedulingState");
                }
            }
        }

        public DateTime? StartTime
        {
            get { return startTime; }
            set {
                if (startTime != value)
                {
                    startTime = value;
                    SendPropertyChanged("StartTime");
                }
            }
        }
        
        public SubmissionModel Submission
        { 
            get {return submission;} 
            private set
            {
                if (submission != value)
                {
                    submission = value;
                    SendPropertyChanged("Submission");
                }
            }
        }

        public string SubmitterClient
        { 
            get {return submitterClient;} 
            set
            {
                if (submitterClient != value)
                {
                    submitterClient = value;
                    // children is still null while the constructor runs; afterwards the new client
                    // is pushed down to every registered job.
                    if (children != null)
                    {
                        foreach (JobDataModel child in children)
                        {
                            child.SubmitterClient = submitterClient;
                        }
                    }
                    SendPropertyChanged("SubmitterClient");
                }
            }
        }

        public DateTime SubmitTime
        { 
            get {return submitTime;} 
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

        public void RegisterChild(JobDataModel job)
        {
            // The Contains check keeps a job from being listed or subscribed twice; both notices
            // are raised so bindings reread the values that depend on the children.
            if (!children.Contains(job))
            {
                children.Add(job);
                job.PropertyChanged += new PropertyChangedEventHandler(job_PropertyChanged);
                SendPropertyChanged("Progress");
                SendPropertyChanged("SchedulingState");
            }
        }

        public void UnregisterChild(JobDataModel job)
        {
            if (children.Contains(job))
            {
                // A new delegate instance still detaches the earlier one, because delegates
                // compare equal by target and method.
                job.PropertyChanged -= new PropertyChangedEventHandler(job_PropertyChanged);
                children.Remove(job);
                SendPropertyChanged("Progress");
                SendPropertyChanged("SchedulingState");
            }
        }
        
        protected override void OnActivated()
        {
            base.OnActivated();
            CalculateProgress();
            if (submission != null)
            {
                submission.RegisterChild(this);
            }
        }

        protected override void OnDeactivated()
        {
            // Unregistering from the submission comes before the recalculation and the base call,
            // the reverse order of OnActivated.
            if (submission != null)
            {
                submission.UnregisterChild(this);
            }
            CalculateProgress();
            base.OnDeactivated();
        }
        
        private void CalculateProgress()
        {
            // for failed or success, once set, can't be changed
            if (ProgressObject is ProgressObjectFailed || ProgressObject is ProgressObjectSuccess)
            {
                return;
            }
            // progress is rebuilt as the mean of per-child values, where failed, success and
            // not-executed children count as 100; for example, one success, one not executed and
            // one running at 40 give (100 + 100 + 40) / 3 = 80.
            progress = 0;
            int numSuccess = 0;
            int numNotExecuted = 0;
            foreach (JobDataModel job in children)
            {
                if (job.ProgressObject is ProgressObjectFailed)
                {
                    // The first failed child settles the workflow as failed at 100 and stops the
                    // scan, so later children are not counted.
                    ProgressObject = new ProgressObjectFailed(this);
                    ProgressColor = progressColorRed;
                    progress = 100;
                    return;
                }
                else if (job.ProgressObject is ProgressObjectNotExecuted)
                {
                    ++numNotExecuted;
                    progress += 100;
                }
                else if (job.ProgressObject is ProgressObjectSuccess)
                {
                    ++numSuccess;
                    progress += 100;
                }
                else
                {
                    progress += job.Progress;
                }
            }
            if (ProgressObject == null)
            {
                // A state that is not yet computed becomes running; a non-null state is left as it
                // is until the checks below.
                ProgressObject = new ProgressObjectRunning(this);
            }
            // With no children the division is skipped and progress stays 0.
            if (children.Count > 0)
            {
                progress /= children.Count;
            }
            // When every child has finished without failing, any success makes the workflow a
            // success, while all not-executed marks it failed; both cases pin progress at 100.
            if (numSuccess + numNotExecuted == children.Count && children.Count > 0)
            {
                if (numSuccess > 0)
                {
                    ProgressObject = new ProgressObjectSuccess(this);
                    progress = 100;
                }
                else
                {
                    ProgressObject = new ProgressObjectFailed(this);
                    progress = 100;
                }
            }
        }

        private void job_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A child's progress change clears the stored state before recalculating, so that
            // CalculateProgress gets past its final-state guard. Progress is written to the field
            // directly, hence the explicit notice afterwards.
            if (e.PropertyName.Equals("Progress"))
            {
                // calculate progress only if children progress is changed
                ProgressObject = null;
                CalculateProgress();
                SendPropertyChanged("Progress");
            }
            else if (e.PropertyName.Equals("SchedulingState"))
            {
                this.UpdateSchedulingState();
            }
            else if (e.PropertyName.Equals("Priority"))
            {
                // The workflow takes its children's priority only when all of them share one
                // value, clamped to [-1, 1]; for example, children at 5 and 5 give 1, while 0 and
                // 2 leave Priority unchanged. With no children it becomes 0.
                long firstPriority = 0;
                if (children.Count > 0)
                {
                    firstPriority = children[0].Priority;
                }
                foreach (JobDataModel job in children)
                {
                    if (job.Priority != firstPriority)
                    {
                        return;
                    }
                }
                if (firstPriority < -1L)
                {
                    Priority = -1L;
                }
                else if (firstPriority > 1L)
                {
                    Priority = 1L;
                }
                else
                {
                    Priority = firstPriority;
                }
            }
            else if (e.PropertyName.Equals("InputFile"))
            {
                // The workflow is named after the input file of whichever job reported that change
                // last.
                JobDataModel job = sender as JobDataModel;
                if (job != null)
                {
                    Name = job.InputFile;
                }
            }
        }

        /// <summary>
        /// SchedulingState becomes 1 if any child has a nonzero state, and 0 otherwise, including
        /// when there are no children.
        /// </summary>
        private void UpdateSchedulingState()
        {
            foreach (JobDataModel job in children)
            {
                if (0 != job.SchedulingState)
                {
                    this.SchedulingState = 1;
                    return;
                }
            }
            this.SchedulingState = 0;
        }
    }
}
