/*
 * Runs a Windows service that launches EpisodeNode.exe from the service's own folder and shuts it
 * down when the service stops. OnStart builds the command line and subscribes to the child's
 * Exited event, so if the node dies on its own, the service stops with an error code. OnStop opens
 * a local cluster connection, logs in as the current user and sends admin.shutdown. If any step
 * throws, it kills the process instead. The Exited handler is removed before the requested
 * shutdown so that this exit does not call Stop again.
 */
using System;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.ServiceProcess;
using System.Diagnostics;

using Obratia.Outrun;
using Obratia.Outrun.Utilities;

namespace NodeService
{
    public class Service1 : ServiceBase
    {
        private System.ComponentModel.IContainer components;
        private System.Diagnostics.Process process = new Process();

        public Service1()
        {
            InitializeComponent();
            // This runs after InitializeComponent, so it replaces the "Service1" name set there.
            ServiceName = Name;
        }

        protected override void OnStart(string[] args)
        {
            // Setuup current directory
            string current = System.Reflection.Assembly.GetExecutingAssembly().Location;
            current = Path.GetDirectoryName(current);
            // Sets the working directory so the relative "EpisodeNode.exe" below resolves beside
            // the service assembly.
            Directory.SetCurrentDirectory(current);

            try 
            {
                // Arguments
                string arguments = "--usecfg";
                // For example, args {"-a", "b"} gives "--usecfg -a b".
                foreach (string argument in args)
                    arguments += " " + argument;

                // Start process
                process.StartInfo.FileName = "EpisodeNode.exe";
                process.StartInfo.Arguments = arguments;
                // Exited is raised only when this is true.
                process.EnableRaisingEvents = true;
                process.Exited += new EventHandler(process_Exited);
                process.Start();
            } 
            catch
            {
                throw;
            }
        }

		protected override void OnStop()
		{
            ClusterConnection connection = new ClusterConnection(false);

            try {
                connection.OnConnected += new ClusterConnection.ConnectedHandler(c_OnConnected);
                connection.OnDisconnect += new ClusterConnection.DisconnectHandler(c_OnDisconnect);
                connection.OnPacketReceived += new ClusterConnection.PacketHandler(c_OnPacketReceived);

                // Connect to the node or server.
                connection.Connect("localhost", AppDefines.EpisodeNodePort);

                // Nake sure we're still connected. It fails if server or node is not running.
                connection.Start();

                // Login
                Properties properties = new Properties();
                properties.set("username", Environment.UserName.ToLower());
                properties.set("password", connection.CreateEncodedPassword(""));
                // Waits up to 2000 ms for a reply; a null result is treated as a failed login.
                Properties results = connection.SendSync(PacketType.pkt_Command, "admin.login",  properties, 2000);

                // Correct username and password?
                if (results != null)
                {
                    // Remove exiting handler
                    process.Exited -= new EventHandler(process_Exited);

                    // Shutdown Episode Node
                    Properties p = new Properties();
                    // Sent without a timeout argument; the loop below handles the wait.
                    connection.SendSync(PacketType.pkt_Command, "admin.shutdown", p);

                    // Give Episode Node some seconds to finish and then proceed
                    int count = 10;
                    // The pre-decrement from 10 gives at most 9 checks, so the wait is about 9
                    // seconds before moving on.
                    while (--count > 0) {
                        if (process.HasExited)
                            break;
                        System.Threading.Thread.Sleep(1000);
                    }
                } else {
                    // This is thrown inside the try, so it lands in the catch below, which kills
                    // the node.
                    throw new Exception("You can't restart Node Service while Episode is running. If you want to restart, please use Restart button inside Episode Preferences, or exit Episode.");
                }

            } 
            catch
            {
                // Close Episode Node anyway.
                try {
                    // Wrapped in its own try because the process may already have exited or never
                    // started; errors are swallowed so the cleanup still runs.
                    process.Kill();
                } catch {
                }
            } 
            finally 
            {
                // Cleanup
                connection.Stop();
                connection.Dispose();
                connection = null;
            }
        }

        /// <summary>
        /// Ignores the packet's contents and returns true for each one.
        /// </summary>
        bool c_OnPacketReceived(ClusterConnection aClusterConnection, PacketType aType, string aName, Properties aProps)
        {
            return true;
        }

        void c_OnDisconnect(ClusterConnection aClusterConnection)
        {
        }

        void c_OnConnected(ClusterConnection aClusterConnection)
        {
        }

        public static string Name {
            get { return "Episode Node Service"; }
        }

        private void process_Exited(object sender, EventArgs e)
        {
            // Set before Stop so the service reports ending in error.
            ExitCode = 1; // Service specific error since we are about to call Stop
            Stop();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }
}
