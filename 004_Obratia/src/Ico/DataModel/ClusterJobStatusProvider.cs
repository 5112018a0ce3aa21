/*
 * Turns job-state notifications from a cluster connection into the job events of
 * JobStatusProvider. The first notification for a job ID records that ID and raises job-added with
 * the properties passed in. Each later notification for the same ID calls every handler registered
 * for that job with the connection's current state for it. Nothing here raises job-removed.
 */
using Obratia.Outrun;
using System.Collections.Generic;

namespace Obratia.Ico.DataModel
{
    class ClusterJobStatusProvider : JobStatusProvider
    {
        #region local variables
        private ClusterConnection.StateUpdateItemHandler stateJobUpdated;

        /// <summary>
        /// Job IDs already announced as added; only the keys are read, and each value stored is
        /// true.
        /// </summary>
        private Dictionary<string, bool> jobsRecieved;
        #endregion

        public ClusterJobStatusProvider(ClusterConnection clusterConnection)
            : base()
        {
            jobsRecieved = new Dictionary<string, bool>();

            this.stateJobUpdated = new ClusterConnection.StateUpdateItemHandler(OnStateJobUpdated);
            // The handler delegate is kept in a field as well as being subscribed to the
            // connection's job-update event.
            clusterConnection.OnStateJobUpdated += this.stateJobUpdated;
        }

        public void OnStateJobUpdated(ClusterConnection clusterConnection, string jobID, Obratia.Outrun.Properties aProps)
        {
            if (jobsRecieved.ContainsKey(jobID))
            {
                if (jobUpdatedDelegates.ContainsKey(jobID))
                {
                    List<JobUpdated> updatedDelegateList = jobUpdatedDelegates[jobID];
                    if (updatedDelegateList != null)
                    {
                        foreach (JobUpdated updatedDelegate in updatedDelegateList)
                        {
                            // Handlers receive the state the connection holds for the job in
                            // jobState, not the aProps passed to this call.
                            updatedDelegate(clusterConnection.jobState[jobID]);
                        }
                    }
                }
            }
            else
            {
                // Recording the ID first means any further notification for this job takes the
                // update branch rather than raising job-added again.
                jobsRecieved.Add(jobID, true);
                InvokeJobAdded(jobID, aProps);
            }
        }
    }
}
