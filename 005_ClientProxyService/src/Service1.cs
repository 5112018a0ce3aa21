/*
 * Runs an external program as a Windows service. On start, it changes to the assembly's folder and
 * launches EpisodeClientProxy.exe with "--usecfg" plus any start parameters. It stops the service
 * with exit code 1 when that process exits, and on stop it kills the process.
 */
using System.Diagnostics;
using System.Reflection;
using System.ServiceProcess;
using System.IO;
using System.Threading;
using System;
using System.ComponentModel;

namespace ClientProxyService
{
    public class Service1 : ServiceBase
    {
        Thread logThread;

        private IContainer components;

        public static string Name
        {
            get
            {
                return "Episode Client Proxy Service";
            }
        }

        Process process = new Process();

        string arguments = "--usecfg";

        public Service1()
        {
            InitializeComponent();
            // Set after InitializeComponent so Name replaces the "Service1" placeholder assigned
            // there.
            this.ServiceName = Name;
        }

        protected override void OnStart(string[] args)
        {
            var directoryName = Assembly.GetExecutingAssembly().Location;
            directoryName = Path.GetDirectoryName(directoryName);
            // The relative executable name below is then looked up next to this assembly.
            Directory.SetCurrentDirectory(directoryName);

            try
            {
                // Parameters are joined with single spaces without quoting, e.g. {"-a","b"} gives
                // "--usecfg -a b".
                foreach (var argument in args)
                    arguments = arguments + " " + argument;

                process.StartInfo.FileName = "EpisodeClientProxy.exe";
                process.StartInfo.Arguments = arguments;
                // Exited is raised only when this is true.
                process.EnableRaisingEvents = true;
                process.Exited += new EventHandler(process_Exited);
                process.Start();
            }
            catch (Exception)
            {
                throw;
            }
        }

        void process_Exited(object sender, EventArgs e)
        {
            // A nonzero exit code reports to the service control manager that the service ended
            // abnormally.
            ExitCode = 1;
            Stop();
        }

        protected override void OnStop()
        {
            try
            {
                process.Kill();
                logThread.Join();
            }
            catch (Exception)
            {
            }
        }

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
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }
}
