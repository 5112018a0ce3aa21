/*
 * Holds one job's record: the task and batch it belongs to, the source file it processes, and
 * status data such as submitter, cluster, timestamps, status message and progress. Every member is
 * a plain get/set property over a backing field, with no validation and no change notification.
 * The constructor sets only the task, batch and source file. The other fields keep their initial
 * values until a caller assigns them.
 */
using System;

namespace Obratia.Ico.DataModel
{
    public class Job
    {
        private Batch batch;

        public Batch Batch
        {
            get { return batch; }
            set { batch = value; }
        }
        private Task task;
        /// <summary>
        /// Assigns through the public properties without checking any argument, so a null task,
        /// batch or source file is stored as given.
        /// </summary>
        public Job(Task task, Batch batch, string sourceFile)
        {
            this.Task = task;
            this.Batch = batch;
            this.SourceFile = sourceFile;
        }

        public string SourceFile
        {
            get { return sourceFile; }
            set { sourceFile = value; }
        }

        #region Public Properties

        public Task Task
        {
            get { return task; }
            set { task = value; }
        }

        #endregion Public Properties

        #region Fields

        private string sourceFile = "";
        /// <summary>
        /// These initial values are what a reader sees until the matching property is assigned.
        /// </summary>
        string id = "1";
        string submitter = "sdfs";
        string cluster = "Production";
        /// <summary>
        /// The three DateTime fields have no initializer, so they hold DateTime.MinValue until set.
        /// </summary>
        DateTime startTime;
        DateTime lastUpdate;
        DateTime completedTime;
        string statusMessage = "Done";
        int progress = 20;

        #endregion Fields

        #region Public Properties

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Submitter
        {
            get { return submitter; }
            set { submitter = value; }
        }

        public string Cluster
        {
            get { return cluster; }
            set { cluster = value; }
        }
        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        public DateTime LastUpdate
        {
            get { return lastUpdate; }
            set { lastUpdate = value; }
        }

        public DateTime CompletedTime
        {
            get { return completedTime; }
            set { completedTime = value; }
        }

        public string StatusMessage
        {
            get { return statusMessage; }
            set { statusMessage = value; }
        }

        /// <summary>
        /// Any int is accepted; nothing here limits the value to a range such as 0 to 100.
        /// </summary>
        public int Progress
        {
            get { return progress; }
            set { progress = value; }
        }

        #endregion Public Properties
    }
}
