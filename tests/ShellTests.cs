using System;
using System.IO;
using Obratia.Ico.DataModel;
using Obratia.Outrun;
using Obratia.Outrun.Utilities;
using Obratia.Outrun.Utilities.LocalSystem;
using Obratia.Outrun.Utilities.Logging;
using Xunit;

namespace Obratia.Tests
{
    /// <summary>
    /// The shell's jobs that run without WPF: the single-instance hand-over App's start-up rests
    /// on, and the calls the preferences and the cluster window make through ControlInterfaceManager
    /// and ClientProxyDataProvider, against the stand-in server (DataModelTests.Server). App itself
    /// (a WPF Application, its argument rules included) cannot run under Mono.
    /// </summary>
    [Collection("ControlInterfaceManager")]
    public class ShellTests : IClassFixture<DataModelTests.Server>
    {
        /// <summary>
        /// One server is made by xUnit for the whole class and handed to each test instance.
        /// </summary>
        readonly DataModelTests.Server proxy;

        public ShellTests(DataModelTests.Server proxy)
        {
            this.proxy = proxy;
        }

        [Fact]
        public void ASecondCopyFindsTheFirstRunningAndReadsTheWindowHandleItLeft()
        {
            // A fresh name per run keeps an instance left by any other run from making the first
            // Start report a running copy.
            string name = "ShellTests" + Guid.NewGuid().ToString("N");
            string key = "windowHandle" + name;
            var first = new RunOnce();
            Assert.Equal(RunOnce.Result.AppNotRunning, first.Start(name));
            // The value is written through one DevCache and read at the second copy's check
            // through a new one.
            new DevCache().AddObject(key, new IntPtr(4242), false);

            var second = new RunOnce();
            Assert.Equal(RunOnce.Result.CurrentUserRunningApp, second.Start(name));
            Assert.Equal(new IntPtr(4242), (IntPtr)new DevCache().GetObject(key));
            // After both copies stop, a third Start reports no running copy, showing Stop releases
            // the name.
            second.Stop();
            first.Stop();

            var third = new RunOnce();
            Assert.Equal(RunOnce.Result.AppNotRunning, third.Start(name));
            third.Stop();
        }

        /// <summary>What PreferencesWindow's OK and its storage list send, as App joins them (ClientProxyDataProvider on the admin connection).</summary>
        [Fact]
        public void PreferencesReachTheClientProxyAndTheNodeReportsThem()
        {
            proxy.Connect();
            // The client proxy is pointed at the admin connection so both singletons reach the
            // same node.
            ClientProxyDataProvider.Instance.Connection = ControlInterfaceManager.Instance.AdminControlInterface;
            string error;
            string cache = Path.Combine(proxy.Dir, "cache");

            // Only the returned bool is checked; error is filled on failure.
            Assert.True(ControlInterfaceManager.Instance.SetJobScheduling("Round-Robin", out error));
            Assert.True(ControlInterfaceManager.Instance.SetHistoryKeepTime(604800, out error));
            Assert.True(ClientProxyDataProvider.Instance.SetCacheResourcePath(cache));
            var share = new Properties();
            // A path key sets a nested configuration value; the reply is not checked here but the
            // value is read back at the end.
            share.set("node{storages}{media}", "file:///media/");
            ClientProxyDataProvider.Instance.SendCommandSync("admin.set.configuration-value", share);

            ControlInterfaceManager.Instance.GetLocalNodeInfo();
            Properties node = UserDataHelper.Instance.LocalNodeInfo;
            Assert.Equal("Round-Robin", node.getString("scheduling-policy", ""));
            Assert.Equal(604800, node.getInt("history-keep-time", 0));
            Assert.Equal(cache, node.getString("resource-base-path", ""));
            // The test expects SetCacheResourcePath to leave this directory in place.
            Assert.True(Directory.Exists(cache));
            var list = new Properties();
            list.set("property-ref", "node{storages}");
            // The reply keeps the value under "configuration", keyed by the same reference string
            // that was asked for.
            Properties storages = ClientProxyDataProvider.Instance.SendCommandSync("admin.get.configuration-value", list).getProperties("configuration").getProperties("node{storages}");
            Assert.Equal("file:///media/", storages.getString("media", ""));
        }

        /// <summary>The cluster window's join by address and leave, against a second node that made a workgroup.</summary>
        [Fact]
        public void JoiningAWorkgroupByAddressAndLeavingItChangeTheNode()
        {
            using (var other = new DataModelTests.Server())
            using (var master = new ClusterConnection(false))
            {
                master.Connect("127.0.0.1", other.Port);
                master.Start();
                master.LoginSync("test", "", AppDefines.TspVersion, "test", 5);
                var create = new Properties();
                create.set("name", "render");
                create.set("backup", true);
                // Makes the other node a workgroup named "render" with backup set, which the
                // asserts after the join read back.
                Assert.False(master.SendSync(PacketType.Command, "admin.join-cluster", create, 5000).hasProperty("error"));

                proxy.Connect();
                ClusterDataModel cluster = ControlInterfaceManager.Instance.JoinClusterViaIpAddress("127.0.0.1:" + other.Port);
                Assert.Equal("render", cluster.Name);
                Assert.True(cluster.NodeModels[0].IsBackup);
                ControlInterfaceManager.Instance.GetLocalNodeInfo();
                // Each default is the opposite of the expected value, so a missing key fails the
                // assert; the same holds after leaving.
                Assert.False(UserDataHelper.Instance.LocalNodeInfo.getBoolean("private", true));
                Assert.Equal("render", UserDataHelper.Instance.LocalNodeInfo.getString("cluster-name", ""));

                string error;
                Assert.True(ControlInterfaceManager.Instance.MakePrivateNode(out error));
                ControlInterfaceManager.Instance.GetLocalNodeInfo();
                Assert.True(UserDataHelper.Instance.LocalNodeInfo.getBoolean("private", false));
                Assert.Equal("", UserDataHelper.Instance.LocalNodeInfo.getString("cluster-name", ""));
            }
        }

        /// <summary>The start-up's update check once it is due: the engine stand-in reaches no update server, the failure is logged and the check counts as made.</summary>
        [Fact]
        public void ADueUpdateCheckReportsTheServerFailureAndCountsAsMade()
        {
            proxy.Connect(); // LicenseManager reads the current licence's store IDs through the admin interface
            var settings = Ico.Properties.Settings.Default;
            // A 7-day interval with the last check 8 days back makes the check due.
            settings.CheckForUpdatesInterval = 7;
            settings.LastCheckedForUpdates = DateTime.Now.AddDays(-8);
            // Taken before the call, so the final assert shows the time was stamped during it.
            DateTime before = DateTime.Now;
            // The log level and file are changed so the message lands in a file under the server's
            // folder, and both are put back in finally.
            var level = Logger.LogFileLevel;
            var path = Logger.LogFilePath;
            Logger.LogFileLevel = Logger.LogLevel.warning;
            Logger.LogFilePath = Path.Combine(proxy.Dir, "update.log");
            try
            {
                Ico.AutoUpdate.CheckIfUpdateNeeded(false, true);
                Assert.Contains("Update check failed: Server connection failure.", File.ReadAllText(Logger.LogFilePath));
            }
            finally
            {
                Logger.LogFilePath = path;
                Logger.LogFileLevel = level;
            }
            // Checked after the finally block: the failed check still records its time.
            Assert.True(settings.LastCheckedForUpdates >= before);
        }
    }
}
