// Stands in for the server programs the services start, which are not in the tree: EpisodeNode.exe
// (006_NodeService), EpisodeClientProxy.exe (005_ClientProxyService) and EpisodeJSONRPCServer.exe
// (008_EpisodeJSONRPCService), and the apphelper EpisodeAppHelper.exe the GUI (004) logs in to. The
// build copies this program beside each service and the GUI under those names.
// It listens on 127.0.0.1, speaks the cluster framing through Obratia.Outrun.ClusterConnection's frame
// functions, answers admin.login and admin.shutdown, and keeps in memory what the commands store.
// Connections that asked for the status stream get each change of the stored jobs and monitors
// pushed to them. As the client proxy it takes each proxy.node.* command whose target-node-info
// names another node to that node and hands back its reply and what that node pushes. Started as
// EpisodeAppHelper it stands in for the apphelper on its port; the cluster's login is the same
// admin.login, on whatever port it is started with.
// Beside itself it writes <name>.log: its pid and command line, the port, each command, its exit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Obratia.Outrun;

namespace ClusterServer
{
    static partial class Program
    {
        delegate Properties Command(Session aSession, Properties aArgs);

        class Session
        {
            public bool LoggedIn;
            public Stream Stream; // where status updates to this connection go
            public bool ReceivesStatus; // asked for the status stream ("receive-updates")
            public readonly Dictionary<string, ClusterConnection> Links = new Dictionary<string, ClusterConnection>(); // to other nodes, by "host:port"
        }

        // The open connections; the status stream goes to those that asked for it.
        static readonly List<Session> Sessions = new List<Session>();

        // Port per program name when no "--port N" is given (0: any free port).
        static readonly Dictionary<string, int> DefaultPorts = new Dictionary<string, int>
        {
            { "EpisodeNode", 40410 }, { "EpisodeClientProxy", 40411 }, { "EpisodeJSONRPCServer", 40412 },
            { "EpisodeAppHelper", 40413 }
        };

        // The commands this server answers, with those of Commands.*.cs. Commands that keep data use
        // the store helpers below.
        static readonly Dictionary<string, Command> Commands = new Dictionary<string, Command>
        {
            { "admin.login", Login },
            { "admin.shutdown", Shutdown },
            { "ioserver.add-share", Add("shares", "share") },
            { "ioserver.remove-share", Remove("shares", "share") },
            { "ioserver.list-shares", List("shares", "shares") },
        };

        // The commands each part of the GUI sends, one file each (Commands.*.cs).
        static partial void AddDataModelCommands();
        static partial void AddShellCommands();
        static partial void AddMonitorCommands();
        static partial void AddEditorCommands();
        static partial void AddLicenseCommands();

        // What the commands store: collection name -> (the value's text -> value).
        static readonly Dictionary<string, Dictionary<string, IProperty>> Store = new Dictionary<string, Dictionary<string, IProperty>>();

        static readonly ClusterConnection Codec = new ClusterConnection(false);
        static string logPath;
        static string ownPort;
        static bool exiting;

        static int Main(string[] args)
        {
            string exe = Assembly.GetEntryAssembly().Location;
            string name = Path.GetFileNameWithoutExtension(exe);
            logPath = Path.ChangeExtension(exe, ".log");
            Record("start " + System.Diagnostics.Process.GetCurrentProcess().Id + " " + string.Join(" ", args));
            AddDataModelCommands();
            AddShellCommands();
            AddMonitorCommands();
            AddEditorCommands();
            AddLicenseCommands();

            int port = DefaultPorts.ContainsKey(name) ? DefaultPorts[name] : 0;
            int i = Array.IndexOf(args, "--port");
            if (i >= 0 && i + 1 < args.Length)
                port = int.Parse(args[i + 1]);

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (SocketException e)
            {
                Record("error " + e.Message);
                return 1;
            }
            ownPort = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            Record("listen " + ownPort);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread thread = new Thread(() => Serve(client));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        static void Serve(TcpClient aClient)
        {
            Session session = new Session();
            PacketType type;
            int id;
            string name;
            Properties args;
            using (aClient)
            {
                try
                {
                    NetworkStream stream = aClient.GetStream();
                    session.Stream = stream;
                    lock (Store)
                        Sessions.Add(session);
                    while (ClusterConnection.ReadPacket(stream, out type, out id, out name, out args))
                    {
                        if (type == PacketType.Reply)
                            continue;
                        Record("command " + name);
                        Properties reply;
                        Command command;
                        Properties target = name.StartsWith("proxy.node.") ? args.getProperties("target-node-info") : null;
                        try
                        {
                            if (target != null && IsOtherNode(target))
                                reply = Relay(session, target, name, args);
                            else
                                lock (Store)
                                {
                                    Dictionary<string, string> jobs = Snapshot("workflows"), monitors = Snapshot("monitors");
                                    reply = Commands.TryGetValue(name, out command) ? command(session, args) : Error("unknown command " + name);
                                    PushChanges("workflows", jobs, "status.workflows");
                                    PushChanges("monitors", monitors, "status.monitors");
                                }
                        }
                        catch (Exception e)
                        {
                            reply = Error(e.Message);
                        }
                        lock (session)
                            ClusterConnection.WritePacket(stream, PacketType.Reply, id, name, reply);
                        if (exiting)
                        {
                            Record("exit");
                            Environment.Exit(0);
                        }
                    }
                }
                catch (IOException)
                {
                }
                lock (Store)
                    Sessions.Remove(session);
                foreach (ClusterConnection link in session.Links.Values)
                    link.Dispose();
            }
        }

        // A target with a port other than this server's, or on another machine.
        static bool IsOtherNode(Properties aTarget)
        {
            IPAddress address;
            string host = aTarget.hasProperty("host") ? aTarget.getString("host", "") : "localhost";
            bool local = host == "localhost" || (IPAddress.TryParse(host, out address) && IPAddress.IsLoopback(address));
            return aTarget.hasProperty("port") && (aTarget.getProperty("port").ToString() != ownPort || !local);
        }

        // Sends the command to the node aTarget names over the session's own link to it (made and
        // logged in to on first use) and returns its reply; what that node pushes on the link goes
        // to the session.
        static Properties Relay(Session aSession, Properties aTarget, string aName, Properties aArgs)
        {
            string host = aTarget.hasProperty("host") ? aTarget.getString("host", "") : "localhost";
            string port = aTarget.getProperty("port").ToString();
            ClusterConnection link;
            if (!aSession.Links.TryGetValue(host + ":" + port, out link))
            {
                link = new ClusterConnection(false);
                link.Connect(host, port);
                link.Start();
                Properties login = link.LoginSync(Environment.UserName.ToLower(), "", 1, "client-proxy", 5);
                if (login.hasProperty("error"))
                {
                    link.Dispose();
                    return login;
                }
                link.OnPacketReceived += (c, type, name, props) =>
                {
                    if (type == PacketType.Notification)
                        lock (aSession)
                            ClusterConnection.WritePacket(aSession.Stream, type, 0, name, props);
                    return true;
                };
                aSession.Links[host + ":" + port] = link;
            }
            return link.SendSync(PacketType.Command, aName, aArgs) ?? Error("the node at " + host + ":" + port + " closed the connection");
        }

        // The text of each stored job or monitor, to see what a command changed.
        static Dictionary<string, string> Snapshot(string aCollection)
        {
            Dictionary<string, string> texts = new Dictionary<string, string>();
            foreach (KeyValuePair<string, IProperty> item in Items(aCollection))
                texts[item.Key] = item.Value.ToString();
            return texts;
        }

        // Sends the status subscribers what changed in aCollection since aBefore: the changed and new
        // items, and an empty entry for each one that went (the stream's "removed").
        static void PushChanges(string aCollection, Dictionary<string, string> aBefore, string aName)
        {
            Properties changed = new Properties();
            foreach (KeyValuePair<string, IProperty> item in Items(aCollection))
            {
                string before;
                if (!aBefore.TryGetValue(item.Key, out before) || before != item.Value.ToString())
                    changed.set(item.Key, ((Properties)item.Value).DeepClone());
            }
            foreach (string id in aBefore.Keys)
                if (!Items(aCollection).ContainsKey(id))
                    changed.set(id, new Properties());
            if (changed.getDict().Count == 0)
                return;
            Properties update = new Properties();
            update.set(aCollection, changed);
            foreach (Session s in Sessions)
            {
                if (!s.ReceivesStatus)
                    continue;
                try
                {
                    lock (s)
                        ClusterConnection.WritePacket(s.Stream, PacketType.Notification, 0, aName, update);
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        // The admin password here is the empty one; any user name that comes with it is let in.
        static Properties Login(Session aSession, Properties aArgs)
        {
            if (aArgs.getString("password", null) != Codec.CreateEncodedPassword(""))
                return Error("wrong user name or password");
            aSession.LoggedIn = true;
            Properties reply = new Properties();
            reply.set("node-id", Environment.MachineName.ToLower() + "-" + System.Diagnostics.Process.GetCurrentProcess().Id);
            return reply;
        }

        static Properties Shutdown(Session aSession, Properties aArgs)
        {
            if (!aSession.LoggedIn)
                return Error("not logged in");
            exiting = true;
            return new Properties();
        }

        // Keeps the value of aField in aCollection (one entry per distinct value).
        static Command Add(string aCollection, string aField)
        {
            return (s, a) =>
            {
                IProperty value = a.getProperty(aField);
                Items(aCollection)[value.ToString()] = value;
                return new Properties();
            };
        }

        static Command Remove(string aCollection, string aField)
        {
            return (s, a) => Items(aCollection).Remove(a.getString(aField, "")) ? new Properties() : Error(a.getString(aField, "") + " is not stored");
        }

        // Replies with every value of aCollection as the list aReplyField.
        static Command List(string aCollection, string aReplyField)
        {
            return (s, a) =>
            {
                Properties reply = new Properties();
                reply.set(aReplyField, new PropertyList(new List<IProperty>(Items(aCollection).Values)));
                return reply;
            };
        }

        static Dictionary<string, IProperty> Items(string aCollection)
        {
            if (!Store.ContainsKey(aCollection))
                Store[aCollection] = new Dictionary<string, IProperty>();
            return Store[aCollection];
        }

        static Properties Error(string aMessage)
        {
            Properties reply = new Properties();
            reply.set("error", aMessage);
            return reply;
        }

        static void Record(string aLine)
        {
            lock (Codec)
                File.AppendAllText(logPath, aLine + Environment.NewLine);
        }
    }
}
