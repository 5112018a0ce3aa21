using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Threading;
using Obratia.Ico;
using Obratia.Ico.DataModel;
using Obratia.Ico.License;
using Obratia.Outrun;
using Xunit;

namespace Obratia.Tests
{
    /// <summary>
    /// The GUI's licence logic against the stand-ins: the eSellerate engine refuses every key, the
    /// node (stubs/ClusterServer) keeps the keys it is given. The saved lists go to a temporary
    /// AppState (ApplicationData is XDG_CONFIG_HOME under Mono); LicenseUpdater lives on its own
    /// dispatcher thread, as on the GUI's.
    /// </summary>
    [Collection("ControlInterfaceManager")]
    public class LicenseTests : IClassFixture<LicenseTests.Node>
    {
        const string Key = "PE7S0000000000000000000000000000";    // 32 characters: PE7 + Standard, a Seven product
        const string Trial = "PE65T0000000000000000000000000000"; // 33 characters: PE65 + Trial

        readonly Node node;

        public LicenseTests(Node node)
        {
            this.node = node;
            node.Clear();
        }

        [Fact]
        public void AddingALicenseIsRefusedAndLeavesTheSavedListsAndTheNodeUnchanged()
        {
            node.Send("admin.add.license", "activation-key", "PE7P0000000000000000000000000000");
            LicenseManager.SerializeEnabledLicenses(new List<string> { "PE7P0000000000000000000000000000" });
            LicenseManager.SerializeDisabledLicenses(new List<string>());
            byte[] enabled = File.ReadAllBytes(FileManager.Instance.EnabledLicensesPath);
            byte[] disabled = File.ReadAllBytes(FileManager.Instance.DisabledLicensesPath);

            LicenseManagerException e = Assert.Throws<LicenseManagerException>(() => LicenseManager.AddLicenseCheckActivation(Key, false));

            Assert.Equal("Activation not valid", e.Message);
            Assert.Equal(enabled, File.ReadAllBytes(FileManager.Instance.EnabledLicensesPath));
            Assert.Equal(disabled, File.ReadAllBytes(FileManager.Instance.DisabledLicensesPath));
            Assert.Equal(new[] { "PE7P0000000000000000000000000000" }, node.Licenses());
        }

        [Fact]
        public void TheDailyCheckFindsAStoredKeyNotActivatedAndMovesItToTheDisabledList()
        {
            LicenseManager.SerializeEnabledLicenses(new List<string> { Key });
            LicenseUpdaterErrorArgs error = null;

            node.RunDailyCheck(updater => updater.BackgroundUpdateError += (s, a) => error = a);

            Assert.Null(error);
            Assert.Empty(LicenseManager.DeserializeEnabledLicenses());
            Assert.Equal(new[] { Key }, LicenseManager.DeserializeDisabledLicenses());
            Assert.Equal(LicenseModel.ActivationStatus.Deactivated, node.OnUi(() => LicenseUpdater.Instance.LicenseModels.Single().CurrentActivationStatus));
            Assert.Empty(node.Licenses());
        }

        [Fact]
        public void TheDailyCheckOnATrialTheEngineCannotDateReportsTheRefusedDeactivation()
        {
            // With no date from the engine the trial counts as expired; removing it deactivates it,
            // which the engine refuses since it was never activated: the check reports the error
            // and the saved list keeps the key.
            LicenseManager.SerializeEnabledLicenses(new List<string> { Trial });
            LicenseUpdaterErrorArgs error = null;
            bool expired = false;

            node.RunDailyCheck(updater =>
            {
                updater.BackgroundUpdateError += (s, a) => error = a;
                updater.ExpiredLicensesFound += (s, a) => expired = true;
            });

            Assert.NotNull(error);
            Assert.Contains("The serial number was not activated on the current machine.", error.Error.Message);
            Assert.False(expired);
            Assert.Equal(new[] { Trial }, LicenseManager.DeserializeEnabledLicenses());
        }

        /// <summary>
        /// The node stand-in on a free port, ControlInterfaceManager's connection to it, the
        /// temporary AppState and the dispatcher thread LicenseUpdater is made on.
        /// </summary>
        public sealed class Node : IDisposable
        {
            readonly string dir = Path.Combine(Path.GetTempPath(), "lic-" + Guid.NewGuid().ToString("N"));
            readonly Process server;
            readonly ClusterConnection connection = new ClusterConnection(false);
            readonly Dispatcher ui;

            public Node()
            {
                Directory.CreateDirectory(dir);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(dir, "config"));
                Assert.StartsWith(dir, FileManager.Instance.AppStatePath);

                string bin = Path.GetDirectoryName(new Uri(typeof(Node).Assembly.CodeBase).LocalPath);
                foreach (string file in new[] { "ClusterServer.exe", "Obratia.Outrun.dll" })
                    File.Copy(Path.Combine(bin, file), Path.Combine(dir, file));
                server = Process.Start(new ProcessStartInfo("mono", Path.Combine(dir, "ClusterServer.exe") + " --port 0") { UseShellExecute = false });
                string log = Path.Combine(dir, "ClusterServer.log");
                string listen = null;
                for (int i = 0; i < 300 && listen == null; i++, Thread.Sleep(100))
                    listen = File.Exists(log) ? File.ReadAllLines(log).FirstOrDefault(l => l.StartsWith("listen ")) : null;
                connection.Connect("127.0.0.1", listen.Substring(7));
                connection.Start();
                ControlInterfaceManager.Instance.AdminControlInterface = connection;

                ManualResetEvent ready = new ManualResetEvent(false);
                Dispatcher made = null;
                Thread thread = new Thread(() =>
                {
                    made = Dispatcher.CurrentDispatcher;
                    LicenseUpdater unused = LicenseUpdater.Instance;
                    ready.Set();
                    Dispatcher.Run();
                });
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.WaitOne();
                ui = made;
            }

            public T OnUi<T>(Func<T> f)
            {
                return (T)ui.Invoke(DispatcherPriority.Normal, f);
            }

            /// <summary>
            /// Starts the updater's periodic checks with the day shortened, waits for the check that
            /// ticks, and stops them again.
            /// </summary>
            public void RunDailyCheck(Action<LicenseUpdater> subscribe)
            {
                DispatcherTimer timer = (DispatcherTimer)typeof(LicenseUpdater).GetField("timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(LicenseUpdater.Instance);
                ManualResetEvent finished = new ManualResetEvent(false);
                OnUi(() =>
                {
                    subscribe(LicenseUpdater.Instance);
                    LicenseUpdater.Instance.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == "IsBusy")
                        {
                            LicenseUpdater.Instance.StopPeriodicChecks();
                            finished.Set();
                        }
                    };
                    timer.Interval = TimeSpan.FromMilliseconds(50);
                    LicenseUpdater.Instance.StartPeriodicChecks();
                    return 0;
                });
                Assert.True(finished.WaitOne(30000));
                // Queued behind the rest of the finished check, so its events have been raised.
                OnUi(() => timer.Interval = TimeSpan.FromHours(24));
            }

            public Properties Send(string command, string field, string value)
            {
                Properties args = new Properties();
                if (field != null)
                    args.set(field, value);
                return connection.SendSync(PacketType.Command, command, args, 10000);
            }

            public string[] Licenses()
            {
                string error;
                return ControlInterfaceManager.Instance.GetLicenses(out error).ToArray();
            }

            public void Clear()
            {
                Send("admin.clear.licenses", null, null);
                foreach (string path in new[] { FileManager.Instance.EnabledLicensesPath, FileManager.Instance.DisabledLicensesPath })
                    File.Delete(path);
            }

            public void Dispose()
            {
                ui.InvokeShutdown();
                ControlInterfaceManager.Instance.AdminControlInterface = null;
                connection.Dispose();
                if (!server.HasExited)
                    server.Kill();
                Directory.Delete(dir, true);
            }
        }
    }
}
