/*
 * Keeps the job list as a three-level tree built from job-status events: each added job is filed
 * under a running workflow, which is filed under a submission, and the workflow and submission are
 * created the first time their ID is seen. The provider's added and removed callbacks are attached
 * in the constructor and again on activation, and detached on deactivation. Each level is held
 * twice, in an observable collection for UI binding and in a dictionary keyed by ID for lookup.
 * Both are filled together inside the dispatcher callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Windows;

namespace Obratia.Ico.DataModel
{
    /// <summary>
    /// This is the root class of job's list. It contains all job's data models.
    /// </summary>
    class JobListDataModel : DataModelBase
    {
        private ObservableCollection<JobDataModel> jobDataModels;
        private ObservableCollection<RunningWorkflowModel> runningWorkflowModels = new ObservableCollection<RunningWorkflowModel>();
        private ObservableCollection<SubmissionModel> submissionModels = new ObservableCollection<SubmissionModel>();
        /// <summary>
        /// Lookup tables keyed by ID that mirror the observable collections; an entry goes into the
        /// dictionary and its collection in the same step, so an ID found here means the model is
        /// already listed.
        /// </summary>
        private Dictionary<string, JobDataModel> jobDataModelDB = new Dictionary<string, JobDataModel>();
        private Dictionary<string, RunningWorkflowModel> runningWorkflowModelDB = new Dictionary<string, RunningWorkflowModel>();
        private Dictionary<string, SubmissionModel> submissionModelDB = new Dictionary<string, SubmissionModel>();
        /// <summary>
        /// The delegate instances are kept in fields so that the same objects can later be detached
        /// with -= on deactivation.
        /// </summary>
        private JobStatusProvider.JobAdded jobAdded;
        private JobStatusProvider.JobRemoved jobRemoved;
        private JobStatusProvider jobStatusProvider;

        public JobListDataModel(JobStatusProvider jobStatusProvider)
        {
            this.jobStatusProvider = jobStatusProvider;
            jobDataModels = new ObservableCollection<JobDataModel>();
            jobAdded = new JobStatusProvider.JobAdded(OnJobAdded);
            jobRemoved = new JobStatusProvider.JobRemoved(OnJobRemoved);
            this.jobStatusProvider.OnJobAdded += jobAdded;
            this.jobStatusProvider.OnJobRemoved += jobRemoved;
        }

        public ObservableCollection<JobDataModel> JobDataModels
        {
            get { return jobDataModels; }
            set { jobDataModels = value; }
        }

        public ObservableCollection<RunningWorkflowModel> RunningWorkflowModels
        {
            get { return runningWorkflowModels; }
            private set 
            {
                if (runningWorkflowModels != value)
                {
                    runningWorkflowModels = value;
                    SendPropertyChanged("RunningWorkflowModels");
                }
            }
        }

        public ObservableCollection<SubmissionModel> SubmissionModels
        {
            get { return submissionModels; }
            private set
            {
                if (submissionModels != value)
                {
                    submissionModels = value;
                    SendPropertyChanged("SubmissionModels");
                }
            }
        }


        public void OnJobAdded(string jobID, Obratia.Outrun.Properties properties)
        {
            // The work is queued on the dispatcher at ApplicationIdle priority rather than run on
            // the caller's thread, so the bound collections are changed from the dispatcher and
            // only once it is idle.
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new System.Threading.ThreadStart(delegate()
            {
                try
                {
                    Obratia.Outrun.Properties metaExtensionProperties = properties.getProperties("ext-meta");
                    Obratia.Outrun.Properties originProperties = metaExtensionProperties.getProperties("origin");

                    // Missing keys fall back to an empty string, so jobs whose origin lacks these
                    // entries all share one submission and one workflow with an empty ID.
                    string submissionId = originProperties.getString("submission", "");
                    string workflowId = originProperties.getString("workflow", "");

                    if (!submissionModelDB.ContainsKey(submissionId))
                    {
                        SubmissionModel submissionModel = new SubmissionModel(null, submissionId, submissionId);
                        submissionModelDB.Add(submissionId, submissionModel);
                        SubmissionModels.Add(submissionModel);
                    }
                    if (!runningWorkflowModelDB.ContainsKey(workflowId))
                    {
                        // The submission lookup cannot fail here because the block above has just
                        // ensured the entry. A workflow ID seen before reuses the existing model
                        // and keeps the submission it was first created with; for example, two
                        // jobs reporting workflow w1 both attach to the one model.
                        RunningWorkflowModel runningWorkflowModel = new RunningWorkflowModel(workflowId, "", submissionModelDB[submissionId]);
                        runningWorkflowModelDB.Add(workflowId, runningWorkflowModel);
                        RunningWorkflowModels.Add(runningWorkflowModel);
                    }
                    JobDataModel jobDataModel = new JobDataModel(jobID, jobStatusProvider, runningWorkflowModelDB[workflowId]);
                    // Dictionary.Add throws on a job ID that is already present; the catch below
                    // then swallows it, so a repeated job is not listed a second time.
                    jobDataModelDB.Add(jobID, jobDataModel);
                    jobDataModels.Add(jobDataModel);
                    jobDataModel.Activate();
                }
                catch (Exception ex)
                {
                    // Any failure, such as a missing ext-meta or origin section, is only printed
                    // and the job is dropped; a submission or workflow created earlier in the same
                    // call stays listed.
                    Console.WriteLine(ex.StackTrace);
                }
            }));            
        }

        public void OnJobRemoved(string jobID)
        {
        }
        protected override void OnActivated()
        {
            base.OnActivated();

            jobStatusProvider.OnJobAdded += jobAdded;
            jobStatusProvider.OnJobRemoved += jobRemoved;

            State = ModelState.Fetching;
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            jobStatusProvider.OnJobAdded -= jobAdded;
            jobStatusProvider.OnJobRemoved -= jobRemoved;

            State = ModelState.Invalid;
        }
    }
}
