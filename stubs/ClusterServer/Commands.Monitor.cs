// Stands in for the client proxy's control of jobs and monitors, as the GUI's job status monitor
// (004 EnvironmentMonitor) sends it: proxy.node.job.pause/resume/cancel/requeue on a submission
// ("parent-id"), a job ("workflow-id", or the list "workflow-ids") or a task ("workflow-id" and
// "wtid"), proxy.node.monitor.start/stop/remove ("id"), proxy.node.history.remove-workflow,
// proxy.node.submission.recall (the stored submission, as the apphelper stand-in's file form). Each
// command changes the stored state of what it names (the jobs in Store "workflows", each kept in
// the form the status stream carries it; the monitors in Store "monitors"); Program.Serve then
// pushes the change to the status stream's subscribers, as the real proxy does.
using System.Collections.Generic;
using Obratia.Outrun;

namespace ClusterServer
{
    static partial class Program
    {
        // Task and job states as the status stream numbers them (004 DataModel TaskStatus, WorkflowStatus).
        const int TaskQueued = 1, TaskRunning = 4, TaskCancelled = 5, TaskSucceeded = 6, TaskFailed = 7, TaskInvalidPreReqs = 8;
        const int WorkflowRunning = 1, WorkflowFailed = 3;
        // The monitor's running flag as the status stream carries it (004 DataModel MonitorState).
        const string MonitorRunningKey = "running";

        static partial void AddMonitorCommands()
        {
            Commands.Add("proxy.node.job.pause", JobCommand((job, task) => SetScheduling(job, task, 1)));
            Commands.Add("proxy.node.job.resume", JobCommand((job, task) => SetScheduling(job, task, 0)));
            Commands.Add("proxy.node.job.cancel", JobCommand(Cancel));
            Commands.Add("proxy.node.job.requeue", JobCommand(Requeue));
            Commands.Add("proxy.node.history.remove-workflow", RemoveWorkflows);
            Commands.Add("proxy.node.monitor.start", MonitorCommand(true));
            Commands.Add("proxy.node.monitor.stop", MonitorCommand(false));
            Commands.Add("proxy.node.monitor.remove", MonitorCommand(null));
            Commands.Add("proxy.node.submission.recall", Recall);
        }

        // The submission "parent-id" as it was added, encoded as the apphelper stand-in's
        // read.config-file reads a file (the Properties codec, whatever "format" asks).
        static Properties Recall(Session aSession, Properties aArgs)
        {
            string id = aArgs.getString("parent-id", "");
            if (!Items("submissions").ContainsKey(id))
                return Error("no submission " + id);
            System.IO.MemoryStream file = new System.IO.MemoryStream();
            ((Properties)Items("submissions")[id]).encode(file);
            Properties reply = new Properties();
            reply.set("file-content", new PropertyBinary(file.ToArray()));
            return reply;
        }

        /// <summary>
        /// Runs aChange on each task the request names (all tasks of the named jobs, and the jobs,
        /// when it names no task); replies with an error when it names nothing stored.
        /// </summary>
        static Command JobCommand(System.Func<Properties, Properties, bool> aChange)
        {
            return (s, a) =>
            {
                List<string> jobIds = NamedJobs(a);
                if (jobIds.Count == 0)
                    return Error("no stored job for " + a.ToString());
                string wtid = a.getString("wtid", null);
                foreach (string id in jobIds)
                {
                    Properties job = Items("workflows")[id] as Properties;
                    Properties tasks = job.getProperties("tasks") ?? new Properties();
                    if (wtid != null && !tasks.hasProperty(wtid))
                        return Error("no task " + wtid + " in job " + id);
                    foreach (KeyValuePair<string, IProperty> t in tasks.getDict())
                        if (wtid == null || t.Key == wtid)
                            aChange(job, t.Value as Properties);
                    if (wtid == null)
                        aChange(job, null);
                }
                return new Properties();
            };
        }

        // The stored jobs a request names: by "workflow-id", the list "workflow-ids" or the submission "parent-id".
        static List<string> NamedJobs(Properties aArgs)
        {
            List<string> ids = new List<string>();
            Dictionary<string, IProperty> jobs = Items("workflows");
            if (aArgs.hasProperty("workflow-id"))
                ids.Add(aArgs.getString("workflow-id", ""));
            if (aArgs.hasProperty("workflow-ids"))
                foreach (IProperty id in aArgs.getList("workflow-ids"))
                    ids.Add(id.ToString());
            if (aArgs.hasProperty("parent-id"))
                foreach (KeyValuePair<string, IProperty> job in jobs)
                    if (((Properties)job.Value).getString("parent-id", null) == aArgs.getString("parent-id", ""))
                        ids.Add(job.Key);
            ids.RemoveAll(id => !jobs.ContainsKey(id));
            return ids;
        }

        static bool Finished(Properties aTask)
        {
            long status = aTask.getInt("status", 0);
            return status == TaskCancelled || status == TaskSucceeded || status == TaskFailed || status == TaskInvalidPreReqs;
        }

        // Pause (1) or resume (0): a job, or its tasks that have not finished.
        static bool SetScheduling(Properties aJob, Properties aTask, int aState)
        {
            Properties target = aTask ?? aJob;
            if ((aTask != null && Finished(aTask)) || target.getInt("scheduling-state", 0) == aState)
                return false;
            target.set("scheduling-state", aState);
            return true;
        }

        // Stop: an unfinished task ends cancelled, and its job failed, both with their end time.
        static bool Cancel(Properties aJob, Properties aTask)
        {
            if (aTask == null || Finished(aTask))
                return false;
            aTask.set("status", TaskCancelled);
            aTask.set("message", "Cancelled by user");
            aTask.set("end-time", UnixTime());
            aJob.set("status", WorkflowFailed);
            aJob.set("end-time", UnixTime());
            return true;
        }

        // Requeue: a cancelled, failed, running or stuck task goes back in the queue for another
        // attempt, and its job runs again; neither has an end time (0) any more.
        static bool Requeue(Properties aJob, Properties aTask)
        {
            if (aTask == null)
                return false;
            long status = aTask.getInt("status", 0);
            if (status != TaskCancelled && status != TaskFailed && status != TaskRunning && status != TaskInvalidPreReqs)
                return false;
            aTask.set("status", TaskQueued);
            aTask.set("scheduling-state", 0);
            aTask.set("attempt", aTask.getInt("attempt", 0) + 1);
            aTask.set("end-time", 0);
            aJob.set("status", WorkflowRunning);
            aJob.set("end-time", 0);
            return true;
        }

        // Drops the named jobs from the history.
        static Properties RemoveWorkflows(Session aSession, Properties aArgs)
        {
            foreach (string id in NamedJobs(aArgs))
                Items("workflows").Remove(id);
            return new Properties();
        }

        // Start (true), stop (false) or remove (null) the stored monitor "id".
        static Command MonitorCommand(bool? aRunning)
        {
            return (s, a) =>
            {
                string id = a.getString("id", "");
                if (!Items("monitors").ContainsKey(id))
                    return Error("no monitor " + id);
                if (aRunning == null)
                    Items("monitors").Remove(id);
                else
                    ((Properties)Items("monitors")[id]).set(MonitorRunningKey, aRunning.Value);
                return new Properties();
            };
        }
    }
}
