// Stands in for what the apphelper ("Episode Assistant") and the cluster do with the commands of the
// GUI's workflow editor (004 Editor/NodeHelper, Preview): building a workflow task by task
// (workflow.add.encoder-task, workflow.add.destination-task, workflow.add.mbr-task), putting it and
// its source into a submission (submission.set.workflow, submission.set.file-source|iseq-source|
// monitor-source), taking a submission apart again (submission.get.*, workflow.get.*), finalizing it
// (submission.finalize: an id, the shares its sources need, and the licence requirements of its
// encoder tasks), answering the cluster's licence query (cluster.license.query: as a licence check
// stand-in it finds every required licence missing, whatever the node holds), taking a submission (cluster.submission.add: kept in Store "submissions", one job per
// source file in Store "workflows" in the form the status stream carries it, so the job commands of
// Commands.Monitor.cs reach it; a monitor source becomes a monitor in Store "monitors") and the shares the node grants it (ioserver.add-id-shares).
//
// A workflow is { tasks: [ task... ], configuration, capabilities }; each task is the task the GUI
// gave ({ plugin-id, name, configuration }) with its "wtid" and, for a destination, "connected-from"
// (the wtid of the encoder it hangs under). A submission is { name, workflow, <kind>-source }.
using System;
using System.Collections.Generic;
using Obratia.Outrun;

namespace ClusterServer
{
    static partial class Program
    {
        static readonly string[] SourceKinds = { "file-source", "iseq-source", "monitor-source" };
        static int lastWtid;
        // Submission and job IDs are "WOFL<n>", task IDs <n>; n counts on from the process id times a
        // million, so stand-ins running at the same time on one machine give out different IDs.
        static long lastId = System.Diagnostics.Process.GetCurrentProcess().Id * 1000000L;

        static partial void AddEditorCommands()
        {
            Commands.Add("workflow.add.encoder-task", (s, a) => AddTask(a, null));
            Commands.Add("workflow.add.destination-task", (s, a) => AddTask(a, a.getString("connect-from", null)));
            Commands.Add("workflow.add.mbr-task", AddMbrTask);
            Commands.Add("workflow.get.encoder-tasks", (s, a) => GetTasks(a, false));
            Commands.Add("workflow.get.destination-tasks", (s, a) => GetTasks(a, true));
            Commands.Add("submission.set.workflow", SetWorkflow);
            foreach (string kind in SourceKinds)
            {
                string sourceKind = kind;
                Commands.Add("submission.set." + sourceKind, (s, a) => SetSource(a, sourceKind));
                Commands.Add("submission.get." + sourceKind, (s, a) => GetSource(a, sourceKind));
            }
            Commands.Add("submission.get.workflow", GetWorkflow);
            Commands.Add("submission.finalize", Finalize);
            Commands.Add("cluster.license.query", LicenseQuery);
            Commands.Add("cluster.submission.add", AddSubmission);
            Commands.Add("ioserver.add-id-shares", AddIdShares);
        }

        // A copy of the workflow the request carries, or an empty one.
        static Properties WorkflowOf(Properties aArgs)
        {
            Properties workflow = aArgs.getProperties("workflow");
            workflow = workflow == null ? new Properties() : workflow.DeepClone();
            if (workflow.getList("tasks") == null)
                workflow.set("tasks", new PropertyList());
            return workflow;
        }

        static Properties AddTask(Properties aArgs, string aConnectFrom)
        {
            Properties task = aArgs.getProperties("task");
            if (task == null || !task.hasProperty("plugin-id"))
                return Error("no task with a plugin-id given");
            Properties workflow = WorkflowOf(aArgs);
            List<IProperty> tasks = workflow.getList("tasks");
            if (aConnectFrom != null && !tasks.Exists(t => ((Properties)t).getString("wtid", null) == aConnectFrom))
                return Error("no task " + aConnectFrom + " in the workflow");

            task = task.DeepClone();
            string wtid = task.getString("plugin-id", "") + "#" + task.getString("name", "task") + "-" + (++lastWtid);
            task.set("wtid", wtid);
            if (aConnectFrom != null)
                task.set("connected-from", aConnectFrom);
            tasks.Add(task);

            Properties reply = new Properties();
            reply.set("workflow", workflow);
            reply.set("wtid", wtid);
            return reply;
        }

        // The MBR packaging task, fed by the destination "destination-task-id" names.
        static Properties AddMbrTask(Session aSession, Properties aArgs)
        {
            Properties properties = aArgs.getProperties("properties");
            if (properties == null)
                return Error("no mbr properties given");
            Properties workflow = WorkflowOf(aArgs);
            Properties task = new Properties();
            task.set("plugin-id", "task/regular/mbr/1.0");
            task.set("name", properties.getString("package-name", "MBR"));
            task.set("configuration", properties.DeepClone());
            task.set("wtid", "task/regular/mbr/1.0#mbr-" + (++lastWtid));
            task.set("connected-from", properties.getString("destination-task-id", ""));
            workflow.getList("tasks").Add(task);
            Properties reply = new Properties();
            reply.set("workflow", workflow);
            return reply;
        }

        // The task as the GUI gave it, without what the workflow added.
        static Properties PlainTask(Properties aTask)
        {
            Properties task = aTask.DeepClone();
            task.remove("wtid");
            task.remove("connected-from");
            task.remove("license-requirements");
            return task;
        }

        // Encoder tasks (those no task feeds) with their wtid, or destination tasks with the wtid
        // of the task feeding them.
        static Properties GetTasks(Properties aArgs, bool aDestinations)
        {
            Properties workflow = aArgs.getProperties("workflow");
            if (workflow == null)
                return Error("no workflow given");
            List<IProperty> found = new List<IProperty>();
            foreach (Properties task in workflow.getList("tasks") ?? new List<IProperty>())
            {
                if (task.hasProperty("connected-from") != aDestinations || task.getString("plugin-id", "").Contains("task/regular/mbr"))
                    continue;
                Properties entry = new Properties();
                if (aDestinations)
                    entry.set("connected-from", task.getString("connected-from", ""));
                else
                    entry.set("wtid", task.getString("wtid", ""));
                entry.set("task", PlainTask(task));
                found.Add(entry);
            }
            Properties reply = new Properties();
            reply.set("tasks", new PropertyList(found));
            return reply;
        }

        static Properties SetWorkflow(Session aSession, Properties aArgs)
        {
            Properties submission = aArgs.getProperties("submission");
            Properties workflow = aArgs.getProperties("workflow");
            if (submission == null || workflow == null)
                return Error("submission and workflow are needed");
            submission = submission.DeepClone();
            submission.set("workflow", workflow.DeepClone());
            Properties reply = new Properties();
            reply.set("submission", submission);
            return reply;
        }

        static Properties SetSource(Properties aArgs, string aKind)
        {
            Properties submission = aArgs.getProperties("submission");
            Properties source = aArgs.getProperties(aKind);
            if (submission == null || source == null)
                return Error("submission and " + aKind + " are needed");
            submission = submission.DeepClone();
            foreach (string kind in SourceKinds)
                submission.remove(kind);
            submission.set(aKind, source.DeepClone());
            Properties reply = new Properties();
            reply.set("submission", submission);
            return reply;
        }

        // The submission section of a request: either the section itself or a packet holding it.
        static Properties SubmissionOf(Properties aArgs)
        {
            Properties submission = aArgs.getProperties("submission");
            if (submission != null && submission.hasProperty("submission"))
                submission = submission.getProperties("submission");
            return submission;
        }

        static Properties GetSource(Properties aArgs, string aKind)
        {
            Properties submission = SubmissionOf(aArgs);
            if (submission == null || !submission.hasProperty(aKind))
                return Error("the submission has no " + aKind);
            Properties reply = new Properties();
            reply.set(aKind, submission.getProperties(aKind).DeepClone());
            return reply;
        }

        static Properties GetWorkflow(Session aSession, Properties aArgs)
        {
            Properties submission = SubmissionOf(aArgs);
            if (submission == null || !submission.hasProperty("workflow"))
                return Error("the submission has no workflow");
            Properties reply = new Properties();
            reply.set("workflow", submission.getProperties("workflow").DeepClone());
            reply.set("name", submission.getString("name", ""));
            return reply;
        }

        // The URLs of the source's files (or the folder a monitor watches).
        static List<string> SourceUrls(Properties aSubmission)
        {
            List<string> urls = new List<string>();
            Properties source;
            if ((source = aSubmission.getProperties("file-source")) != null)
                foreach (Properties file in source.getList("files") ?? new List<IProperty>())
                    urls.Add(file.getString("url", ""));
            if ((source = aSubmission.getProperties("iseq-source")) != null)
                foreach (Properties sequence in source.getList("sequences") ?? new List<IProperty>())
                    urls.Add(sequence.getString("url", ""));
            if ((source = aSubmission.getProperties("monitor-source")) != null && source.getProperties("manager-configuration") != null)
                urls.Add(source.getProperties("manager-configuration").getString("url", ""));
            urls.RemoveAll(string.IsNullOrEmpty);
            return urls;
        }

        // Gives the packet an id and the shares its sources need, and each encoder task that does
        // not run in demo mode the licence it needs: one of the product licences.
        static Properties Finalize(Session aSession, Properties aArgs)
        {
            Properties packet = aArgs.DeepClone();
            Properties submission = packet.getProperties("submission");
            if (submission == null || submission.getProperties("workflow") == null)
                return Error("the submission has no workflow");
            if (SourceUrls(submission).Count == 0 && submission.getProperties("monitor-source") == null)
                return Error("the submission has no source files");

            foreach (Properties task in submission.getProperties("workflow").getList("tasks") ?? new List<IProperty>())
            {
                ConstraintDb requirements = Requirements(task);
                if (requirements != null)
                    task.set("license-requirements", new PropertyConstraint(requirements));
            }

            List<IProperty> shares = new List<IProperty>();
            foreach (string url in SourceUrls(submission))
                shares.Add(new PropertyString(url));
            packet.set("id", "WOFL" + (++lastId));
            packet.set("shares", new PropertyList(shares));
            return packet;
        }

        // The licence an encoder task that does not run in demo mode needs (one of the product
        // licences), or null.
        static ConstraintDb Requirements(Properties aTask)
        {
            Properties configuration = aTask.getProperties("configuration");
            bool demo = configuration != null && configuration.getInt("demo", 0) != 0;
            if (!aTask.getString("plugin-id", "").Contains("encoder") || demo)
                return null;
            ConstraintDb requirements = new ConstraintDb();
            requirements.Add(aTask.getString("name", aTask.getString("plugin-id", "")), new ConstraintEnumString("Episode"));
            return requirements;
        }

        // Each required licence of the query is missing (a licence check stand-in refuses); the
        // node can run the workflow "later" when nothing is required.
        static Properties LicenseQuery(Session aSession, Properties aArgs)
        {
            ConstraintDb query = aArgs.getConstraint("query") as ConstraintDb;
            if (query == null)
                return Error("no licence query given");
            List<IProperty> summaries = new List<IProperty>();
            Properties details = new Properties();
            foreach (KeyValuePair<string, KeyValuePair<Constraint, bool>> requirement in query.getConstraintMap())
            {
                if (requirement.Value.Value)
                    AddNeededLicences(requirement.Value.Key, summaries, details, requirement.Key);
            }
            Properties later = new Properties();
            later.set("able", summaries.Count == 0);
            if (summaries.Count > 0)
            {
                later.set("license-summaries", new PropertyList(summaries));
                later.set("license-details", details);
            }
            Properties node = new Properties();
            node.set("later", later);
            Properties results = new Properties();
            results.set(NodeId(), node);
            Properties reply = new Properties();
            reply.set("results", results);
            return reply;
        }

        // The licences that would meet a requirement, as "[a, b]" in the summaries and as a list
        // under the requirement's name in the details.
        static void AddNeededLicences(Constraint aLicences, List<IProperty> aSummaries, Properties aDetails, string aName)
        {
            System.Text.StringBuilder encoded = new System.Text.StringBuilder();
            aLicences.encode(encoded);
            List<IProperty> licences = new List<IProperty>();
            foreach (string licence in encoded.ToString().Split('|'))
                licences.Add(new PropertyString(Uri.UnescapeDataString(licence)));
            aSummaries.Add(new PropertyString("[" + string.Join(", ", licences.ConvertAll(l => l.ToString()).ToArray()) + "]"));
            aDetails.set(aName, new PropertyList(licences));
        }

        static string NodeId()
        {
            return Environment.MachineName.ToLower() + "-" + System.Diagnostics.Process.GetCurrentProcess().Id;
        }

        // Now, in seconds since 1970-01-01 UTC, as the status stream carries times.
        static int UnixTime()
        {
            return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        // Keeps the submission and queues one job per source file: each task of the workflow
        // becomes a queued task of the job. A submission whose licences the node lacks is refused
        // unless it is a demo.
        static Properties AddSubmission(Session aSession, Properties aArgs)
        {
            Properties submission = aArgs.getProperties("submission");
            if (submission == null || submission.getProperties("workflow") == null)
                return Error("the submission has no workflow");
            string id = aArgs.getString("id", null);
            if (id == null)
                return Error("the submission is not finalized");

            foreach (Properties task in submission.getProperties("workflow").getList("tasks") ?? new List<IProperty>())
            {
                ConstraintDb requirements = Requirements(task);
                if (requirements == null)
                    continue;
                Properties query = new Properties();
                query.set("query", new PropertyConstraint(requirements));
                if (!LicenseQuery(aSession, query).getProperties("results").getProperties(NodeId()).getProperties("later").getBoolean("able", false))
                    return Error("the cluster holds no licence for " + task.getString("name", ""));
            }

            Items("submissions")[id] = aArgs.DeepClone();
            Properties reply = new Properties();
            reply.set("id", id);
            reply.set("submission-state-id", id);
            Properties monitorSource = submission.getProperties("monitor-source");
            if (monitorSource != null)
            {
                // A monitor source becomes a running monitor (it queues no job here: nothing
                // watches its folder).
                Properties monitor = new Properties();
                monitor.set("workflow-id", id);
                monitor.set("name", submission.getString("name", ""));
                monitor.set("submission-name", submission.getString("name", ""));
                monitor.set("url", SourceUrls(submission).Count > 0 ? SourceUrls(submission)[0] : "file:///");
                monitor.set("submission-time", UnixTime());
                monitor.set(MonitorRunningKey, true);
                Items("monitors")[Guid.NewGuid().ToString()] = monitor;
                return reply;
            }
            List<string> urls = SourceUrls(submission);
            if (urls.Count == 0)
                urls.Add("");
            foreach (string url in urls)
            {
                Properties tasks = new Properties();
                foreach (Properties task in submission.getProperties("workflow").getList("tasks") ?? new List<IProperty>())
                {
                    Properties state = new Properties();
                    state.set("name", task.getString("name", ""));
                    state.set("type-name", task.getString("plugin-id", ""));
                    state.set("status", TaskQueued);
                    tasks.set((++lastId).ToString(), state);
                }
                Properties job = new Properties();
                job.set("parent-id", id);
                // The editor names a submission after its workflow.
                job.set("workflow-name", submission.getString("name", ""));
                job.set("submission-name", submission.getString("name", ""));
                job.set("submission-time", UnixTime());
                job.set("submission-client", aArgs.getString("client-id", ""));
                job.set("spawn-value", url);
                job.set("spawn-time", UnixTime());
                job.set("spawn-priority", (submission.getProperties("workflow").getProperties("configuration") ?? new Properties()).getInt("priority", 0));
                job.set("status", WorkflowRunning);
                job.set("tasks", tasks);
                Items("workflows")["WOFL" + (++lastId)] = job;
            }
            return reply;
        }

        static Properties AddIdShares(Session aSession, Properties aArgs)
        {
            if (!aArgs.hasProperty("id") || aArgs.getList("shares") == null)
                return Error("id and shares are needed");
            return new Properties();
        }
    }
}
