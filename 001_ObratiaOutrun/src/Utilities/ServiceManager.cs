/*
 * Each start, stop or restart opens a ServiceController on the named service and runs a small
 * decision inside Control, which turns exceptions into a return code and a message; startup mode
 * and account are changed through WMI Win32_Service methods in InvokeWmi, whose return value
 * becomes the code. Waits for Running or Stopped last up to 30 seconds. The per-service wrappers
 * only bind a name constant to Start, Stop or Restart.
 */
using System;
using System.ComponentModel;
using System.Management;
using System.ServiceProcess;

namespace Obratia.Outrun.Utilities.LocalSystem
{
    /// <summary>
    /// Starts, stops and sets up the six back-end services through the Windows service control
    /// manager (and WMI for startup mode and account). Where the service manager cannot be reached
    /// (no such service, no SCM on this host) the call reports that in its return code or status.
    /// </summary>
    public static class ServiceManager
    {
        /// <summary>The codes of the Win32_Service methods that this class and its callers name.</summary>
        public enum ServiceReturnCode
        {
            /// <summary>
            /// Values match Win32_Service method results, so a WMI return value can be cast
            /// straight to this type; codes not named here still come through as plain numbers.
            /// </summary>
            Success = 0,
            ServiceSuccessful = Success,
            NotSupported = 1,
            AccessDenied = 2,
            ServiceNotActive = 6,
            ServiceRequestTimeout = 7,
            UnknownError = 8,
            ServiceAlreadyRunning = 10,
            ServiceDisabled = 14
        }

        public enum ServiceStartupMode
        {
            Unknown,
            Automatic,
            Manual,
            Disabled
        }

        public enum AccoutType
        {
            localSystem,
            user
        }

        public const string NodeService = "Episode Node Service";
        public const string IOServerService = "Episode IOserver Service";
        public const string ApphelperService = "Episode Assistant Service";
        public const string ClientProxyService = "Episode Client Proxy Service";
        public const string XMLRPCService = "Episode XML-RPC Service";
        public const string JSONRPCService = "Episode JSON-RPC Service";

        /// <summary>
        /// Upper bound for each WaitForStatus; a wait that runs out throws and Control reports
        /// ServiceRequestTimeout.
        /// </summary>
        static readonly TimeSpan timeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Start wrappers pass their args through unchanged; the stop wrappers need none.
        /// </summary>
        public static ServiceReturnCode StartNode(string[] args) { return Start(NodeService, args); }
        public static ServiceReturnCode StartIOServer(string[] args) { return Start(IOServerService, args); }
        public static ServiceReturnCode StartApphelper(string[] args) { return Start(ApphelperService, args); }
        public static ServiceReturnCode StartClientProxy(string[] args) { return Start(ClientProxyService, args); }
        public static ServiceReturnCode StartXMLRPCServer(string[] args) { return Start(XMLRPCService, args); }
        public static ServiceReturnCode StartJSONRPCServer(string[] args) { return Start(JSONRPCService, args); }

        public static ServiceReturnCode StopNode() { return Stop(NodeService); }
        public static ServiceReturnCode StopIOServer() { return Stop(IOServerService); }
        public static ServiceReturnCode StopApphelper() { return Stop(ApphelperService); }
        public static ServiceReturnCode StopClientProxy() { return Stop(ClientProxyService); }
        public static ServiceReturnCode StopXMLRPCServer() { return Stop(XMLRPCService); }
        public static ServiceReturnCode StopJSONRPCServer() { return Stop(JSONRPCService); }

        /// <summary>
        /// Restart wrappers exist only for the node, assistant and client proxy; on failure errMsg
        /// carries the service name and the exception text.
        /// </summary>
        public static ServiceReturnCode RestartNode(out string errMsg) { return Restart(NodeService, out errMsg); }
        public static ServiceReturnCode RestartApphelper(out string errMsg) { return Restart(ApphelperService, out errMsg); }
        public static ServiceReturnCode RestartClientProxy(out string errMsg) { return Restart(ClientProxyService, out errMsg); }

        /// <summary>
        /// Starts the service unless it runs already, and waits until it runs.
        /// </summary>
        public static ServiceReturnCode Start(string aService, string[] args)
        {
            string errMsg;
            return Control(aService, sc =>
            {
                // A disabled service is reported as such before its status is looked at.
                if (sc.StartType == ServiceStartMode.Disabled)
                    return ServiceReturnCode.ServiceDisabled;
                if (sc.Status == ServiceControllerStatus.Running)
                    return ServiceReturnCode.ServiceAlreadyRunning;
                // A null args array is replaced by an empty one, so the service gets no start
                // parameters.
                sc.Start(args ?? new string[0]);
                sc.WaitForStatus(ServiceControllerStatus.Running, timeout);
                return ServiceReturnCode.Success;
            }, out errMsg);
        }

        /// <summary>
        /// Stops the service if it runs, and waits until it has stopped.
        /// </summary>
        public static ServiceReturnCode Stop(string aService)
        {
            string errMsg;
            return Control(aService, sc =>
            {
                // Only Stopped counts as not active; a service that is pending or paused is asked
                // to stop.
                if (sc.Status == ServiceControllerStatus.Stopped)
                    return ServiceReturnCode.ServiceNotActive;
                sc.Stop();
                sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                return ServiceReturnCode.Success;
            }, out errMsg);
        }

        /// <summary>
        /// Stops the service when it runs, then starts it again.
        /// </summary>
        public static ServiceReturnCode Restart(string aService, out string errMsg)
        {
            return Control(aService, sc =>
            {
                if (sc.StartType == ServiceStartMode.Disabled)
                    return ServiceReturnCode.ServiceDisabled;
                // Any status other than Stopped, pending states included, leads to a stop and a
                // wait, so the start below is reached only once the service has stopped.
                if (sc.Status != ServiceControllerStatus.Stopped)
                {
                    sc.Stop();
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                }
                // Restart passes no start arguments, unlike Start.
                sc.Start();
                sc.WaitForStatus(ServiceControllerStatus.Running, timeout);
                return ServiceReturnCode.Success;
            }, out errMsg);
        }

        /// <summary>
        /// The service's status; 0 (no ServiceControllerStatus) when the service manager can't tell.
        /// </summary>
        public static ServiceControllerStatus ServiceStatus(string aService)
        {
            try
            {
                using (ServiceController sc = new ServiceController(aService))
                    return sc.Status;
            }
            catch (Exception)
            {
                // 0 names no ServiceControllerStatus member (they start at Stopped = 1), so
                // callers can tell "unknown" from every real state.
                return (ServiceControllerStatus)0;
            }
        }

        public static ServiceStartupMode GetServiceStartupMode(string aService)
        {
            try
            {
                using (ServiceController sc = new ServiceController(aService))
                {
                    // Boot and System start types match no case and end up as Unknown, as do
                    // errors reading the service.
                    switch (sc.StartType)
                    {
                        case ServiceStartMode.Automatic: return ServiceStartupMode.Automatic;
                        case ServiceStartMode.Manual: return ServiceStartupMode.Manual;
                        case ServiceStartMode.Disabled: return ServiceStartupMode.Disabled;
                    }
                }
            }
            catch (Exception)
            {
            }
            return ServiceStartupMode.Unknown;
        }

        public static ServiceReturnCode SetServiceStartupMode(string aService, ServiceStartupMode aMode)
        {
            // The mode's name is what ChangeStartMode receives, so Automatic, Manual and Disabled
            // go across as those words.
            return InvokeWmi(aService, "ChangeStartMode", new object[] { aMode.ToString() });
        }

        /// <summary>
        /// Runs the service as LocalSystem or as the given user (".\user" when no domain is named).
        /// </summary>
        public static ServiceReturnCode SetServiceAccout(string aService, AccoutType aType, string aUserName, string aPassword)
        {
            string account = "LocalSystem";
            string password = "";
            if (aType == AccoutType.user)
            {
                account = aUserName.Contains("\\") || aUserName.Contains("@") ? aUserName : ".\\" + aUserName;
                password = aPassword;
            }
            // Change takes eleven arguments; the seventh and eighth are the account and its
            // password, and each null leaves that setting unchanged.
            return InvokeWmi(aService, "Change", new object[] { null, null, null, null, null, null, account, password, null, null, null });
        }

        static ServiceReturnCode Control(string aService, Func<ServiceController, ServiceReturnCode> aAction, out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                // The controller reads the service lazily, so a missing service or a denied
                // request throws inside the action, where the catches below see it.
                using (ServiceController sc = new ServiceController(aService))
                    return aAction(sc);
            }
            catch (System.ServiceProcess.TimeoutException e)
            {
                errMsg = aService + ": " + e.Message;
                return ServiceReturnCode.ServiceRequestTimeout;
            }
            catch (Exception e)
            {
                errMsg = aService + ": " + e.Message;
                Win32Exception w = e.InnerException as Win32Exception;
                // An inner Win32 error 5 (access denied) becomes AccessDenied; every other
                // failure, a missing service included, is UnknownError.
                return w != null && w.NativeErrorCode == 5 ? ServiceReturnCode.AccessDenied : ServiceReturnCode.UnknownError;
            }
        }

        static ServiceReturnCode InvokeWmi(string aService, string aMethod, object[] aArgs)
        {
            try
            {
                // The service name is placed between single quotes in the WMI object path, and the
                // method's return value is converted to a code.
                using (ManagementObject service = new ManagementObject("Win32_Service.Name='" + aService + "'"))
                    return (ServiceReturnCode)Convert.ToInt32(service.InvokeMethod(aMethod, aArgs));
            }
            catch (ManagementException e)
            {
                // WMI access denial maps to AccessDenied; other WMI faults and any other exception
                // give UnknownError.
                return e.ErrorCode == ManagementStatus.AccessDenied ? ServiceReturnCode.AccessDenied : ServiceReturnCode.UnknownError;
            }
            catch (Exception)
            {
                return ServiceReturnCode.UnknownError;
            }
        }
    }
}
