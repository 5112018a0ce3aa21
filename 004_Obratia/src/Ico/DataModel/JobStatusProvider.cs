/*
 * Base class for sources of job status. It raises job-added and job-removed events and keeps, for
 * each job ID, a list of handlers to call when that job is updated. Handlers are registered and
 * removed per job ID through the public methods. Subclasses read jobUpdatedDelegates to call them
 * and use the protected Invoke methods to raise the events.
 */
using System.Collections.Generic;
using Obratia.Outrun;
using Obratia.Outrun.Ico.ConfigurationLibrary;
using Obratia.Ico.FileBrowsing;

namespace Obratia.Ico.DataModel
{
    using Properties = Obratia.Outrun.Properties;
    public class JobStatusProvider
    {
        #region Delegates
        public delegate void JobAdded(string jobID, Properties properties);
        public event JobAdded OnJobAdded;

        public delegate void JobRemoved(string jobID);
        public event JobRemoved OnJobRemoved;

        public delegate void JobUpdated(Obratia.Outrun.Properties properties);
        #endregion

        /// <summary>
        /// Maps a job ID to its update handlers. The list for an ID is created on first
        /// registration and kept even after it becomes empty.
        /// </summary>
        protected Dictionary<string, List<JobUpdated>> jobUpdatedDelegates;

        protected JobStatusProvider() 
        {
            jobUpdatedDelegates = new Dictionary<string, List<JobUpdated>>();
        }

        #region Manage handler delegates
        /// <summary>
        /// No check for duplicates: adding the same handler twice for one job makes it run twice
        /// per update.
        /// </summary>
        public void AddJobUpdatedHandler(string jobID, JobUpdated handler)
        {
            if (!jobUpdatedDelegates.ContainsKey(jobID))
            {
                jobUpdatedDelegates.Add(jobID, new List<JobUpdated>());
            }
            jobUpdatedDelegates[jobID].Add(handler);
        }

        /// <summary>
        /// An unknown job ID is ignored. List.Remove takes out only the first matching entry.
        /// </summary>
        public void RemoveJobUpdatedHandler(string jobID, JobUpdated handler)
        {
            if (!jobUpdatedDelegates.ContainsKey(jobID))
            {
                return;
            }

            jobUpdatedDelegates[jobID].Remove(handler);
        }
        #endregion

        protected void InvokeJobAdded(string jobID, Properties properties)
        {
            // With no subscribers the event is null, so nothing is raised.
            if (OnJobAdded != null)
            {
                OnJobAdded(jobID, properties);
            }
        }

        protected void InvokeJobRemoved(string jobID)
        {
            if (OnJobRemoved != null)
            {
                OnJobRemoved(jobID);
            }
        }
    }
}
