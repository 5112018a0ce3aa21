using System.Windows;
using Obratia.Outrun;

namespace Obratia.Ico.DataModel
{
    using Properties = Obratia.Outrun.Properties;
    /// <summary>
    /// This class is the central communication class for the VCP application. All VCP communications to and from the VCP proxy should pass through this
    /// </summary>
    public sealed class ClientProxyDataProvider
    {
        /// <summary>
        /// Created eagerly by the static initializer, so every caller shares one instance and one
        /// connection slot.
        /// </summary>
        private static readonly ClientProxyDataProvider _instance = new ClientProxyDataProvider();
        /// <summary>
        /// Singleton connection to the Vantage Control Proxy (Node)
        /// </summary>
        public static ClientProxyDataProvider Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Null until assigned through Connection; while null, sync sends report an error and async
        /// sends are dropped.
        /// </summary>
        ClusterConnection _connection;

        private ClientProxyDataProvider()
        {
        }

        /// <summary>
        /// Returns false and shows a message box when the proxy reply carries an "error" entry,
        /// including when no connection is set.
        /// </summary>
        public bool SetCacheResourcePath(string newPath)
        {
            Properties properties = new Properties();

            properties.set("base-path", newPath);

            Properties responseProperties = SendCommandSync("proxy.admin.cache.set", properties);

            if (responseProperties.hasProperty("error"))
            {
                new System.Action(() => MessageBox.Show("Failed to set resource path: " + responseProperties.getString("error", string.Empty) + ". Resouce path will be reset to last working path.", "Error", MessageBoxButton.OK, MessageBoxImage.Error))();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends a command to the vantage proxy without a timeout.
        /// </summary>
        /// <param name="command">Full path command</param>
        /// <param name="commandArguments">Command arguments to specify</param>
        /// <returns>Properties associated with the controlled response packet</returns>
        public Properties SendCommandSync(string command, Properties commandArguments)
        {
            // A timeout of -1 is passed through to the connection to mean no timeout.
            Properties response = SendCommandSync(command, commandArguments, -1);

            return response;
        }

        /// <summary>
        /// Never throws for send failures: any exception becomes an "error" entry in the returned
        /// Properties, and the user sees a message box.
        /// </summary>
        public Properties SendCommandSync(string command, Properties commandArguments, int milliTimeout)
        {
            Properties responseProperties = new Properties();

            bool success = false;
            string error = string.Empty;

            // With no connection, success stays false and an "error" entry is added to the
            // returned Properties before the message box is shown.
            if (_connection != null)
            {
                try
                {
                    responseProperties = _connection.SendSync(PacketType.COMMAND, command, commandArguments, milliTimeout);
                    success = true;
                }
                catch (System.Exception e)
                {
                    error = e.Message;
                    // Callers check for this "error" key to detect failure, as
                    // SetCacheResourcePath does.
                    responseProperties.set("error", error);
                }
            }
            else
            {
                error = "No connection";
                responseProperties.set("error", error);
            }

            if (!success)
            {
                // Status command failure errors are handled elsewhere.
                if (command != "proxy.node.status.tasks2")
                {
                    // The delegate shows the error; only it, not SendCommandSync, names WPF types.
                    new System.Action(() => MessageBox.Show("SendSync error: command = '" + command + "' error = '" + error + "'", "System Communication Error", MessageBoxButton.OK, MessageBoxImage.Hand))();
                }
            }

            return responseProperties;
        }

        /// <summary>
        /// Sends a command to the vantage proxy asynchronously.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="commandArguments"></param>
        public void SendCommandAsync(string command, Properties commandArguments)
        {
            // Fire-and-forget: with no connection the command is silently dropped and no error is
            // shown.
            if (_connection != null)
            {
                _connection.Send(PacketType.COMMAND, command, commandArguments);
            }
        }

        public ClusterConnection Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }
    } // End Class
} // End Namespace
