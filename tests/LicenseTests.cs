using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
    /// The GUI's licence logic against the stand-ins: the eSellerate engine and the node
    /// (stubs/ClusterServer) refuse every key. The tests start from the GUI's saved lists, kept in
    /// a temporary AppState (ApplicationData is XDG_CONFIG_HOME under Mono). The daily check runs the same
    /// check as the start one, RefreshLicenseModels, on a timer thread whose return to the UI
    /// thread (Dispatcher.Invoke) Mono's WindowsBase does not implement, so the start check is run.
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
        public void AddingALicenseIsRefusedAndLeavesTheSavedListsUnchanged()
        {
            const string Held = "PE6A0000000000000000000000000000"; // 32 characters: PE6 + ProAudio, an option
            LicenseManager.SerializeEnabledLicenses(new List<string> { Held });
            node.OnUi(() => LicenseUpdater.Instance.RefreshLicenseModels());
            byte[] enabled = File.ReadAllBytes(FileManager.Instance.EnabledLicensesPath);
            byte[] disabled = File.ReadAllBytes(FileManager.Instance.DisabledLicensesPath);

            LicenseUpdaterException e = Assert.Throws<LicenseUpdaterException>(() => node.OnUi(() => LicenseUpdater.Instance.AddLicense(Key)));

            Assert.Equal("Activation not valid", e.InnerException.Message);
            Assert.Equal(enabled, File.ReadAllBytes(FileManager.Instance.EnabledLicensesPath));
            Assert.Equal(disabled, File.ReadAllBytes(FileManager.Instance.DisabledLicensesPath));
        }

        [Fact]
        public void TheLicenceCheckFindsASavedKeyNotActivatedAndMovesItToTheDisabledList()
        {
            LicenseManager.SerializeEnabledLicenses(new List<string> { Key });
            bool reported = false;
            BlacklistedLicensesFound blacklisted = (s, a) => reported = true;
            ExpiredLicensesFound expired = (s, a) => reported = true;
            LicenseUpdater.Instance.BlacklistedLicensesFound += blacklisted;
            LicenseUpdater.Instance.ExpiredLicensesFound += expired;
            try
            {
                node.OnUi(() => LicenseUpdater.Instance.RefreshLicenseModels());
            }
            finally
            {
                LicenseUpdater.Instance.BlacklistedLicensesFound -= blacklisted;
                LicenseUpdater.Instance.ExpiredLicensesFound -= expired;
            }

            Assert.False(reported);
            Assert.Empty(LicenseManager.DeserializeEnabledLicenses());
            Assert.Equal(new[] { Key }, LicenseManager.DeserializeDisabledLicenses());
        }

        [Fact]
        public void TheLicenceCheckOnATrialTheEngineCannotDateFailsOnTheRefusedDeactivation()
        {
            // With no date from the engine the trial counts as expired; removing it deactivates it,
            // which the engine refuses since it was never activated: the check fails with that
            // error (the daily check reports it as BackgroundUpdateError) and the saved list keeps
            // the key.
            LicenseManager.SerializeEnabledLicenses(new List<string> { Trial });

            LicenseUpdaterException e = Assert.Throws<LicenseUpdaterException>(() => node.OnUi(() => LicenseUpdater.Instance.RefreshLicenseModels()));

            Assert.Contains("The serial number was not activated on the current machine.", e.Message);
            Assert.Equal(new[] { Trial }, LicenseManager.DeserializeEnabledLicenses());
        }

        /// <summary>
        /// The node stand-in on a free port, ControlInterfaceManager's connection to it, the
        /// temporary AppState and the thread LicenseUpdater is made on.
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

                connection.Connect("127.0.0.1", DataModelTests.Server.Start(dir, out server));
                connection.Start();
                ControlInterfaceManager.Instance.AdminControlInterface = connection;

                // LicenseUpdater belongs to the thread that first uses it, as to the GUI's.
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
                thread.Start();
                ready.WaitOne();
                ui = made;
            }

            /// <summary>
            /// Runs on the updater's thread (BeginInvoke: Mono's Dispatcher.Invoke is not implemented).
            /// </summary>
            public void OnUi(Action action)
            {
                Exception error = null;
                ManualResetEvent done = new ManualResetEvent(false);
                ui.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                }));
                Assert.True(done.WaitOne(30000));
                if (error != null)
                    throw error;
            }

            public void Clear()
            {
                foreach (string path in new[] { FileManager.Instance.EnabledLicensesPath, FileManager.Instance.DisabledLicensesPath })
                    File.Delete(path);
            }

            public void Dispose()
            {
                ui.BeginInvoke(DispatcherPriority.Normal, new Action(() => Dispatcher.CurrentDispatcher.InvokeShutdown()));
                ControlInterfaceManager.Instance.AdminControlInterface = null;
                connection.Dispose();
                if (!server.HasExited)
                    server.Kill();
                Directory.Delete(dir, true);
            }
        }
    }
}
