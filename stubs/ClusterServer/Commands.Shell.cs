// Stands in for what the node and the client proxy do with the commands of the GUI's preferences
// and cluster window (004 PreferencesWindow, ClusterBrowserViewModel through ControlInterfaceManager
// and ClientProxyDataProvider): the node's information (admin.get-info) and its settings, the
// node's and the proxy's configuration values (named storages, cache time), the proxy's cache
// folder, and the node's cluster membership. A workgroup this node creates is its own; joining by
// address asks the node at that address ("host[:port]", port 40410 by default) for its information
// over the cluster protocol, so two of these servers form a cluster.
using System;
using System.Collections.Generic;
using System.IO;
using Obratia.Outrun;

namespace ClusterServer
{
    static partial class Program
    {
        // What admin.get-info answers under "info"; the set commands below change it.
        static Properties nodeInfo;

        // Configuration values by their full reference, e.g. "node{storages}{name}" (node) and
        // "storages{name}" (proxy).
        static readonly Dictionary<string, IProperty> nodeConfiguration = new Dictionary<string, IProperty>();
        static readonly Dictionary<string, IProperty> proxyConfiguration = new Dictionary<string, IProperty>();

        static partial void AddShellCommands()
        {
            Commands.Add("admin.get-info", (s, a) => { Properties r = new Properties(); r.set("info", NodeInfo); return r; });
            Commands.Add("admin.set.jobs-scheduling-policy", SetInfo("policy", "scheduling-policy"));
            Commands.Add("admin.set.history-keep-time", SetInfo("time", "history-keep-time"));
            Commands.Add("admin.set.jobs-OS-sched-prio", SetInfo("prio", "jobs-OS-sched-prio"));
            Commands.Add("admin.set.jobs.only-this-machine", SetInfo("only", "jobs-only-this-machine"));
            Commands.Add("admin.set.cluster-run-jobs-if-master", SetInfo("run", "run-jobs-if-master"));
            Commands.Add("admin.set.private.publish-mdns", SetInfo("publish", "publish-private"));
            Commands.Add("admin.set.num-configured-jobs", SetNumberOfJobs);
            Commands.Add("admin.get.configuration-value", (s, a) => GetConfiguration(nodeConfiguration, a));
            Commands.Add("admin.set.configuration-value", (s, a) => SetConfiguration(nodeConfiguration, a, true));
            Commands.Add("admin.erase.configuration-value", (s, a) => EraseConfiguration(nodeConfiguration, a));
            Commands.Add("proxy.admin.set.configuration-value", (s, a) => SetConfiguration(proxyConfiguration, a, false));
            Commands.Add("proxy.admin.erase.configuration-value", (s, a) => EraseConfiguration(proxyConfiguration, a));
            Commands.Add("proxy.admin.cache.set", SetCachePath);
            Commands.Add("admin.clear.resources", ClearCache);
            Commands.Add("admin.join-cluster", JoinCluster);
            Commands.Add("admin.private-node", (s, a) => { MakePrivate(); return new Properties(); });
            Commands.Add("proxy.node.info.cluster", ClusterInfo);
        }

        static Properties NodeInfo
        {
            get
            {
                if (nodeInfo == null)
                {
                    // A new node: private, one job per processor, its cache in the temp folder.
                    nodeInfo = new Properties();
                    nodeInfo.set("id", Environment.MachineName.ToLower() + "-" + System.Diagnostics.Process.GetCurrentProcess().Id);
                    nodeInfo.set("private", true);
                    nodeInfo.set("backup", false);
                    nodeInfo.set("num-allowed-jobs", Environment.ProcessorCount);
                    nodeInfo.set("num-recommended-jobs", Math.Max(1, Environment.ProcessorCount / 2));
                    nodeInfo.set("num-jobs", Math.Max(1, Environment.ProcessorCount / 2));
                    nodeInfo.set("resource-base-path", DefaultCachePath);
                }
                return nodeInfo;
            }
        }

        static string DefaultCachePath
        {
            get { return Path.Combine(Path.GetTempPath(), "EpisodeCache"); }
        }

        // Copies the argument aField into the node information as aKey.
        static Command SetInfo(string aField, string aKey)
        {
            return (s, a) =>
            {
                IProperty value = a.getProperty(aField);
                if (value == null)
                    return Error("missing " + aField);
                NodeInfo.set(aKey, value);
                return new Properties();
            };
        }

        static Properties SetNumberOfJobs(Session aSession, Properties aArgs)
        {
            long num = aArgs.getInt("num", 0);
            long allowed = NodeInfo.getInt("num-allowed-jobs", 1);
            if (num < 1 || num > allowed)
                return Error("the number of jobs must be 1 to " + allowed);
            NodeInfo.set("num-jobs", num);
            return new Properties();
        }

        // Every entry below "property-ref" (one level of {} deeper), as "configuration" { ref { name: value } }.
        static Properties GetConfiguration(Dictionary<string, IProperty> aConfiguration, Properties aArgs)
        {
            string reference = aArgs.getString("property-ref", "");
            Properties children = new Properties();
            foreach (KeyValuePair<string, IProperty> entry in aConfiguration)
            {
                if (entry.Key.StartsWith(reference + "{") && entry.Key.EndsWith("}") && entry.Key.IndexOf('{', reference.Length + 1) < 0)
                    children.set(entry.Key.Substring(reference.Length + 1, entry.Key.Length - reference.Length - 2), entry.Value);
            }
            Properties configuration = new Properties();
            configuration.set(reference, children);
            Properties reply = new Properties();
            reply.set("configuration", configuration);
            return reply;
        }

        // Keeps each argument under its reference; a node value "node{key}" is also the node
        // information's key.
        static Properties SetConfiguration(Dictionary<string, IProperty> aConfiguration, Properties aArgs, bool aNode)
        {
            foreach (KeyValuePair<string, IProperty> entry in aArgs.getDict())
            {
                aConfiguration[entry.Key] = entry.Value;
                if (aNode && entry.Key.StartsWith("node{") && entry.Key.EndsWith("}") && entry.Key.IndexOf('{', 5) < 0)
                    NodeInfo.set(entry.Key.Substring(5, entry.Key.Length - 6), entry.Value);
            }
            return new Properties();
        }

        static Properties EraseConfiguration(Dictionary<string, IProperty> aConfiguration, Properties aArgs)
        {
            string reference = aArgs.getString("property-ref", "");
            return aConfiguration.Remove(reference) ? new Properties() : Error(reference + " is not set");
        }

        // An empty path asks for the default folder; the folder is made when missing.
        static Properties SetCachePath(Session aSession, Properties aArgs)
        {
            string path = aArgs.getString("base-path", "");
            if (path.Length == 0)
                path = DefaultCachePath;
            Directory.CreateDirectory(path);
            NodeInfo.set("resource-base-path", path);
            return new Properties();
        }

        static Properties ClearCache(Session aSession, Properties aArgs)
        {
            DirectoryInfo cache = new DirectoryInfo(NodeInfo.getString("resource-base-path", DefaultCachePath));
            if (cache.Exists)
            {
                foreach (FileSystemInfo item in cache.GetFileSystemInfos())
                {
                    if (item is DirectoryInfo)
                        ((DirectoryInfo)item).Delete(true);
                    else
                        item.Delete();
                }
            }
            return new Properties();
        }

        // "host" given: join the cluster of the node there. Otherwise "backup" true creates the
        // workgroup "name" with this node as its master; a workgroup is found by name only when it
        // is this node's own.
        static Properties JoinCluster(Session aSession, Properties aArgs)
        {
            string host = aArgs.getString("host", "");
            string name = aArgs.getString("name", "");
            bool backup = aArgs.getBoolean("backup", false);
            if (host.Length > 0)
            {
                Properties cluster = ClusterAt(host);
                if (cluster.hasProperty("error"))
                    return cluster;
                if (cluster.getBoolean("private", true))
                    return Error("the node at " + host + " is private");
                name = cluster.getString("cluster-name", "");
                backup = false;
                NodeInfo.set("cluster-host", host);
            }
            else if (name.Length == 0)
            {
                return Error("no cluster name");
            }
            else if (!backup && name != NodeInfo.getString("cluster-name", ""))
            {
                return Error("no cluster named " + name + " was found");
            }
            else
            {
                NodeInfo.remove("cluster-host");
            }
            NodeInfo.set("private", false);
            NodeInfo.set("backup", backup);
            NodeInfo.set("cluster-name", name);
            return new Properties();
        }

        static void MakePrivate()
        {
            NodeInfo.set("private", true);
            NodeInfo.set("backup", false);
            NodeInfo.remove("cluster-name");
            NodeInfo.remove("cluster-host");
        }

        // What the proxy knows of a cluster: by "host" it asks the node there, by "name" only this
        // node's own workgroup.
        static Properties ClusterInfo(Session aSession, Properties aArgs)
        {
            string host = aArgs.getString("host", "");
            if (host.Length > 0)
                return ClusterAt(host);
            string name = aArgs.getString("name", "");
            if (NodeInfo.getBoolean("private", true) || name != NodeInfo.getString("cluster-name", ""))
                return Error("no cluster named " + name + " was found");
            return ClusterOf(NodeInfo, "127.0.0.1");
        }

        // Logs in to the node at aHost ("address[:port]") and describes its cluster.
        static Properties ClusterAt(string aHost)
        {
            string[] parts = aHost.Split(':');
            string port = parts.Length > 1 ? parts[1] : "40410";
            using (ClusterConnection connection = new ClusterConnection(false))
            {
                try
                {
                    connection.Connect(parts[0], port);
                }
                catch (Exception e)
                {
                    return Error("no node at " + aHost + ": " + e.Message);
                }
                connection.Start();
                Properties login = connection.LoginSync(Environment.UserName.ToLower(), "", 1, "cluster-server", 5);
                if (login.hasProperty("error"))
                    return login;
                Properties reply = connection.SendSync(PacketType.Command, "admin.get-info", new Properties(), 5000);
                if (reply == null || !reply.hasProperty("info"))
                    return Error("the node at " + aHost + " gave no information");
                return ClusterOf(reply.getProperties("info"), aHost);
            }
        }

        static Properties ClusterOf(Properties aInfo, string aHost)
        {
            Properties node = new Properties();
            node.set("id", aInfo.getString("id", ""));
            node.set("host", aHost.Split(':')[0]);
            node.set("port", aHost.Contains(":") ? aHost.Substring(aHost.IndexOf(':') + 1) : "40410");
            node.set("is-backup", aInfo.getBoolean("backup", false));
            node.set("num-job-slots", aInfo.getInt("num-jobs", 1));
            Properties cluster = new Properties();
            cluster.set("cluster-name", aInfo.getString("cluster-name", ""));
            cluster.set("private", aInfo.getBoolean("private", true));
            cluster.set("nodes", new PropertyList(new List<IProperty> { node }));
            return cluster;
        }
    }
}
