/*
 * Keeps one shared model of the known clusters, a private "this machine" cluster and a "not
 * connected" placeholder, and tracks which of them is current. Assigning CurrentCluster does not
 * store the value at once. It starts a BackgroundWorker that picks a node, connects, and
 * disconnects the previous cluster. The new value is then stored on the dispatcher thread, where
 * change notifications and UI updates run. Changes to the cluster list refresh the cluster
 * browser's commands and can re-select a cluster remembered by name in the settings.
 */
using Obratia.Ico;
using Obratia.Ico.EnvironmentMonitor;
using Obratia.Ico.Properties;
using Obratia.Outrun.Utilities;
using Obratia.Outrun.Utilities.Logging;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using TranslationMarkupExtension;

namespace Obratia.Ico.DataModel
{
  public sealed class ClusterManagerModel : DataModelBase, IDisposable
  {
    /// <summary>
    /// Created when the type is first used; the constructor reads translation resources, the
    /// machine name and the local node ID through Initialize.
    /// </summary>
    private static readonly ClusterManagerModel instance = new ClusterManagerModel();
    private ObservableCollection<ClusterDataModel> _clusterModels = new ObservableCollection<ClusterDataModel>();
    private ClusterDataModel _currentCluster;
    private ClusterDataModel _notConnectedModel;
    private ClusterDataModel _privateNode;
    private string _thisMachineName = string.Empty;

    private ClusterManagerModel()
    {
      this.Initialize();
      // Must come after Initialize, because NotConnectedModel is null until Initialize creates it;
      // writing the field directly starts no background connect.
      this._currentCluster = this.NotConnectedModel;
      // Subscribed after Initialize, so the Clear there does not reach the handler, which reads
      // the main window.
      this._clusterModels.CollectionChanged += new NotifyCollectionChangedEventHandler(this.clusterModels_CollectionChanged);
    }

    ~ClusterManagerModel()
    {
      this.Dispose();
    }

    public ObservableCollection<ClusterDataModel> ClusterDataModels
    {
      get
      {
        return this._clusterModels;
      }
      private set
      {
        if (this._clusterModels == value)
          return;
        this._clusterModels = value;
        this.SendPropertyChanged("ClusterModels");
        this.SendPropertyChanged("ClusterModelsToShowInUI");
      }
    }

    /// <summary>
    /// Returns a new copy on every read: non-private clusters first, then private ones, each group
    /// in list order. For example, [Private, A, B] gives [A, B, Private]. Adding to the copy does
    /// not change the real list.
    /// </summary>
    public ObservableCollection<ClusterDataModel> ClusterModelsToShowInUI
    {
      get
      {
        ObservableCollection<ClusterDataModel> observableCollection = new ObservableCollection<ClusterDataModel>();
        foreach (ClusterDataModel clusterModel in this._clusterModels)
        {
          if (!clusterModel.IsPrivateCluster)
            observableCollection.Add(clusterModel);
        }
        foreach (ClusterDataModel clusterModel in this._clusterModels)
        {
          if (clusterModel.IsPrivateCluster)
            observableCollection.Add(clusterModel);
        }
        return observableCollection;
      }
    }

    public ClusterDataModel CurrentCluster
    {
      get
      {
        return this._currentCluster;
      }
      set
      {
        // The field is not written here; it changes later in DoSetCurrentClusterValue, so reading
        // CurrentCluster right after an assignment still returns the old value. Assigning null
        // ends up as NotConnectedModel in DoConnectToCluster.
        if (this._currentCluster == value)
          return;
        BackgroundWorker backgroundWorker = new BackgroundWorker();
        backgroundWorker.DoWork += new DoWorkEventHandler(this.DoConnectToCluster);
        backgroundWorker.RunWorkerAsync(value);
      }
    }

    public ClusterDataModel PrivateNode
    {
      get
      {
        return this._privateNode;
      }
      set
      {
        if (this._privateNode == value)
          return;
        this._privateNode = value;
        this.SendPropertyChanged("PrivateNode");
      }
    }

    public string ThisMachineName
    {
      get
      {
        return this._thisMachineName;
      }
      set
      {
        if (!(this._thisMachineName != value))
          return;
        this._thisMachineName = value;
        this.SendPropertyChanged(nameof (ThisMachineName));
      }
    }

    public static ClusterManagerModel Instance
    {
      get
      {
        return ClusterManagerModel.instance;
      }
    }

    public void DisconnectFromCurrentCluster()
    {
      if (this.CurrentCluster == null)
        return;
      this.CurrentCluster.Disconnect();
      // Goes through the background path, which also clears the remembered submitting-cluster
      // settings.
      this.CurrentCluster = this.NotConnectedModel;
    }

    /// <summary>
    /// Also called by the finalizer.
    /// </summary>
    public void Dispose()
    {
      if (this._clusterModels != null)
      {
        foreach (ClusterDataModel clusterModel in this._clusterModels)
          clusterModel.Dispose();
      }
      if (this._currentCluster != null)
        this._currentCluster.Dispose();
      if (this._privateNode != null)
        this._privateNode.Dispose();
      if (this._notConnectedModel == null)
        return;
      this._notConnectedModel.Dispose();
    }

    /// <summary>
    /// Runs on the worker thread. For an ordinary cluster, the loop stops at the first node that is
    /// either a backup or a master. For nodes [plain, backup, master] it stops at the backup and
    /// uses it. If no node is a backup or a master, it logs a warning and uses the first node, or
    /// returns without changes when there are no nodes. The private cluster always uses its first
    /// node, the local host entry.
    /// </summary>
    private void DoConnectToCluster(object sender, DoWorkEventArgs e)
    {
      ClusterDataModel clusterDataModel = e.Argument as ClusterDataModel;
      if (clusterDataModel == null)
        clusterDataModel = this.NotConnectedModel;
      NodeModel nodeToConnect = null;
      NodeModel backupNode = null;
      if (clusterDataModel == this.NotConnectedModel)
      {
        if (this.CurrentCluster != null)
          this.CurrentCluster.Disconnect();
        this.DoSetCurrentClusterValue(this.NotConnectedModel);
        // With BonjourSubmittingClusterName empty, the collection-changed handler no longer
        // re-selects a remembered cluster.
        Settings.Default.SubmittingClusterIpAddress = string.Empty;
        Settings.Default.SubmittingClusterName = string.Empty;
        Settings.Default.BonjourSubmittingClusterName = string.Empty;
        Settings.Default.BonjourSubmittingClusterAddress = string.Empty;
      }
      else
      {
        if (clusterDataModel != this.PrivateNode)
        {
          foreach (NodeModel node in clusterDataModel.NodeModels)
          {
            if (backupNode == null && node.IsBackup)
            {
              backupNode = node;
              break;
            }
            if (node.IsMaster)
            {
              nodeToConnect = node;
              break;
            }
          }
          if (nodeToConnect == null)
          {
            if (backupNode == null)
            {
              Logger.Log(Logger.LogLevel.Warn, "Could not connect to cluster " + clusterDataModel.Name + ". There is no masters in the cluster");
              if (clusterDataModel.NodeModels.Count <= 0)
                return;
              nodeToConnect = clusterDataModel.NodeModels[0];
            }
            else
              nodeToConnect = backupNode;
          }
        }
        else
          nodeToConnect = clusterDataModel.NodeModels.First<NodeModel>();
        // When no host is set, the node's HostName is used as its address.
        if (nodeToConnect.Host == null)
          nodeToConnect.Host = nodeToConnect.HostName;
        string host = nodeToConnect.Host;
        long port = nodeToConnect.Port;
        // Address and port are set before Connect. If Connect fails, the method returns and the
        // current cluster stays as it was.
        clusterDataModel.ShowConnected = true;
        clusterDataModel.ClusterAddress = host;
        clusterDataModel.ClusterPort = port.ToString();
        if (!clusterDataModel.Connect())
          return;
        // The previous cluster is dropped only after the new connection succeeds; the placeholder
        // and the same cluster are never disconnected here.
        if (this.CurrentCluster != null && this.CurrentCluster != clusterDataModel && this.CurrentCluster != ClusterManagerModel.instance.NotConnectedModel)
          this.CurrentCluster.Disconnect();
        this.DoSetCurrentClusterValue(clusterDataModel);
      }
    }

    /// <summary>
    /// Queued asynchronously on the model's dispatcher, so the field, the status bar's data context
    /// and the CurrentCluster notification all change on that thread together.
    /// </summary>
    private void DoSetCurrentClusterValue(ClusterDataModel value)
    {
      this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
      {
        this._currentCluster = value;
        MainApplicationWindow.Instance.StatusDataContext.DataModel = this._currentCluster;
        this.SendPropertyChanged("CurrentCluster");
        // The node information is updated only when the cluster panel currently shows a
        // ClusterBrowserViewModel.
        if (!(MainApplicationWindow.clusterWindow.ClusterControl.Content is ClusterBrowserViewModel content))
          return;
        content.UpdateThisMachineNodeInformation(this._currentCluster);
      }));
    }

    private void clusterModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      this.SendPropertyChanged("ClusterModels");
      this.SendPropertyChanged("ClusterModelsToShowInUI");
      // Commands follow the first cluster that is both selected and compatible, or null if there
      // is none. The return inside the loop leaves the whole handler, so the settings-based
      // re-select below runs only when no such cluster exists.
      if (MainApplicationWindow.clusterWindow.ClusterControl.Content is ClusterBrowserViewModel content)
      {
        foreach (ClusterDataModel clusterModel in this._clusterModels)
        {
          if (clusterModel.IsSelected && clusterModel.IsCompatible)
          {
            content.UpdateAvailableCommands(clusterModel);
            return;
          }
        }
        content.UpdateAvailableCommands(null);
      }
      if (string.IsNullOrEmpty(Settings.Default.BonjourSubmittingClusterName))
        return;
      ClusterDataModel dm = ClusterDataModels.Where<ClusterDataModel>(c => c.Name == Settings.Default.BonjourSubmittingClusterName).FirstOrDefault<ClusterDataModel>();
      if (dm == null || !(CurrentCluster.Name != dm.Name))
        return;
      // Goes through the CurrentCluster setter on the dispatcher, which starts a background
      // connect to the remembered cluster.
      Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => CurrentCluster = dm));
    }

    public ClusterDataModel NotConnectedModel
    {
      get
      {
        return this._notConnectedModel;
      }
      set
      {
        if (this._notConnectedModel == value)
          return;
        this._notConnectedModel = value;
        this.SendPropertyChanged("NotConnectedModel");
      }
    }

    /// <summary>
    /// The private cluster gets one node: the local host address, with its port parsed from the
    /// AppDefines string, so a non-numeric value makes long.Parse throw.
    /// </summary>
    private void Initialize()
    {
      this.ClusterDataModels.Clear();
      this.PrivateNode = new ClusterDataModel();
      this.PrivateNode.IsPrivateCluster = true;
      // The label is followed by the lower-cased machine name in brackets, for example "label
      // (ws01)".
      this.PrivateNode.Name = TranslationManager.Instance.GetStringResource("ThisMachineLabel") + " (" + Environment.MachineName.ToLower() + ")";
      this.PrivateNode.NodeModels.Add(new NodeModel()
      {
        Name = Environment.MachineName.ToLower(),
        Host = AppDefines.LocalHostAddress,
        Port = long.Parse(AppDefines.EpisodeNodePort),
        ID = UserDataHelper.Instance.LocalNodeID,
        IsMaster = false,
        IsPrivate = true
      });
      this.NotConnectedModel = new ClusterDataModel();
      this.NotConnectedModel.Name = TranslationManager.Instance.GetStringResource("NotConnected");
    }
  }
}
