/*
 * Manages one shared admin connection from the desktop UI to a local cluster service and sends
 * named commands over it. Connect opens a ClusterConnection, logs in, and records the local node's
 * ID and info. The public operations (licenses, shares, scheduling, history, cache, joining
 * clusters) build a Properties argument set and call SendCommand. SendCommand is the recovery
 * path: if the connection is missing or a send throws, it restarts the service, reconnects and
 * resends once, and shuts the application down if that also fails. All state lives in the single
 * Instance, so every caller shares the same connection, remembered address and discovery data
 * source.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using Obratia.Outrun;
using Obratia.Outrun.Utilities;
using Obratia.Outrun.Utilities.LocalSystem;
using Obratia.Outrun.Utilities.Logging;

namespace Obratia.Ico.DataModel
{
  using Properties = Obratia.Outrun.Properties;
  /// <summary>
  /// Holds the single admin connection and the address it was opened with; every command method
  /// depends on that connection having been set by Connect or by the AdminControlInterface setter.
  /// </summary>
  public class ControlInterfaceManager
  {

    #region Member Variables


      // Singleton

    private static readonly ControlInterfaceManager instance = new ControlInterfaceManager();


    // Node IP Data

    private String adminIP;
    /// <summary>
    /// Both fields are overwritten on every Connect call. RestartNode reconnects to them, and
    /// RestartService compares adminPort to choose which service to restart.
    /// </summary>
    private String adminPort;


    // Control Interface Members

    private ClusterConnection adminControlInterface;
    

    // Bonjour INfo

    private BonjourDataSource _bonjourDataSource;




    #endregion

    #region Constructor

    /// <summary>
    /// Private so that no code outside this class can create a second manager; all callers go
    /// through Instance.
    /// </summary>
    private ControlInterfaceManager()
    {
    }

    #endregion

    #region Accessors

    /// <summary>
    /// Lets other code read or replace the live connection directly. Disconnect and the discovery
    /// methods act on whatever connection this holds at the time.
    /// </summary>
    public ClusterConnection AdminControlInterface
    {
        get { return adminControlInterface; }
        set { adminControlInterface = value; }
    }

    #endregion

    #region Singleton Accessor

    /// <summary>
    /// Always returns the same object, so connection state is shared application-wide.
    /// </summary>
    public static ControlInterfaceManager Instance
    {
        get { return instance; }            
    }

    #endregion

    #region Methods

    #region Connections

    /// <summary>
    /// Opens and logs in the admin connection, retrying through service restarts. It returns true
    /// on a successful login and false on a login error. When every attempt throws, it shows an
    /// error and shuts the application down, then still returns false.
    /// </summary>
    public bool Connect(String ip, String port)
    {
      this.adminIP    = ip;
      this.adminPort  = port;

      // Pre-decrement makes the loop run three times: retries becomes 3, 2 and 1 and passes the
      // test, and then reaches 0 and stops.
      int retries = 4;
      while( --retries > 0 )
      {
        // Clears any connection left from a previous attempt or session, so each attempt starts
        // from a fresh ClusterConnection with its own handler subscriptions.
        Disconnect();

        // Connect Control Interface

        adminControlInterface = new ClusterConnection();

        // Handlers are attached before the connection is opened. They log entries, drop the
        // connection on an unrequested disconnect, and refresh node info on status packets.
        adminControlInterface.OnConnectionLogEntry += new ClusterConnection.ConnetionLogEntryHandler(connection_OnConnectionConnetionLogEntry);
        adminControlInterface.OnConnected += new ClusterConnection.ConnectedHandler(adminControlInterface_OnConnected);
        adminControlInterface.OnDisconnect += new ClusterConnection.DisconnectHandler(adminControlInterface_OnDisconnect);
        adminControlInterface.OnPacketReceived += new ClusterConnection.PacketHandler(adminControlInterface_OnPacketReceived);

        try 
        {
          // Connect and Start must both succeed before the login command can be sent; an exception
          // from either goes to the catch and is retried.
          adminControlInterface.Connect(adminIP, adminPort);           
          adminControlInterface.Start();
          
          Properties loginArgs = new Properties();
          // The login identifies the user by the lowercased operating-system account name.
          loginArgs.set("username", Environment.UserName.ToLower());
          loginArgs.set("password", adminControlInterface.CreateEncodedPassword(""));
          // The login is sent directly on this connection, so a failing login lands in the catch
          // below and is retried by this loop.
          Properties x = adminControlInterface.SendSync(PacketType.PT_COMMAND, "admin.login", loginArgs, -1);
          
          Console.WriteLine("Login Props: " + x);
      
          // An error answer to the login is final: it returns false at once, with no retry, no
          // service restart and no shutdown dialog.
          if( x.hasProperty("error") )
          {
            Console.WriteLine("Admin Control Login Failed: " + x.getString("error", ""));
            return false;
          }
          
          // The node ID comes from the login reply and defaults to empty. Node info is then
          // fetched with a separate command.
          UserDataHelper.Instance.LocalNodeID = x.getString("node-id", String.Empty);
          GetLocalNodeInfo();
           
          return true;
        }
        catch
        {
          // try restarting service and retry
          String errmsg;
          // Any exception triggers a service restart before the next attempt. RestartService also
          // disconnects, and its result decides whether looping continues.
          if( RestartService(out errmsg) == ServiceManager.ServiceReturnCode.ServiceDisabled )
          {
            break; // don't retry if service is disables
          }
        }
      }

      // Reached when all three attempts fail or the service is disabled; the application is shut
      // down and false is still returned to the caller.
      // The delegate shows the error and shuts the application down; only it, not Connect, names WPF types.
      new Action(() => {
      MessageBox.Show("Unable to connect to Episode Node or ClientProxy, Episode must exit. Please contact Obratia Customer Service to report this error.", "Error", 
        MessageBoxButton.OK, MessageBoxImage.Error);

      Application.Current.Shutdown();
      })();
      return false;
    }

    #region Notification Handling

    private void adminControlInterface_OnConnected(ClusterConnection aClusterConnection)
    {
      Console.WriteLine("Admin control interface is open");
    }
   
    /// <summary>
    /// Only a disconnect not requested through Disconnect disposes and clears the connection.
    /// Because the field becomes null, the next SendCommand takes its restart-and-reconnect path.
    /// </summary>
    private void adminControlInterface_OnDisconnect(ClusterConnection aClusterConnection)
    {
      if( aClusterConnection.UserDisconnect == false )
      {
          adminControlInterface.Dispose();
          adminControlInterface = null;              
      }  
    }
    /// <summary>
    /// Reacts to two named notifications by refreshing local node info. It returns true for every
    /// packet, whatever its type or name.
    /// </summary>
    private bool adminControlInterface_OnPacketReceived(ClusterConnection aClusterConnection, PacketType aType, String aName, Properties aProps)
    {
      if( aType != 0 )
      {
        if( aName.Equals("admin.ready") )
        {
            // The refresh is queued on the ClusterManagerModel dispatcher rather than run inline,
            // so the command it sends and the LocalNodeInfo update happen on that dispatcher's
            // thread and not inside this packet callback.
            ClusterManagerModel.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                { 
                    GetLocalNodeInfo();                
                }));            
        }
        else if( aName.Equals("admin.became-master") )
        {
            ClusterManagerModel.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                { 
                    GetLocalNodeInfo();
                }));            
        }
      }

      return true;
    }

    /// <summary>
    /// Forwards connection log text to the application logger at Info level.
    /// </summary>
    private void connection_OnConnectionConnetionLogEntry(string message)
    {
        Logger.Log(Logger.LogLevel.Info, message);
    }

    #endregion

    /// <summary>
    /// Stores the local node's info on UserDataHelper, using a 1000 ms timeout instead of the
    /// default -1 used by most commands.
    /// </summary>
    public void GetLocalNodeInfo()
    {
        // Get Local Node Info through our connection since the ProxyDB doesn't have info about the local node     
        Properties node = SendCommand("admin.get-info", new Properties(), 1000);
        // A null reply or a reply without "info" stores an empty Properties, so LocalNodeInfo is
        // set to a non-null value whenever this method completes.
        if ((node != null) && (node.hasProperty("info"))) 
        {
            UserDataHelper.Instance.LocalNodeInfo = node.getProperties("info");
        }
        else
        {
            UserDataHelper.Instance.LocalNodeInfo = new Properties();
        }                   
    }

    /// <summary>
    /// Tears down the current connection if there is one and always returns true. Discovery is
    /// stopped first because DeactivateBonjourUpdates unsubscribes from adminControlInterface,
    /// which must still be non-null at that point.
    /// </summary>
    public bool Disconnect()
    {
      if( adminControlInterface != null )
      {
          // Close Control Connections

          DeactivateBonjourUpdates();        

          // The flag is set before Stop so that the OnDisconnect handler, if it runs, skips its
          // own Dispose and leaves disposal to this method.
          adminControlInterface.UserDisconnect = true;
          adminControlInterface.Stop();
          adminControlInterface.Dispose();
          adminControlInterface = null;          
      }    
        
      return true;
    }

    #endregion

    #region Bonjour


    /// <summary>
    /// Queries a cluster by name and converts the reply into a ClusterDataModel with one NodeModel
    /// per listed node. On any failure it shows a message box and returns null.
    /// </summary>
    public ClusterDataModel GetClusterInfoFromName(String name, String address)
    {
        Properties cResponse = Instance.GetClusterNodeInfoFromName(name);

        // A null reply can come from SendCommand when no response was obtained.
        if (cResponse == null)
        {
            new Action(() => MessageBox.Show("Unable to locate the specified cluster.", "Cluster Infromation Error", MessageBoxButton.OK, MessageBoxImage.Error))();
            return null;
        }

        if (cResponse.hasProperty("error"))
        {
            new Action(() => MessageBox.Show("Unable to query the specified cluster: " + cResponse.getString("error", ""), "Cluster Infromation Error", MessageBoxButton.OK, MessageBoxImage.Error))();
            return null;
        }

        // The default of true means a reply that lacks a "private" flag is treated as private and
        // rejected; only an explicit false gets past this check.
        if (cResponse.getBoolean("private", true))
        {
            new Action(() => MessageBox.Show("The specified cluster is private.", "Cluster Unavailable Error", MessageBoxButton.OK, MessageBoxImage.Error))();
            return null;
        }

        ClusterDataModel cm = new ClusterDataModel();
        cm.Name = name;
        cm.ClusterAddress = address;
        // The port is this fixed value for every cluster built here, whatever the reply contains.
        cm.ClusterPort = "40420";

        cm.IsPrivateCluster = false;
        cm.Tsp = AppDefines.TspVersion;
        
        // Each list entry is cast to Properties by the foreach. Every node becomes a non-discovery
        // NodeModel.
        List<IProperty> nodes = cResponse.getList("nodes");

        foreach (Properties node in nodes)
        {
            NodeModel nm = new NodeModel();

            nm.ID = node.getString("id", String.Empty);
            // The node ID fills the ID, HostName and Name fields alike.
            nm.HostName = nm.ID;
            nm.Name = nm.ID;
            nm.IsBackup = (node.getProperty("is-backup") as PropertyBool).Value;
            nm.IsFromBonjour = false;
            nm.Host = node.getString("host", String.Empty);
            nm.NumberOfSlots = node.getInt("num-job-slots", 0).ToString();

            nm.IsMaster = (nm.Host == cm.ClusterAddress);

            try
            {
                // A missing or non-numeric port makes long.Parse throw. The empty catch then
                // leaves Port at the value the new NodeModel already had.
                nm.Port = long.Parse(node.getString("port", String.Empty));
            }
            catch
            {
            }

            Properties machineInfo = node.getProperties("machine-info");
            // Only nodes whose machine info has a kernel name get an icon. One specific
            // kernel-name value selects the Mac icon; any other value selects the Windows icon; no
            // kernel name leaves IconPath unset.
            if ((machineInfo != null) && machineInfo.hasProperty("kernel-name"))
            {
                if (machineInfo.getString("kernel-name", String.Empty).Equals("Darwin"))
                {
                    nm.IconPath = "Images/MacIcon16.png";
                }
                else
                {
                    nm.IconPath = "Images/WindowsIcon16.png";
                }
            }          

            cm.NodeModels.Add(nm);
        }

        return cm;
    }

    /// <summary>
    /// Same checks and node conversion as GetClusterInfoFromName, but the lookup is by host address
    /// and the cluster name is taken from the reply's "cluster-name".
    /// </summary>
    public ClusterDataModel GetClusterInfoFromIpAddress(String ipAddress)
    {
        Properties cResponse = Instance.GetClusterNodeInfoFromIpAddress(ipAddress);

        if (cResponse == null)
        {
            new Action(() => MessageBox.Show("Unable to locate the specified cluster.", "Cluster Infromation Error", MessageBoxButton.OK, MessageBoxImage.Error))();
            return null;
        }

        if (cResponse.hasProperty("error"))
        {
            new Action(() => MessageBox.Show("Unable to query the specified cluster: " + cResponse.getString("error", ""), "Cluster Infromation Error", MessageBoxButton.OK, MessageBoxImage.Error))();
            return null;
        }

        if (cResponse.getBoolean("private", true))
        {
            new Action(() => MessageBox.Show("The specified cluster is private.", "Cluster Unavailable Error", MessageBoxButton.OK, MessageBoxImage.Error))();
            return null;
        }

        ClusterDataModel cm = new ClusterDataModel();
        cm.Name = cResponse.getString("cluster-name", string.Empty);      
        cm.ClusterAddress = ipAddress;
        cm.ClusterPort = "40420";

        cm.IsPrivateCluster = false;
        cm.Tsp = AppDefines.TspVersion;

        List<IProperty> nodes = cResponse.getList("nodes");

        foreach (Properties node in nodes)
        {
            NodeModel nm = new NodeModel();

            nm.ID = node.getString("id", String.Empty);
            nm.HostName = nm.ID;
            nm.Name = nm.ID;
            nm.IsBackup = (node.getProperty("is-backup") as PropertyBool).Value;
            nm.IsFromBonjour = false;
            nm.Host = node.getString("host", String.Empty);
            nm.NumberOfSlots = node.getInt("num-job-slots", 0).ToString();

            nm.IsMaster = (nm.Host == cm.ClusterAddress);

            try
            {
                nm.Port = long.Parse(node.getString("port", String.Empty));
            }
            catch
            {
            }

            Properties machineInfo = node.getProperties("machine-info");
            if ((machineInfo != null) && machineInfo.hasProperty("kernel-name"))
            {
                if (machineInfo.getString("kernel-name", String.Empty).Equals("Darwin"))
                {
                    nm.IconPath = "Images/MacIcon16.png";
                }
                else
                {
                    nm.IconPath = "Images/WindowsIcon16.png";
                }
            }

            cm.NodeModels.Add(nm);
        }

        return cm;
    }

    /// <summary>
    /// Queries the cluster at an address, rejects missing, erroring or private clusters, then asks
    /// the local service to join it. It returns the model built from the pre-join query reply, or
    /// null after showing an error.
    /// </summary>
    public ClusterDataModel JoinClusterViaIpAddress(String ipAddress)
    {
        Properties cResponse = Instance.GetClusterNodeInfoFromIpAddress(ipAddress);

        if (cResponse == null)
        {
            new Action(() => MessageBox.Show("Unable to locate the specified cluster.", "Cluster Infromation Error", MessageBoxButton.OK, MessageBoxImage.Error))();
            return null;
        }

        if (cResponse.hasProperty("error"))
        {
            new Action(() => MessageBox.Show("Unable to query the specified cluster: " + cResponse.getString("error", ""), "Cluster Infromation Error", MessageBoxButton.OK, MessageBoxImage.Error))();
            return null;
        }

        if (cResponse.getBoolean("private", true))
        {
            new Action(() => MessageBox.Show("The specified cluster is private.", "Cluster Unavailable Error", MessageBoxButton.OK, MessageBoxImage.Error))();
            return null;
        }

        // The join is by host rather than by name, with mdns off, search on and not as a backup.
        // JoinCluster uses the opposite pattern: by name with mdns on.
        String errorMessage = String.Empty;
        Properties joinProps = new Properties();
        joinProps.set("name", String.Empty);
        joinProps.set("host", ipAddress);
        joinProps.set("mdns", false);
        joinProps.set("search", true);
        joinProps.set("backup", false);
        Properties joinResponse = Instance.SendCommand("admin.join-cluster", joinProps);
        if (joinResponse == null)
        {
            errorMessage = "No response from system.";
        }
        else if (joinResponse.hasProperty("error"))
        {
            errorMessage = joinResponse.getString("error", String.Empty);
        }

        // A null reply becomes a fixed message. An error reply uses the service's text. Either
        // way, the user sees it and null is returned.
        if (!String.IsNullOrEmpty(errorMessage))
        {
            new Action(() => MessageBox.Show(errorMessage, "Failed To Join Cluster", MessageBoxButton.OK, MessageBoxImage.Error))();
            return null;
        }

        // The returned model reflects the cluster as queried before joining; the join reply is
        // used only to detect errors.
        ClusterDataModel cm = new ClusterDataModel();
        cm.Name = cResponse.getString("cluster-name", string.Empty);
        cm.ClusterAddress = ipAddress;
        cm.ClusterPort = "40420";

        cm.IsPrivateCluster = false;
        cm.Tsp = AppDefines.TspVersion;

        List<IProperty> nodes = cResponse.getList("nodes");
        foreach (Properties node in nodes)
        {
            NodeModel nm = new NodeModel();
            nm.ID = node.getString("id", String.Empty);
            nm.HostName = nm.ID;
            nm.Name = nm.ID;
            nm.IsBackup = (node.getProperty("is-backup") as PropertyBool).Value;
            nm.IsFromBonjour = false;
            nm.Host = node.getString("host", String.Empty);
            nm.NumberOfSlots = node.getInt("num-job-slots", 0).ToString();
            nm.IsMaster = (nm.Host == cm.ClusterAddress);

            try
            {
                nm.Port = long.Parse(node.getString("port", String.Empty));
            }
            catch
            {
            }

            Properties machineInfo = node.getProperties("machine-info");
            if ((machineInfo != null) && machineInfo.hasProperty("kernel-name"))
            {
                if (machineInfo.getString("kernel-name", String.Empty).Equals("Darwin"))
                {
                    nm.IconPath = "Images/MacIcon16.png";
                }
                else
                {
                    nm.IconPath = "Images/WindowsIcon16.png";
                }
            }

            cm.NodeModels.Add(nm);
        }

        return cm;
    }


    /// <summary>
    /// Creates a fresh BonjourDataSource on every call, replacing the previous reference.
    /// Subscriptions and Start happen only when the new source reports it is not yet running.
    /// </summary>
    private void ActivateBonjourUpdates()
    {
        _bonjourDataSource = new BonjourDataSource();

        if (!_bonjourDataSource.IsRunning)
        {
            // Status updates from the admin connection are forwarded to the data source through
            // ClusterConnection_OnBonjourStatusUpdate.
            adminControlInterface.OnBonjourStatusUpdate += new ClusterConnection.StatusUpdateHandler(ClusterConnection_OnBonjourStatusUpdate);

            _bonjourDataSource.OnNewBonjourCluster += new BonjourDataSource.NewBonjourClusterHandler(ClusterConnection_NewBonjourClusterHandler);
            _bonjourDataSource.OnNewBonjourPrivateNode += new BonjourDataSource.NewBonjourPrivateNodeHandler(ClusterConnection_NewBonjourPrivateNodeHandler);

            _bonjourDataSource.Start();
        }
    }

    /// <summary>
    /// Stops the current data source and removes the three subscriptions made in
    /// ActivateBonjourUpdates. The field keeps its reference afterwards.
    /// </summary>
    private void DeactivateBonjourUpdates()
    {
        if (_bonjourDataSource != null)
        {
            _bonjourDataSource.Stop();

            // Removing with a newly created delegate works because C# delegate equality compares
            // target and method, not delegate instance.
            _bonjourDataSource.OnNewBonjourCluster -= new BonjourDataSource.NewBonjourClusterHandler(ClusterConnection_NewBonjourClusterHandler);
            _bonjourDataSource.OnNewBonjourPrivateNode -= new BonjourDataSource.NewBonjourPrivateNodeHandler(ClusterConnection_NewBonjourPrivateNodeHandler);

            adminControlInterface.OnBonjourStatusUpdate -= new ClusterConnection.StatusUpdateHandler(ClusterConnection_OnBonjourStatusUpdate);
        }
    }

    private void ClusterConnection_NewBonjourClusterHandler(BonjourCluster bc)
    {
    }
    private void ClusterConnection_NewBonjourPrivateNodeHandler(BonjourClusterMember bpn)
    {
    }

    /// <summary>
    /// Passes each status update from the connection to the data source's queue, and drops it when
    /// no source has been created.
    /// </summary>
    private void ClusterConnection_OnBonjourStatusUpdate(ClusterConnection aClusterConnection, Properties aProps)
    {
        // Send Along to bonjour Handler
      if( _bonjourDataSource != null )
      {
          _bonjourDataSource.EnqueueStatusUpdate(aProps);
      }
    }

    #endregion    
        
    #region Communications

    /// <summary>
    /// Looks up a cluster by name through the proxy and returns the raw reply, which is null when
    /// SendCommand got no response.
    /// </summary>
    public Properties GetClusterNodeInfoFromName(String name)
    {
        Properties mdnsProps = new Properties();
        mdnsProps.set("name", name);

        Properties response = Instance.SendCommand("proxy.node.info.cluster", mdnsProps);

        return response;
    }

      /// <summary>
      /// Same command as the name lookup, keyed by "host" instead of "name".
      /// </summary>
      public Properties GetClusterNodeInfoFromIpAddress(String address)
    {
        Properties mdnsProps = new Properties();
        mdnsProps.set("host", address);

        Properties response = Instance.SendCommand("proxy.node.info.cluster", mdnsProps);

        return response;
    }

    /// <summary>
    /// Follows the pattern shared by most setters below. It sends one command through SendCommand,
    /// then returns false with the service's "error" text, or true with an empty error string.
    /// </summary>
    public bool AddLicense(String key, out String error)
    {
      Properties props = new Properties();
      props.set("activation-key", key);
        Properties response = SendCommand("admin.add.license", props);
      if( response.hasProperty("error") )
      {
        error = response.getString("error", "");
        return false;
      }
      else
      {
        error = "";
        return true;
      }
    }

    public bool ClearLicenses(out String error)
    {
      Properties props = new Properties();
        Properties response = SendCommand("admin.clear.licenses", props);
      if( response.hasProperty("error") )
      {
        error = response.getString("error", "");
        return false;
      }
      else
      {
        error = "";
        return true;
      }
    }

    /// <summary>
    /// Unlike the other commands, this calls SendSync directly, so a failure gets no
    /// restart-and-reconnect attempt. A missing connection returns null with a fixed message.
    /// </summary>
    public List<String> GetLicenses(out String error)
    {
      if( adminControlInterface != null )
      {           
        Properties props = new Properties();       
        Properties response = adminControlInterface.SendSync(PacketType.PT_COMMAND, "admin.list.licenses", props);
        if( response.hasProperty("error") )
        {
          error = response.getString("error", "");
          return null;
        }

        error = "";

        List<String> aliases = new List<String>();
        // Only string entries are collected; entries of any other kind are skipped. A reply
        // without "activation-keys" yields an empty list rather than null.
        if (response.hasProperty("activation-keys"))
        {
            List<IProperty> keys = response.getList("activation-keys");
            foreach(IProperty key in keys)
            {
                if (key.kind() == PropertyKind.STRING)
                {
                    aliases.Add((key as PropertyString).Value);
                }
            }
        }

        return aliases;
      }      
                 
      error = "admin interface is not open";
      return null;
    }

    /// <summary>
    /// Adds a shared path through the I/O server command. Success and failure follow the same
    /// pattern as AddLicense.
    /// </summary>
    public bool AddShare(String path, out String error)
    {
      Properties props = new Properties();
      props.set("share", path);
        Properties response = SendCommand("ioserver.add-share", props);
      if( response.hasProperty("error") )
      {
        error = response.getString("error", "");
        return false;
      }
      else
      {
        error = "";
        return true;
      }
    }

    public bool RemoveShare(String path, out String error)
    {
      Properties props = new Properties();
      props.set("share", path);
        Properties response = SendCommand("ioserver.remove-share", props);
      if( response.hasProperty("error") )
      {
        error = response.getString("error", "");
        return false;
      }
      else
      {
        error = "";
        return true;
      }
    }

    /// <summary>
    /// Returns null when the reply has an error, an empty list when the reply has no "shares", and
    /// otherwise the string entries only.
    /// </summary>
    public List<String> ListShares(out String error)
    {
      Properties props = new Properties();
        Properties response = SendCommand("ioserver.list-shares", props);
      List<String> shares = null;
      if( response.hasProperty("error") )
      {
        error = response.getString("error", "");
      }
      else
      {
        error = "";
        shares = new List<String>();
        if( response.hasProperty("shares") )
        {
          List<IProperty> shareProps = response.getList("shares");
          foreach( IProperty shareProp in shareProps )
          {
            if( shareProp.kind() == PropertyKind.STRING )
            {
              shares.Add((shareProp as PropertyString).Value);
            }
          }
        }
      }

      return shares;
    }

    /// <summary>
    /// Sends the scheduling policy string as given; its allowed values are decided by the service.
    /// </summary>
    public bool SetJobScheduling(String sched, out String error)
    {
      Properties props = new Properties();
      props.set("policy", sched);
        Properties response = SendCommand("admin.set.jobs-scheduling-policy", props);
      if( response.hasProperty("error") )
      {
        error = response.getString("error", "");
        return false;
      }
      else
      {
        error = "";
        return true;
      }
    }
    /// <summary>
    /// Marks the history clean as started by the user.
    /// </summary>
    public bool CleanHistory(out String error)
    {
      Properties props = new Properties();
      props.set("user-initiated", true);
      
        Properties response = SendCommand("admin.clean.history", props);
      if (response.hasProperty("error"))
      {
        error = response.getString("error", "");
        return false;
      }
      else
      {
        error = "";
        return true;
      }
    }

    /// <summary>
    /// The setting is named by the argument key itself and sent through the generic
    /// configuration-value command.
    /// </summary>
    public bool SetCacheKeepTime(int cacheKeepTime, out String error)
    {
      Properties props = new Properties();
      props.set("node{client-cache-time}", cacheKeepTime);

        Properties response = SendCommand("admin.set.configuration-value", props);
      if (response.hasProperty("error"))
      {
        error = response.getString("error", "");
        return false;
      }
      else
      {
        error = "";
        return true;
      }
    }

      /// <summary>
      /// Sends the history keep time as given; the service decides the unit and range.
      /// </summary>
      public bool SetHistoryKeepTime(int historyKeepTime, out String error)
      {
          Properties props = new Properties();
          props.set("time", historyKeepTime);

          Properties response = SendCommand("admin.set.history-keep-time", props);
          if( response.hasProperty("error") )
          {
              error = response.getString("error", "");
              return false;
          }
          else
          {
              error = "";
              return true;
          }
      }

      /// <summary>
      /// Sends the configured job count as given, with no range check here.
      /// </summary>
      public bool SetNumberOfJobs(int jobs, out String error)
    {
      Properties props = new Properties();
      props.set("num", jobs);
        Properties response = SendCommand("admin.set.num-configured-jobs", props);
      if( response.hasProperty("error") )
      {
        error = response.getString("error", "");
        return false;
      }
      else
      {
        error = "";
        return true;
      }
    }
    /// <summary>
    /// Maps the flag to a priority word: true sends "Low" and false sends "Normal".
    /// </summary>
    public bool SetJobsLowPrio(bool lowPrio, out String error)
    {
      Properties props = new Properties();
        if (lowPrio)
        {
            props.set("prio", "Low");
        }
        else
        {
            props.set("prio", "Normal");                    
        }

        Properties response = SendCommand("admin.set.jobs-OS-sched-prio", props);
        if (response.hasProperty("error"))
      {
        error = response.getString("error", "");
        return false;
      }
      else
      {
        error = "";
        return true;
      }
    }

    /// <summary>
    /// Sends the flag that restricts the node to jobs from this machine.
    /// </summary>
    public bool SetAcceptOnlyMyJobs(bool onlyMine, out String error)
    {
      Properties args = new Properties();
      args.set("only", onlyMine);

      Properties response = SendCommand("admin.set.jobs.only-this-machine", args);
      if( response.hasProperty("error") )
      {
        error = response.getString("error", "");
        return false;
      }
      else
      {
        error = "";
        return true;
      }
    }

    /// <summary>
    /// Sends whether this node runs jobs while it is cluster master.
    /// </summary>
    public bool SetRunJobsIfMaster(bool runJobs, out String error)
    {
        Properties props = new Properties();
        props.set("run", runJobs);

        Properties response = SendCommand("admin.set.cluster-run-jobs-if-master", props);
        if( response.hasProperty("error") )
        {
            error = response.getString("error", "");
            return false;
        }
        else
        {
            error = "";
            return true;
        }
    }

    /// <summary>
    /// Sends whether a private node publishes itself over mDNS.
    /// </summary>
    public bool SetPrivatePublish(bool publish, out String error)
    {
      Properties props = new Properties();
      props.set("publish", publish);
      Properties response = SendCommand("admin.set.private.publish-mdns", props);
      if( response.hasProperty("error") )
      {
        error = response.getString("error", "");
        return false;
      }
      else
      {
        error = "";
        return true;
      }
    }

    /// <summary>
    /// Joins a cluster by name with mdns and search on. A null reply returns false with a fixed
    /// message. The error text starts empty and stays empty on success.
    /// </summary>
    public bool JoinCluster(String name, bool backup, out String error)
    {
      error = String.Empty;

      Properties joinProps = new Properties();
      joinProps.set("name", name);
      joinProps.set("mdns", true);
      joinProps.set("search", true);
      joinProps.set("backup", backup);  

        Properties response = SendCommand("admin.join-cluster", joinProps);
      if( response == null )
      {
        error = "failed to get response";
        return false;
      }
      else if( response.hasProperty("error") )
      {
        error = response.getString("error", "");
        return false;
      }
      else
      {
        return true;
      }
    }

    /// <summary>
    /// Unlike most setters, this handles a null reply by returning false with an empty error
    /// string, so callers must check the return value, not the error text.
    /// </summary>
    public bool SetResourcePath(String path, out String error)
    {
      Properties props = new Properties();
      props.set("base", path);
        Properties response = SendCommand("admin.set.resource-path", props);
        if (response != null)
        {
            if( response.hasProperty("error") )
            {
                error = response.getString("error", "");
                return false;
            }
            else
            {
                error = "";
                return true;
            }
        }
        else
        {
            error = "";
            return false;
        }
    }

      /// <summary>
      /// Asks the node to clear its cached resources.
      /// </summary>
      public bool CleanCache(out String error)
      {
        Properties props = new Properties();
        Properties response = SendCommand("admin.clear.resources", props);
        if( response.hasProperty("error") )
        {
            error = response.getString("error", "");
            return false;
        }
        else
        {
            error = "";
            return true;
        }
      }

    /// <summary>
    /// Turns this node into a private node. On success the error stays the empty string set at the
    /// start.
    /// </summary>
    public bool MakePrivateNode(out String error)
    {
      error = String.Empty;

      Properties props = new Properties();
        Properties response = SendCommand("admin.private-node", props);
      if( response.hasProperty("error") )
      {
        error = response.getString("error", "");
        return false;
      }
      else
      {
        return true;
      }
    }

   
    /// <summary>
    /// Sends the state-reset command. It follows the same error pattern as the other setters.
    /// </summary>
    public bool NukeState(out String error)
    {
      Properties props = new Properties();
      
        Properties response = SendCommand("admin.nuke.state", props);
      if( response.hasProperty("error") )
      {
        error = response.getString("error", "");
        return false;
      }
      else
      {
        error = "";
        return true;
      }
    }

    /// <summary>
    /// Uses -1 as the timeout, the same value Connect passes for the login.
    /// </summary>
    public Properties SendCommand(String command, Properties commandArguments)
    {
      Properties pResponse = SendCommand(command, commandArguments, -1);

      return pResponse;
    }

    /// <summary>
    /// Sends one command and returns its reply. Only a missing connection or an exception from
    /// SendSync triggers recovery; a reply carrying "error" is returned unchanged for the caller to
    /// inspect.
    /// </summary>
    public Properties SendCommand(String command, Properties commandArguments, int milliTimeout)
    {
        Properties response = null;

        bool bRetry = false;
        if (adminControlInterface != null)
        {
            try
            {
                response = adminControlInterface.SendSync(PacketType.PT_COMMAND, command, commandArguments, milliTimeout);
            }
            catch
            {
                bRetry = true;
            }
        }
        else
        {
            bRetry = true;
        }

        // Exception Retry
        if (bRetry)
        {
            try
            {
                // Attempt To Restart Proxy/Node And Recconnect
                String errmsg;
                RestartNode(out errmsg);
                // This reconnects to the local client-proxy admin endpoint and overwrites adminIP
                // and adminPort. Later restarts therefore take the client-proxy branch in
                // RestartService.
                Connect(AppDefines.LocalHostAddress, AppDefines.EpisodeClientProxyAdminPort);

                response = adminControlInterface.SendSync(PacketType.PT_COMMAND, command, commandArguments, milliTimeout);
            }
            catch
            {
                // The delegate shows the error and shuts the application down; only it, not SendCommand, names WPF types.
                new Action(() => {
                MessageBox.Show("Unable to connect to Episode Node, Episode must exit. Please contact Obratia Customer Service to report this error.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
                })();
            }
        }

        // Null when recovery failed or when no reply was produced.
        return response;
    }

	/// <summary>
	/// Restarts the service, and only when that succeeds reconnects to the last stored address. The
	/// return code is passed back either way.
	/// </summary>
	public ServiceManager.ServiceReturnCode RestartNode(out String errmsg)
	{
      ServiceManager.ServiceReturnCode errcode = RestartService(out errmsg);
      if( errcode == ServiceManager.ServiceReturnCode.ServiceSuccessful )
      {
        Connect(adminIP, adminPort);
      }

      return errcode;
	}

    /// <summary>
    /// Disconnects first, then restarts the client proxy when the stored port equals the
    /// client-proxy admin port, or the node service otherwise. That includes the case where no
    /// Connect has run yet and adminPort is null.
    /// </summary>
    public ServiceManager.ServiceReturnCode RestartService(out String errmsg)
	{
      errmsg = string.Empty;
	  ServiceManager.ServiceReturnCode serviceResult = ServiceManager.ServiceReturnCode.UnknownError;

      // The current connection is closed before the service it talks to is restarted.
      Disconnect();
      if (adminPort == AppDefines.EpisodeClientProxyAdminPort)
      {
          serviceResult = ServiceManager.RestartClientProxy(out errmsg);
      }
      else
      {
          serviceResult = ServiceManager.RestartNode(out errmsg);
      }

	  return serviceResult;
	}
    

    #endregion


    #endregion

  }
}
