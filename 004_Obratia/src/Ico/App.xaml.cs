/*
 * Runs the WPF application's lifetime: startup loads translations and the log level, checks
 * pre-release expiry, shows a splash, then runs a single-instance check before starting the local
 * services and connecting to them. If another copy is already running, this copy reads the main
 * window handle from the static DevCache, raises that window, passes on the first command-line
 * argument, and shuts down without touching services. The DevCache and RunOnce objects are both
 * created in SingleApplicationRunningCheck, so RegisterWindowHandle and OnExit depend on that step
 * having run. On exit, a first instance disconnects clusters and helper connections, stops
 * services unless a setting says not to, saves the media browser and ends the process.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Obratia.Ico.DataModel;
using Obratia.Outrun.Utilities;
using Obratia.Outrun.Utilities.LocalSystem;
using System.Reflection;
using Obratia.Ico.EnvironmentMonitor;
using Obratia.Outrun.Utilities.Logging;
using Obratia.Outrun.Utilities.Localization;
using TranslationMarkupExtension;
using System.Windows.Data;
using System.Globalization;
using System.Linq;
using System.Management;
using Obratia.Ico.Notifications;

namespace Obratia.Ico
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Default view over the translation manager's languages; changing its current item
        /// switches the UI language through the handler added in OnStartup.
        /// </summary>
        public ICollectionView Languages { get; private set; }

        public App()
        {
        }

        /// <summary>
        /// Null until SingleApplicationRunningCheck creates it; RegisterWindowHandle writes the
        /// "windowHandle" entry and NotifyRunningInstance reads it.
        /// </summary>
        private static DevCache programCache;
        /// <summary>
        /// Started under a fixed name in SingleApplicationRunningCheck, and stopped either at once
        /// in a second instance or during OnExit.
        /// </summary>
        RunOnce singleton;
        /// <summary>
        /// Set when another instance is detected; OnStartup returns right after the check and
        /// OnExit skips all teardown when it is true.
        /// </summary>
        private bool isSecondInstance;
        /// <summary>
        /// Static so that code outside this class can reach the startup splash window.
        /// </summary>
        public static AboutWindow splash;
        /// <summary>
        /// Created only when a "-stdout" argument is passed.
        /// </summary>
        private Ico.EnvironmentMonitor.StdOutWindow stdout;

        /// <summary>
        /// Read only by PreReleaseBuildChecks, and only when one of IsAlpha, IsBeta or IsDev is
        /// true.
        /// </summary>
        public static DateTime ExpirationDate
        {
            get
            {
                return new DateTime(2016, 12, 31);
            }
        }

        /// <summary>
        /// IsAlpha, IsBeta and IsDev all return false, so PreReleaseBuildChecks never reaches its
        /// expiry comparison.
        /// </summary>
        public static bool IsAlpha
        {
            get
            {
                return false;
            }
        }

        public static bool IsBeta
        {
            get
            {
                return false;
            }
        }

        public static bool IsDev
        {
            get
            {
                return false;
            }
        }

        internal Obratia.Ico.License.LicenseUpdater LicenseUpdater
        {
            get
            {
                return Ico.License.LicenseUpdater.Instance;
            }
        }

        public static DevCache ProgramCache
        {
            get
            {
                return programCache;
            }
        }

        /// <summary>
        /// Gets the system's data execution prevention support policy for Episode.
        /// -1 means there's something wrong, or DEP is not enabled.
        /// </summary>
        /// <value></value>
        /// <returns>An integer representing the system's DEP setting.</returns>
        public static int DataExecutionPreventionSupportPolicy
        {
            get
            {
                // Stays -1 if the query returns no rows or no value can be parsed; if several rows
                // parse, the last one wins.
                int ret = -1;

                // WMI query on Win32_OperatingSystem for the single DEP policy column.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT DataExecutionPrevention_SupportPolicy FROM Win32_OperatingSystem");
                foreach (ManagementObject obj in searcher.Get())
                {
                    try
                    {
                        ret = int.Parse(obj.Properties["DataExecutionPrevention_SupportPolicy"].Value.ToString());
                    }
                    catch { }
                }

                return ret;
            }
        }

        public Obratia.Ico.UIState.UIStateManager UIStateManager
        {
            get
            {
                return Ico.UIState.UIStateManager.Instance;
            }
        }

        /// <summary>
        /// Make sure you pass a valid handle!
        /// </summary>
        /// <param name="mainWindowHandle"></param>
        public static void RegisterWindowHandle(IntPtr mainWindowHandle)
        {
            try
            {
                // Any failure, including a call made before programCache exists, shows the
                // exception and shuts the application down.
                programCache.AddObject("windowHandle", mainWindowHandle, false);
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message + "\n\n" + e.StackTrace + "\n\nApplication Exiting... Please contact support.", "Exception thrown");
                System.Windows.Application.Current.Shutdown();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            // A second copy owns none of the shared services, so it leaves them running.
            if (isSecondInstance)
            {
                Environment.Exit(0);
            }

            // Releases the single-instance claim before the slower teardown below.
            singleton.Stop();

            try
            {
                // Cluster models are disconnected only when a current cluster with a live
                // connection exists; each model is then disconnected and disposed before the
                // current cluster is left.
                if (ClusterManagerModel.Instance.CurrentCluster != null && ClusterManagerModel.Instance.CurrentCluster.ClusterConnection != null)
                {
                    foreach (ClusterDataModel cluster in ClusterManagerModel.Instance.ClusterDataModels)
                    {
                        //disconnect from all clusters before exiting
                        cluster.Disconnect();
                        cluster.Dispose();
                    }

                    ClusterManagerModel.Instance.DisconnectFromCurrentCluster();
                }

                if (AppHelperDataProvider.Instance != null)
                {
                    AppHelperDataProvider.Instance.Disconnect();
                }

                if (ControlInterfaceManager.Instance != null)
                {
                    ControlInterfaceManager.Instance.Disconnect();
                }

                // Each stop call has its own empty catch, so one failing service does not keep the
                // later ones from being asked to stop.
                if(!(bool)Ico.Properties.Settings.Default["DontShutDownOnExit"])
                {
                    //make sure all services are stopped
                    try
                    {
                        ServiceManager.StopApphelper();
                    }
                    catch { }
                    try
                    {
                        ServiceManager.StopNode();
                    }
                    catch { }
                    try
                    {
                        ServiceManager.StopIOServer();
                    }
                    catch { }
                    try
                    {
                        ServiceManager.StopClientProxy();
                    }
                    catch { }
                    try
                    {
                        ServiceManager.StopXMLRPCServer();
                    }
                    catch { }
                    try
                    {
                        ServiceManager.StopJSONRPCServer();
                    }
                    catch { }
                }

                // Inside the outer try, so an exception anywhere above skips this Dispose, while
                // serialization and exit below still run.
                ClusterManagerModel.Instance.Dispose();
            }
            catch
            {
            }

            Library.LibraryViewModel.SerializeMediaBrowser();

            // Ends the process directly with code 0 instead of returning to WPF's normal shutdown
            // path.
            Environment.Exit(0);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Create the TranslationProvider, pointing to the application's ResourceManager
            TranslationManager.Instance.TranslationProvider = new ResxTranslationProvider(
                "Obratia.Ico.Resources.Localization.Resources",
                // the name of the ResourceManager
                System.Reflection.Assembly.GetExecutingAssembly());

            // The handler is attached before the explicit en-US assignment, which sets the
            // starting language directly on the translation manager.
            Languages = CollectionViewSource.GetDefaultView(TranslationManager.Instance.Languages);
            Languages.CurrentChanged += (s, t) => TranslationManager.Instance.CurrentLanguage = (CultureInfo)Languages.CurrentItem;
            TranslationManager.Instance.CurrentLanguage = new CultureInfo("en-US");

            // Matches whole arguments case-insensitively; any one "-stdout" opens the output
            // window.
            var stdoutArgs = e.Args.Where(s => s.ToLower() == "-stdout");
            if (stdoutArgs.FirstOrDefault() != null)
            {
                stdout = new StdOutWindow();
                stdout.Show();
            }

            try
            {
                // The setting string is parsed by enum name; an empty or unknown name throws and
                // falls back to ERROR.
                Logger.LogFileLevel = (Logger.LogLevel)Enum.Parse(typeof(Logger.LogLevel), Ico.Properties.Settings.Default.LogFileLevel);
            }
            catch
            {
                Logger.LogFileLevel = Logger.LogLevel.ERROR; // default
                Logger.Log(Logger.LogLevel.ERROR, "Failure reading LogFileLevel from Obratia.Ico.Properties.Settings.Default; defaulting to Logger.LogLevel.ERROR.");
            }

            // The expiry check and the splash run even for a second copy, which has already asked
            // for shutdown by the time the isSecondInstance test returns, before the localizer or
            // any service is started.
            this.PreReleaseBuildChecks();

            this.ShowSplash();

            this.SingleApplicationRunningCheck(e);

            if (isSecondInstance)
            {
                return;
            }

            this.InitializeLocalizer();

            this.InitializeEpisodeSystemInterfaces(e);

            NotificationLoader.LoadNotifications();
        }

        private void PreReleaseBuildChecks()
        {
            // Shutdown only requests exit, so OnStartup carries on after this; the message is the
            // VersionExpired text followed by the build kind, such as "dev".
            if (Ico.App.IsAlpha || Ico.App.IsBeta || Ico.App.IsDev)
            {
                if (Ico.App.ExpirationDate < DateTime.Now)
                {
                    string str = string.Empty;
                    if (Ico.App.IsAlpha)
                    {
                        str = "alpha";
                    }
                    else if (Ico.App.IsBeta)
                    {
                        str = "beta";
                    }
                    else if (Ico.App.IsDev)
                    {
                        str = "dev";
                    }

                    MessageBox.Show(TranslationManager.Instance.GetStringResource("VersionExpired") + " " + str, TranslationManager.Instance.GetStringResource("ProductExpired"), MessageBoxButton.OK, MessageBoxImage.Information);
                    this.Shutdown();
                }
            }
        }

        /// <summary>
        /// Returns an array of args or null.
        /// Expected usage: instance of application is run with a -args "myArgs1 myArgs2..."
        /// </summary>
        /// <param name="e"></param>
        /// <param name="delimiter"></param>
        /// <returns></returns>
        private string[] GetArgs(StartupEventArgs e, string delimiter)
        {
            // Example: for Args {"-nodeargs", "a  b"} and delimiter "-nodeargs" the result is
            // {"a", "b"}; if the delimiter is absent the result is null, and if it is the last
            // argument, reading e.Args[i + 1] throws and the catch returns null.
            string[] args = null;
            try
            {
                for (int i = 0; i < e.Args.Count(); i++)
                {
                    if (e.Args[i].ToLower() == delimiter.ToLower())
                    {
                        // Splits on spaces and drops empty entries, so runs of spaces act as one
                        // separator.
                        args = e.Args[i + 1].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        break;
                    }
                }
            }
            catch
            {
                args = null;
            }

            return args;
        }

        /// <summary>
        /// The AutoStart flags are set by InitializeEpisodeSystemInterfaces: each is true unless
        /// its matching "-no..." switch was passed.
        /// </summary>
        public static bool AutoStartIOServer
        {
            get;
            set;
        }

        public static bool AutoStartNode
        {
            get;
            set;
        }

        public static bool AutoStartAppHelper
        {
            get;
            set;
        }

        public static bool AutoStartClientProxy
        {
            get;
            set;
        }

        public static bool AutoStartXmlRpcServer
        {
            get;
            set;
        }

        public static bool AutoStartJsonRpcServer
        {
            get;
            set;
        }

        private void InitializeEpisodeSystemInterfaces(StartupEventArgs e)
        {
            Logger.Log(Logger.LogLevel.INFO, this, "Starting client, setting up connections...");

            // Each service follows one pattern, in this order: IO server, node, app helper, client
            // proxy, XML-RPC, JSON-RPC; a "-noX" switch skips the start, otherwise the value after
            // "-Xargs" (or null) is passed on.
            var noIOServerArgs = e.Args.Where(s => s.ToLower() == "-noioserver");
            AutoStartIOServer = noIOServerArgs.FirstOrDefault() == null;
            if (AutoStartIOServer)
            {
                ServiceManager.StartIOServer(GetArgs(e, "-ioserverargs"));
            }

            var noNodeArgs = e.Args.Where(s => s.ToLower() == "-nonode");
            AutoStartNode = noNodeArgs.FirstOrDefault() == null;
            if (AutoStartNode)
            {
                ServiceManager.StartNode(GetArgs(e, "-nodeargs"));
            }

            var noAppHelperArgs = e.Args.Where(s => s.ToLower() == "-noapphelper");
            AutoStartAppHelper = noAppHelperArgs.FirstOrDefault() == null;
            if (AutoStartAppHelper)
            {
                ServiceManager.StartApphelper(GetArgs(e, "-apphelperargs"));
            }

            var noClientProxyArgs = e.Args.Where(s => s.ToLower() == "-noclientproxy");
            AutoStartClientProxy = noClientProxyArgs.FirstOrDefault() == null;
            if (AutoStartClientProxy)
            {
                ServiceManager.StartClientProxy(GetArgs(e, "-clientproxyargs"));
            }

            var noXmlRpcProxyArgs = e.Args.Where(s => s.ToLower() == "-noxmlrpcserver");
            AutoStartXmlRpcServer = noXmlRpcProxyArgs.FirstOrDefault() == null;
            if (AutoStartXmlRpcServer)
            {
                ServiceManager.StartXMLRPCServer(GetArgs(e, "-xmlrpcserverargs"));
            }

            var noJsonRpcProxyArgs = e.Args.Where(s => s.ToLower() == "-nojsonrpcserver");
            AutoStartJsonRpcServer = noJsonRpcProxyArgs.FirstOrDefault() == null;
            if (AutoStartJsonRpcServer)
            {
                ServiceManager.StartJSONRPCServer(GetArgs(e, "-jsonrpcserverargs"));
            }

            // connect to services
            try
            {
                // A failed admin connection is only logged; startup continues and still assigns
                // AdminControlInterface below.
                ControlInterfaceManager.Instance.Connect(AppDefines.LocalHostAddress, AppDefines.EpisodeClientProxyAdminPort);
            }
            catch (Exception res)
            {
                Logger.Log(Logger.LogLevel.FATAL, "Couldn't connect to admin: " + res.Message);
            }

            try
            {
                // If the first connect throws, one RestartApphelper attempt is made; only when
                // that also throws is the user told and shutdown requested.
                AppHelperDataProvider.Instance.Connect(AppDefines.LocalHostAddress, AppDefines.EpisodeApphelperPort);
            }
            catch
            {
                try
                {
                    AppHelperDataProvider.Instance.RestartApphelper();
                }
                catch (Exception res)
                {
                    Logger.Log(Logger.LogLevel.FATAL, "Couldn't connect to app helper: " + res);

                    MessageBox.Show(TranslationManager.Instance.GetStringResource("AppServerConnectFailed"));

                    // Shut down the app to avoid a resource flood.
                    this.Shutdown();
                    // Returns after asking for shutdown so none of the cluster setup below runs
                    // without an app helper.
                    return;
                }
            }

            ClientProxyDataProvider.Instance.Connection = ControlInterfaceManager.Instance.AdminControlInterface;

            // Starts as not connected; a saved joined cluster with both name and address replaces
            // it first, otherwise a saved submitting cluster with both is used.
            ClusterManagerModel.Instance.CurrentCluster = ClusterManagerModel.Instance.NotConnectedModel;

            // join last cluster if there is one
            if (!string.IsNullOrEmpty(Ico.Properties.Settings.Default.JoinedClusterName) && !string.IsNullOrEmpty(Ico.Properties.Settings.Default.JoinedClusterIpAddress))
            {
                ClusterManagerModel.Instance.CurrentCluster = ControlInterfaceManager.Instance.JoinClusterViaIpAddress(Ico.Properties.Settings.Default.JoinedClusterIpAddress);
            }
            else if (!string.IsNullOrEmpty(Ico.Properties.Settings.Default.SubmittingClusterName) && !string.IsNullOrEmpty(Ico.Properties.Settings.Default.SubmittingClusterIpAddress))
            {
                ClusterManagerModel.Instance.CurrentCluster = ControlInterfaceManager.Instance.GetClusterInfoFromIpAddress(Ico.Properties.Settings.Default.SubmittingClusterIpAddress);
            }

            // A local node marked "private" overrides whichever cluster was chosen above.
            if (UserDataHelper.Instance.LocalNodeInfo.getBoolean("private", false))
            {
                try
                {
                    ClusterManagerModel.Instance.CurrentCluster = ClusterManagerModel.Instance.PrivateNode;
                }
                catch (Exception res)
                {
                    Logger.Log(Logger.LogLevel.FATAL, "Couldn't connect to node: " + res.Message);
                }
            }
        }

        private void InitializeLocalizer()
        {
            // Fetching any text forces the Localizer to initialize before it is used elsewhere.
            Localizer.GetText("Initialize Localizer By Getting Text Here");
        }

        /// <summary>
        /// Message sent to the running main window after "settingsFile" has been cached; SW_RESTORE
        /// is the ShowWindow command that un-minimizes it.
        /// </summary>
        private const int WM_ARGS_READY = 1025;
        private const int SW_RESTORE = 9;
        /// <summary>
        /// We want to try and get the message to the existing process that we are in a message pump for
        /// version 4.0 of .NET has the ability to use MessagePump for running instances, using .NET 3.5.2
        /// we have some problems, so using raw win32 calls
        /// </summary>
        /// <param name="args"></param>
        static void NotifyRunningInstance(string[] args)
        {
            try
            {
                IntPtr mainWindowHandle = IntPtr.Zero;

                // Unboxing throws when no handle is cached, and the empty catch below then makes
                // the whole call do nothing.
                mainWindowHandle = (IntPtr)programCache.GetObject("windowHandle");

                if(mainWindowHandle != IntPtr.Zero)
                {
                    // A minimized window is restored first so that bringing it to the foreground
                    // shows it.
                    if (Win32.IsIconic(mainWindowHandle))
                    {
                        Win32.ShowWindow(mainWindowHandle, SW_RESTORE);
                    }

                    Win32.SetForegroundWindow(mainWindowHandle);
                    Win32.UpdateWindow(mainWindowHandle);

                    // Normally, when windows is assigned a file with a file association,
                    // args[1] is the full file path.
                    string[] commandArgs = Environment.GetCommandLineArgs();
                    // Uses this process's own command line, where index 0 is the executable, not
                    // the args parameter; only the first real argument is passed on.
                    if (commandArgs.Length > 1)
                    {
                        // Cached before SendMessage, so the receiving window can read
                        // "settingsFile" when the message arrives.
                        programCache.AddObject("settingsFile", commandArgs[1], false);
                        Win32.SendMessage(mainWindowHandle, WM_ARGS_READY, IntPtr.Zero, IntPtr.Zero);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        
        private void ShowSplash()
        {
            // Kept in the static splash field; shown with its progress indicator visible and no
            // window border.
            splash = new AboutWindow();
            splash.ProgressVisibility = System.Windows.Visibility.Visible;
            splash.WindowStyle = System.Windows.WindowStyle.None;
            splash.Show();
        }

        private void SingleApplicationRunningCheck(StartupEventArgs e)
        {
            // Both objects are created here, so RegisterWindowHandle, NotifyRunningInstance and
            // OnExit all rely on this step.
            programCache = new DevCache();
            singleton = new RunOnce();

            RunOnce.Result returnFromSingleton = singleton.Start("Episode6");

            // Both "already running" results are handled the same way; AppNotRunning lets startup
            // continue, and Shutdown here only requests exit, which is why OnStartup checks
            // isSecondInstance afterwards.
            switch (returnFromSingleton)
            {
                case RunOnce.Result.AppNotRunning:
                    break;

                case RunOnce.Result.CurrentUserRunningApp:
                    isSecondInstance = true;
                    NotifyRunningInstance(e.Args);
                    singleton.Stop();
                    System.Windows.Application.Current.Shutdown();
                    break;

                case RunOnce.Result.OtherUserRunningApp:

                    isSecondInstance = true;
                    NotifyRunningInstance(e.Args);
                    singleton.Stop();
                    System.Windows.Application.Current.Shutdown();

                    break;
            }
        }
    }
}
