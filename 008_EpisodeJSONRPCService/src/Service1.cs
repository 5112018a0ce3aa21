/*
 * Runs as a Windows service that launches EpisodeJSONRPCServer.exe from its own folder and ties
 * the service's lifetime to that child process. OnStart builds the command line and starts the
 * child; if the child exits, the service sets exit code 1 and stops itself, and OnStop kills the
 * child.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Reflection;
using System.Threading;

namespace EpisodeJSONRPCService {
  public class Service1 : ServiceBase {
    private Thread logThread;
    private IContainer components;
    private Process process = new Process();
    private string arguments = "--usecfg";

    public Service1() {
      InitializeComponent();
      // Must follow InitializeComponent, which sets the placeholder name Service1.
      ServiceName = Name;
    }

    protected override void OnStart(string[] args) {
      string exeDir = Assembly.GetExecutingAssembly().Location;
      exeDir = Path.GetDirectoryName(exeDir);
      // Makes the relative executable name below resolve against the service's own folder rather
      // than the inherited working directory.
      Directory.SetCurrentDirectory(exeDir);
      try {
        foreach (string arg in args) {
          // Start parameters are appended after --usecfg with spaces, so args [a, b] give
          // "--usecfg a b".
          arguments += " " + arg;
        }
        process.StartInfo.FileName = "EpisodeJSONRPCServer.exe";
        process.StartInfo.Arguments = arguments;
        process.EnableRaisingEvents = true;
        process.Exited += process_Exited;
        process.Start();
      }
      catch (Exception exc) {
        throw;
      }
    }

    void process_Exited(object sender, EventArgs e) {
      ExitCode = 1;
      Stop();
    }

    protected override void OnStop() {
      try {
        process.Kill();
        logThread.Join();
      }
      catch (Exception exc) {
      }
    }

    public static string Name {
      get {
        return "Episode JSON-RPC Service";
      }
    }

    protected override void Dispose(bool disposing) {
      if (disposing &&(components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      components = new System.ComponentModel.Container();
      ServiceName = "Service1";
    }
  }
}
