// Stands in for what the client proxy, the node and the apphelper ("Episode Assistant") answer to the
// GUI's data layer (004 DataModel: ControlInterfaceManager, AppHelperDataProvider, ClusterDataModel,
// StatusDataSource):
// - the status stream: proxy.node.status.monitors / workflows2 / tasks2 answer from the stored
//   monitors and jobs (Store "monitors", "workflows", in the form the stream carries them, a job
//   with its tasks); a request
//   with "receive-updates" subscribes its connection, and from then on every command (of any
//   connection) that changes a stored job or monitor pushes the change to the subscribers as
//   "status.workflows" / "status.monitors" (see Program.Serve);
// - cluster.workflow.set-priority (a job's "spawn-priority" and its tasks' "priority", a task's
//   "priority", or a monitor's by its submission's ID), cluster.monitor.remove,
//   admin.clean.history / proxy.admin.clean.history (drop the finished jobs), admin.nuke.state (drop
//   all stored state);
// - the apphelper: write.config-file encodes the configuration it is given ({ kind: config }) as the
//   file's content (the Properties binary codec, not the product's XML) and, with a "url", writes that
//   file; read.config-file decodes a file (by "url", local path or file:// URL, with the tokens of
//   resolve.add.directory replaced) or a "file-content" back; plugin.get-info and
//   file-source/iseq-source/monitor-source.get-info answer from the plugin catalogue beside the
//   program (plugins/<plugin id, '/' as '_'>.constraints: the option constraints in the constraint
//   text form; .xml: the gui XML the inspector lays its options out from, none for the file and
//   image sequence sources, whose inspector is their file list), and refuse a plugin not in it;
//   help.get.monitor-source / help.get.destination-task give the monitor source or the Desktop
//   deployment task for a folder ("url/path"); help.analyze-file reports what can be read without a
//   media engine (no tracks), and refuses a missing file;
//   bonjour.start-search is taken and proxy.status.bonjour reports no service (no mDNS here: none
//   is ever found).
using System;
using System.Collections.Generic;
using System.IO;
using Obratia.Outrun;

namespace ClusterServer
{
    static partial class Program
    {
        // Job states the stream carries (004 DataModel WorkflowStatus): Idle, Running, Succeeded, Failed.
        static readonly int[] FinishedWorkflowStates = { 0, 2, 3 };

        static partial void AddDataModelCommands()
        {
            Commands.Add("proxy.node.status.monitors", (s, a) => Status(s, a, "monitors"));
            Commands.Add("proxy.node.status.workflows2", (s, a) => Status(s, a, "workflows"));
            Commands.Add("proxy.node.status.tasks2", (s, a) => Status(s, a, "workflows"));
            Commands.Add("cluster.workflow.set-priority", SetPriority);
            Commands.Add("cluster.monitor.remove", (s, a) => Items("monitors").Remove(a.getString("state-id", "")) ? new Properties() : Error("no monitor " + a.getString("state-id", "")));
            Commands.Add("admin.clean.history", CleanHistory);
            Commands.Add("proxy.admin.clean.history", CleanHistory);
            Commands.Add("admin.nuke.state", (s, a) => { Store.Clear(); return new Properties(); });
            Commands.Add("write.config-file", WriteConfigFile);
            Commands.Add("read.config-file", ReadConfigFile);
            Commands.Add("resolve.add.directory", (s, a) => { Items("resolve")[a.getString("token", "")] = new PropertyString(a.getString("path", "")); return new Properties(); });
            Commands.Add("plugin.get-info", (s, a) => PluginInfo(a.getString("plugin-id", "")));
            Commands.Add("file-source.get-info", (s, a) => PluginInfo("file-source"));
            Commands.Add("iseq-source.get-info", (s, a) => PluginInfo("iseq-source"));
            Commands.Add("monitor-source.get-info", (s, a) => PluginInfo("monitor-source"));
            Commands.Add("help.get.monitor-source", (s, a) => new Properties("monitor-source=properties[manager-configuration=properties[url=string[" + Uri.EscapeDataString(a.getString("url/path", "")) + "]]]"));
            Commands.Add("help.get.destination-task", (s, a) => new Properties("task=properties[plugin-id=string[task/regular/upload/1.0];configuration=properties[dest-dir-url=string[" + Uri.EscapeDataString(a.getString("url/path", "")) + "]]]"));
            Commands.Add("help.analyze-file", AnalyzeFile);
            Commands.Add("bonjour.start-search", (s, a) => new Properties());
            Commands.Add("proxy.status.bonjour", (s, a) => { Properties r = new Properties(); r.set("services", new Properties()); return r; });
        }

        // The stored monitors or jobs: "workflow-ids" picks jobs, "only-running" / "only-finished" filter
        // them by state. A job goes whole, its task states with it (tasks2 too: a job first met
        // there comes with its submission).
        static Properties Status(Session aSession, Properties aArgs, string aCollection)
        {
            if (aArgs.getBoolean("receive-updates", false))
                aSession.ReceivesStatus = true;
            List<IProperty> ids = aArgs.getList("workflow-ids");
            List<string> wanted = null;
            if (ids != null)
                wanted = ids.ConvertAll(i => i.ToString());
            Properties items = new Properties();
            foreach (KeyValuePair<string, IProperty> item in Items(aCollection))
            {
                Properties value = item.Value as Properties;
                if (value == null || (wanted != null && !wanted.Contains(item.Key)))
                    continue;
                bool finished = Array.IndexOf(FinishedWorkflowStates, (int)value.getInt("status", 0)) >= 0;
                if ((aArgs.getBoolean("only-running", false) && finished) || (aArgs.getBoolean("only-finished", false) && !finished))
                    continue;
                items.set(item.Key, value.DeepClone());
            }
            Properties reply = new Properties();
            reply.set(aCollection, items);
            return reply;
        }

        static Properties SetPriority(Session aSession, Properties aArgs)
        {
            string id = aArgs.getString("state-id", "");
            long priority = aArgs.getInt("priority", 0);
            foreach (KeyValuePair<string, IProperty> item in Items("workflows"))
            {
                Properties job = (Properties)item.Value;
                Properties tasks = job.getProperties("tasks") ?? new Properties();
                if (item.Key == id)
                {
                    job.set("spawn-priority", priority);
                    foreach (IProperty task in tasks.getDict().Values)
                        ((Properties)task).set("priority", priority);
                    return new Properties();
                }
                if (tasks.hasProperty(id))
                {
                    tasks.getProperties(id).set("priority", priority);
                    return new Properties();
                }
            }
            foreach (Properties monitor in Items("monitors").Values)
            {
                if (monitor.getString("workflow-id", "") == id)
                {
                    monitor.set("priority", priority);
                    return new Properties();
                }
            }
            return Error("no workflow, task or monitor " + id);
        }

        static Properties CleanHistory(Session aSession, Properties aArgs)
        {
            List<string> finished = new List<string>();
            foreach (KeyValuePair<string, IProperty> item in Items("workflows"))
                if (Array.IndexOf(FinishedWorkflowStates, (int)((Properties)item.Value).getInt("status", 0)) >= 0)
                    finished.Add(item.Key);
            foreach (string id in finished)
                Items("workflows").Remove(id);
            return new Properties();
        }

        // The file a "url" names: a local path or a file:// URL, with the resolve tokens replaced.
        static string LocalPath(string aUrl)
        {
            foreach (KeyValuePair<string, IProperty> token in Items("resolve"))
                aUrl = aUrl.Replace(token.Key, ((PropertyString)token.Value).Value);
            Uri uri;
            if (Uri.TryCreate(aUrl, UriKind.Absolute, out uri) && uri.IsFile)
                return uri.LocalPath;
            return aUrl;
        }

        static Properties WriteConfigFile(Session aSession, Properties aArgs)
        {
            Properties content = new Properties();
            foreach (KeyValuePair<string, IProperty> entry in aArgs.getDict())
                if (entry.Key != "format" && entry.Key != "url")
                    content.set(entry.Key, entry.Value);
            if (content.getDict().Count == 0)
                return Error("no configuration given");
            MemoryStream file = new MemoryStream();
            content.encode(file);
            byte[] bytes = file.ToArray();
            if (aArgs.hasProperty("url"))
                File.WriteAllBytes(LocalPath(aArgs.getString("url", "")), bytes);
            Properties reply = new Properties();
            reply.set("file-content", new PropertyBinary(bytes));
            return reply;
        }

        static Properties ReadConfigFile(Session aSession, Properties aArgs)
        {
            byte[] bytes;
            if (aArgs.hasProperty("file-content"))
                bytes = ((PropertyBinary)aArgs.getProperty("file-content")).Value;
            else
            {
                string path = LocalPath(aArgs.getString("url", ""));
                if (!File.Exists(path))
                    return Error("no such file: " + path);
                bytes = File.ReadAllBytes(path);
            }
            Properties content = new Properties();
            try
            {
                content.decode(new MemoryStream(bytes));
            }
            catch (Exception e)
            {
                return Error("not a configuration file: " + e.Message);
            }
            return content;
        }

        // A plugin's info from the catalogue: its gui XML (the text), its option constraints, no defaults.
        static Properties PluginInfo(string aPlugin)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins", aPlugin.Replace('/', '_'));
            if (!File.Exists(path + ".constraints"))
                return Error("unknown plugin " + aPlugin);
            Properties info = new Properties();
            info.set("gui-xml", File.Exists(path + ".xml") ? File.ReadAllText(path + ".xml") : "");
            Properties reply = new Properties();
            reply.set("info", info);
            reply.set("configuration-constraints", new PropertyConstraint(File.ReadAllText(path + ".constraints").Trim()));
            reply.set("default-configuration", new Properties());
            return reply;
        }

        static Properties AnalyzeFile(Session aSession, Properties aArgs)
        {
            string path = LocalPath(aArgs.getString("url", ""));
            if (!File.Exists(path))
                return Error("no such file: " + path);
            Properties info = new Properties();
            info.set("tracks", new PropertyList());
            Properties reply = new Properties();
            reply.set("info", info);
            return reply;
        }
    }
}
