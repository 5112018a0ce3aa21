/*
 * Starts each of three services under mono-service and checks how it launches and stops its
 * server. ServiceRun copies a service's build output into a fresh temporary folder and starts the
 * host. It then waits for the server's log to report "listen" and reads the server's process id
 * and arguments from the log's first line. Stop sends SIGTERM to the host. Dispose kills any
 * process still running and deletes the folder, and the constructor also calls it if startup
 * fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Obratia.Tests
{
    /// <summary>
    /// Runs each service under mono-service from a copy of its build folder, as a user starts it;
    /// the server it starts is the stand-in, which logs to &lt;server&gt;.log beside itself.
    /// </summary>
    public class ServiceTests
    {
        [Theory]
        [InlineData("005_ClientProxyService", "ClientProxyService.exe", "EpisodeClientProxy")]
        [InlineData("006_NodeService", "NodeService.exe", "EpisodeNode")]
        [InlineData("008_EpisodeJSONRPCService", "EpisodeJSONRPCService.exe", "EpisodeJSONRPCServer")]
        public void ServiceStartsItsServerWithUsecfgAndItsArgumentsAndStoppingEndsIt(string part, string exe, string server)
        {
            // For the node service no node listens on 40410 here, so its stop takes the kill path.
            using (var run = new ServiceRun(part, exe, server, "--port 0 extra"))
            {
                // The server gets the service's own arguments, with --usecfg put in front.
                Assert.Equal("--usecfg --port 0 extra", run.ServerArguments);
                run.Stop();
                Assert.True(run.Server.WaitForExit(10000));
                // In this run, stopping must not send the shutdown command through the admin
                // channel.
                Assert.DoesNotContain("command admin.shutdown", run.Log());
            }
        }

        [Theory]
        [InlineData("005_ClientProxyService", "ClientProxyService.exe", "EpisodeClientProxy")]
        [InlineData("006_NodeService", "NodeService.exe", "EpisodeNode")]
        [InlineData("008_EpisodeJSONRPCService", "EpisodeJSONRPCService.exe", "EpisodeJSONRPCServer")]
        public void AServiceWhoseServerIsMissingFailsToStart(string part, string exe, string server)
        {
            // Passing false leaves the server executable out of the copy, and the constructor
            // returns right after starting the host.
            using (var run = new ServiceRun(part, exe, server, "", false))
            {
                Assert.True(run.Host.WaitForExit(20000));
                Assert.NotEqual(0, run.Host.ExitCode);
            }
        }

        [Fact]
        public void StoppingTheNodeServiceLogsInToTheNodeAndShutsItDown()
        {
            if (!PortIsFree(40410))
                return; // the service calls localhost:40410 itself; with the port taken this path can't be run
            using (var run = new ServiceRun("006_NodeService", "NodeService.exe", "EpisodeNode", ""))
            {
                Assert.Contains("listen 40410", run.Log());
                run.Stop();
                Assert.True(run.Server.WaitForExit(10000));
                // The log must show login, then shutdown, then exit, in that order. Stripping \r
                // keeps CRLF line endings from breaking the match.
                Assert.Contains("command admin.login\ncommand admin.shutdown\nexit", run.Log().Replace("\r", ""));
            }
        }

        /// <summary>
        /// Tries to bind a listener on loopback only. A SocketException means the port is taken.
        /// </summary>
        static bool PortIsFree(int port)
        {
            try
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                listener.Stop();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        sealed class ServiceRun : IDisposable
        {
            /// <summary>
            /// Each run gets its own folder, so the theory cases never share files or lock files.
            /// </summary>
            readonly string dir = Path.Combine(Path.GetTempPath(), "svc-" + Guid.NewGuid().ToString("N"));
            readonly string log;
            readonly Process host;
            public Process Server;
            public string ServerArguments;

            public Process Host { get { return host; } }

            public ServiceRun(string part, string exe, string server, string args, bool withServer = true)
            {
                // The test assembly sits at root/X/bin/A/B, so four parents up is root, and the
                // service's build is found at root/part/bin/A/B.
                var bin = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(ServiceTests).Assembly.CodeBase).LocalPath));
                var root = bin.Parent.Parent.Parent.Parent.FullName;
                var built = Path.Combine(root, part, "bin", bin.Parent.Name, bin.Name);
                log = Path.Combine(dir, server + ".log");
                try
                {
                    Directory.CreateDirectory(dir);
                    foreach (var file in Directory.GetFiles(built))
                        if (withServer || Path.GetFileName(file) != server + ".exe")
                            File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
                    // --no-daemon keeps the service in the foreground, so host is the process that
                    // stops it. The lock file and working directory both sit in the temporary
                    // folder.
                    host = Process.Start(new ProcessStartInfo("mono-service",
                        "--no-daemon -l:" + dir + "/service.lock -d:" + dir + " " + Path.Combine(dir, exe) + " " + args) { UseShellExecute = false });
                    if (!withServer)
                        return;
                    // Polls for up to 300 × 100 ms = 30 s. If "listen" never appears, the parsing
                    // below can throw, which the catch handles.
                    for (int i = 0; i < 300 && !Log().Contains("listen"); i++)
                        Thread.Sleep(100);
                    // Splits into at most three parts, so "start 1234 --usecfg --port 0 extra"
                    // gives pid 1234 and keeps the whole argument string intact.
                    var start = Log().Split('\n')[0].Trim().Split(new[] { ' ' }, 3);
                    Server = Process.GetProcessById(int.Parse(start[1]));
                    ServerArguments = start[2];
                }
                catch
                {
                    // Kills whatever started and removes the folder before the exception goes on.
                    Dispose();
                    throw;
                }
            }

            public string Log()
            {
                // Returns an empty string until the server has created its log.
                return File.Exists(log) ? File.ReadAllText(log) : "";
            }

            public void Stop()
            {
                // Waits for the kill command itself to finish, then requires the host to exit
                // within 20 s.
                Process.Start("kill", "-TERM " + host.Id).WaitForExit();
                Assert.True(host.WaitForExit(20000));
            }

            public void Dispose()
            {
                // Server is null when no server was copied or startup failed, and host is null if
                // failure came before Process.Start. Errors from a process exiting mid-check are
                // ignored.
                foreach (var p in new[] { host, Server }.Where(p => p != null))
                {
                    try
                    {
                        if (!p.HasExited)
                            p.Kill();
                    }
                    catch (Exception)
                    {
                    }
                }
                // Recursive delete removes the copied files, the log and the lock file together.
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
        }
    }
}
