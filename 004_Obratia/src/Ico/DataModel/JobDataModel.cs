/*
 * Keeps one job row in step with the job status provider. The constructor stores the job ID,
 * provider and workflow and starts the row with a running marker. OnActivated subscribes to
 * updates for that ID and registers the row with the workflow, and OnDeactivated undoes both. Each
 * update copies the properties it carries into fields and raises a change notification only for
 * values that differ. Progress is the exception: it notifies on every update that carries it.
 */
using System;
using Obratia.Outrun;

namespace Obratia.Ico.DataModel
{
    /// <summary>
    /// Row of one job in JobListDataModel's list: follows the job's updates from its JobStatusProvider
    /// ("progress" in percent, "priority", "scheduling-state", "input-file") and
    /// reports to its RunningWorkflowModel while active.
    /// </summary>
    public class JobDataModel : DataModelBase
    {
        private readonly JobStatusProvider jobStatusProvider;
        private readonly RunningWorkflowModel workflow;
        /// <summary>
        /// Built once in the constructor so the same delegate is passed to AddJobUpdatedHandler and
        /// RemoveJobUpdatedHandler.
        /// </summary>
        private readonly JobStatusProvider.JobUpdated jobUpdated;
        private double progress;
        private object progressObject;
        private long priority;
        private long schedulingState;
        private string inputFile = string.Empty;

        public JobDataModel(string jobID, JobStatusProvider jobStatusProvider, RunningWorkflowModel workflow)
        {
            ID = jobID;
            this.jobStatusProvider = jobStatusProvider;
            this.workflow = workflow;
            jobUpdated = new JobStatusProvider.JobUpdated(OnJobUpdated);
            // Every job starts with the running marker, and OnJobUpdated only ever replaces it
            // with the success marker.
            progressObject = new ProgressObjectRunning(this);
        }

        public string ID { get; private set; }

        public double Progress
        {
            get { return progress; }
        }

        public object ProgressObject
        {
            get { return progressObject; }
        }

        public long Priority
        {
            get { return priority; }
        }

        public long SchedulingState
        {
            get { return schedulingState; }
        }

        public string InputFile
        {
            get { return inputFile; }
        }

        public string SubmitterClient { get; set; }

        protected override void OnActivated()
        {
            base.OnActivated();
            jobStatusProvider.AddJobUpdatedHandler(ID, jobUpdated);
            workflow.RegisterChild(this);
        }

        protected override void OnDeactivated()
        {
            // Unsubscribes and unregisters before the base deactivation, the reverse of
            // OnActivated's order.
            jobStatusProvider.RemoveJobUpdatedHandler(ID, jobUpdated);
            workflow.UnregisterChild(this);
            base.OnDeactivated();
        }

        private void OnJobUpdated(Obratia.Outrun.Properties properties)
        {
            // Keys absent from an update leave the stored value unchanged, so a partial update
            // only touches what it carries.
            if (properties.hasProperty("priority") && priority != properties.getInt("priority", 0))
            {
                priority = properties.getInt("priority", 0);
                SendPropertyChanged("Priority");
            }
            if (properties.hasProperty("scheduling-state") && schedulingState != properties.getInt("scheduling-state", 0))
            {
                schedulingState = properties.getInt("scheduling-state", 0);
                SendPropertyChanged("SchedulingState");
            }
            if (properties.hasProperty("input-file") && inputFile != properties.getString("input-file", string.Empty))
            {
                inputFile = properties.getString("input-file", string.Empty);
                SendPropertyChanged("InputFile");
            }
            if (properties.hasProperty("progress"))
            {
                // Progress is capped at 100, so a reported 120 is stored as 100. At 100 the marker
                // switches to success once and is never switched back, while Progress itself is
                // announced on every update that has the key.
                progress = Math.Min(100, properties.getDouble("progress", 0));
                if (progress >= 100 && !(progressObject is ProgressObjectSuccess))
                {
                    progressObject = new ProgressObjectSuccess(this);
                    SendPropertyChanged("ProgressObject");
                }
                SendPropertyChanged("Progress");
            }
        }
    }
}
