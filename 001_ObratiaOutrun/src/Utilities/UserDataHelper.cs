using System;

namespace Obratia.Outrun.Utilities
{
    /// <summary>
    /// What the GUI knows about its own machine: the local node (as the client proxy reports it)
    /// and the id this client gives itself when it logs in to a cluster.
    /// </summary>
    public class UserDataHelper
    {
        public static readonly UserDataHelper Instance = new UserDataHelper();

        private UserDataHelper()
        {
            LocalNodeID = string.Empty;
            LocalNodeInfo = new Properties();
            ClientID = Environment.UserName + "@" + Environment.MachineName + "-" + Guid.NewGuid().ToString("N");
        }

        /// <summary>The node id the client proxy's admin.login answered.</summary>
        public string LocalNodeID { get; set; }

        /// <summary>The "info" of the local node from admin.get-info.</summary>
        public Properties LocalNodeInfo { get; set; }

        /// <summary>One id per run of the GUI, sent with each cluster login.</summary>
        public string ClientID { get; private set; }
    }
}
