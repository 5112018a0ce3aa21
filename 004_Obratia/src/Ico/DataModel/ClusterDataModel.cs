/*
 * Holds one cluster's connection and the client-side models built from its status traffic. Connect
 * logs in with retries and hooks disconnect and monitor-log events. Disconnect and an unrequested
 * drop both end in ClusterConnection_OnDisconnect, which for a drop shows a progress window and
 * calls Connect again. Once connected, OnActivated routes status updates from the shared
 * ClientProxyDataProvider connection into _statusDataSource, whose new-state events are handled on
 * the Dispatcher to build submission, workflow and task models. Each kind lives in a dictionary
 * for lookup and in an observable collection for binding, the collections guarded by
 * JobStatusViewModel locks; OnDeactivated unhooks everything and empties both.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Obratia.Outrun;
using Obratia.Outrun.Utilities.Logging;
using Obratia.Outrun.Utilities;
using Obratia.Ico.Properties;

namespace Obratia.Ico.DataModel
{
	/// <summary>
	/// The data model for a single cluster
	/// </summary>
	public class ClusterDataModel : DataModelBase, IDisposable
	{
		#region Data fields
		/// <summary>
		/// Current live connection, or null after a disconnect; it is assigned only through the
		/// ClusterConnection property, which attaches the log-entry handler.
		/// </summary>
		private Outrun.ClusterConnection _clusterConnection;
		/// <summary>
		/// Raw connection flag read directly by Connect, Disconnect and OnActivated; the public
		/// IsConnected also depends on _showConnected.
		/// </summary>
		private bool _isConnected;
		private bool _isExpanded;
		private bool _isPrivateCluster;
		private bool _isSelected;
		/// <summary>
		/// Describes which node's updates this client wants; it is built in OnActivated and handed
		/// to _statusDataSource.
		/// </summary>
		private Outrun.Properties _targetNodeInfo;
		private string _clusterAddress = "";
		private string _clusterPort = "";
		private string _name = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("UnnamedCluster");
		private ObservableCollection<NodeModel> _nodeModels = new ObservableCollection<NodeModel>();
		private bool _showConnected = true;
		private StatusDataSource _statusDataSource = new StatusDataSource();
		/// <summary>
		/// Submissions keyed by ID: the monitor WorkflowID for monitor submissions and the
		/// workflow's ParentID for file submissions. It is kept in step with _submissionDataModels,
		/// which is the collection the UI binds to.
		/// </summary>
		private Dictionary<string, SubmissionDataModel> _submissionDataModelDB = new Dictionary<string, SubmissionDataModel>();
		private ObservableCollection<SubmissionDataModel> _submissionDataModels = new ObservableCollection<SubmissionDataModel>();
		/// <summary>
		/// Tasks keyed by TaskDataModel.InstanceNumber; TaskState_OnDisposeTaskState finds the
		/// entry through the collection by JobID before removing it here.
		/// </summary>
		private Dictionary<long, TaskDataModel> _taskDataModelDB = new Dictionary<long, TaskDataModel>();
		private ObservableCollection<TaskDataModel> _taskDataModels = new ObservableCollection<TaskDataModel>();
		/// <summary>
		/// Protocol version reported for the cluster; IsCompatible compares it with
		/// AppDefines.TspVersion, so while it is still 0 a non-private cluster counts as compatible
		/// only if that version is also 0.
		/// </summary>
		private int _tsp = 0;
		private Dictionary<string, WorkflowDataModel> _workflowDataModelDB = new Dictionary<string, WorkflowDataModel>();
		private ObservableCollection<WorkflowDataModel> _workflowDataModels = new ObservableCollection<WorkflowDataModel>();
		#endregion

		public ClusterDataModel()
		{
		}

		/// <summary>
		/// Runs on the finalizer thread and only disposes the status data source; it does not
		/// disconnect.
		/// </summary>
		~ClusterDataModel()
		{
			Dispose(); // be sure we release any resources
		}

		#region Public properties

		public string ClusterAddress
		{
			get { return _clusterAddress; }
			set
			{
				if (_clusterAddress != value)
				{
					_clusterAddress = value;
					SendPropertyChanged("ClusterAddress");
				}
			}
		}
		/// <summary>
		/// The setter subscribes the log handler only on a non-null new connection; assigning null,
		/// as the disconnect handler does, just clears the field and raises the change.
		/// </summary>
		public ClusterConnection ClusterConnection
		{
			get { return _clusterConnection; }
			set
			{
				if (_clusterConnection != value)
				{
					_clusterConnection = value;
					if (_clusterConnection != null)
						_clusterConnection.OnConnectionLogEntry += this.connection_OnConnectionConnetionLogEntry;
					SendPropertyChanged("ClusterConnection");
				}
			}
		}
		public string ClusterPort
		{
			get { return _clusterPort; }
			set
			{
				if (_clusterPort != value)
				{
					_clusterPort = value;
					SendPropertyChanged("ClusterPort");
				}
			}
		}
		public StatusDataSource DataSource
		{
			get { return _statusDataSource; }
		}
		///<summary>
		///If true, unconditionally stop the retry process
		///</summary>
		public bool ForceStopReconnect
		{
			get;
			set;
		}
		/// <summary>
		/// True if the TSP versions are equal, or if the cluster is a private cluster
		/// </summary>
		public bool IsCompatible
		{
			// A private cluster is accepted whatever its Tsp; otherwise the two versions must
			// match exactly.
			get
			{
				if(IsPrivateCluster) return true;
				return Tsp == AppDefines.TspVersion;
			}
		}
		public bool IsConnected
		{
			// With ShowConnected false, bindings see a live connection as disconnected: the getter
			// returns false even while _isConnected is true.
			get { return _showConnected && _isConnected; }
			private set
			{
				if (_isConnected != value)
				{
					_isConnected = value;
					SendPropertyChanged("IsConnected");
				}
			}
		}
		public bool IsExpanded
		{
			get { return _isExpanded; }
			set
			{
				if (_isExpanded != value)
				{
					_isExpanded = value;
					SendPropertyChanged("IsExpanded");
				}
			}
		}
		public bool IsPrivateCluster
		{
			get { return _isPrivateCluster; }
			set
			{
				if (_isPrivateCluster != value)
				{
					_isPrivateCluster = value;
					SendPropertyChanged("IsPrivateCluster");
				}
			}
		}
		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				if (_isSelected != value)
				{
					_isSelected = value;
					SendPropertyChanged("IsSelected");
				}
			}
		}
		public string Name
		{
			get { return _name; }
			set
			{
				if (_name != value)
				{
					_name = value;
					SendPropertyChanged("Name");
				}
			}
		}
		public ObservableCollection<NodeModel> NodeModels
		{
			get { return _nodeModels; }
			private set
			{
				if (_nodeModels != value)
				{
					_nodeModels = value;
					SendPropertyChanged("NodeModels");
				}
			}
		}
		public bool ShowConnected
		{
			get { return _showConnected; }
			set
			{
				if (_showConnected != value)
				{
					_showConnected = value;
					// Raises IsConnected rather than ShowConnected because this flag only shows
					// through the IsConnected getter.
					SendPropertyChanged("IsConnected");
				}
			}
		}
		public ObservableCollection<SubmissionDataModel> SubmissionDataModels
		{
			get { return _submissionDataModels; }

		}
		public Outrun.Properties TargetNodeInfo
		{
			get { return _targetNodeInfo; }
			set
			{
				// Null, and any value that StatusDataSource.TargetNodeInfoIsEqual judges equal to
				// the current one, is ignored; no change notification is raised either way.
				if (value != null && !StatusDataSource.TargetNodeInfoIsEqual(value, _targetNodeInfo))
				{
					if (value.hasProperty("host"))
					{
						// When the host parses as an IP address, it is rewritten inside the
						// passed-in object to the address's text form; otherwise the host is left
						// as given.
						IPAddress ipAddr = ClusterConnection.ParseIPAddress(value.getString("host", ""));
						if (ipAddr != null)
						{
							value.set("host", ipAddr.ToString());
						}
					}
					_targetNodeInfo = value;
				}
			}
		}
		public ObservableCollection<TaskDataModel> TaskDataModels
		{
			get { return _taskDataModels; }
		}
		public int Tsp
		{
			get { return _tsp; }
			set
			{
				if (_tsp != value)
				{
					_tsp = value;
					SendPropertyChanged("Tsp");
				}
			}
		}
		public bool UserInitiatedDisconnect
		{
			get;
			set;
		}
		public ObservableCollection<WorkflowDataModel> WorkflowDataModels
		{
			get { return _workflowDataModels; }
		}
		#endregion

		/// <summary>
		/// Connect to the cluster
		/// </summary>
		/// <returns></returns>
		public bool Connect()
		{
			// Tears down any existing connection first; Disconnect marks the drop as
			// user-initiated, so no reconnect loop starts from here, and it returns at once when
			// not connected.
			Disconnect();

			ClusterConnection connection = null;
			// The check tryCount-- == 0 passes on the fifth failed login (values 4, 3, 2, 1, 0),
			// so there are at most five attempts, one second apart, before
			// ClusterLoginFailureException is thrown.
			int tryCount = 4;
			try
			{
				while (connection == null)
				{
					connection = new Outrun.ClusterConnection();
					connection.Connect(_clusterAddress, _clusterPort);
					connection.Start();
					//log in the client with cluster
					Outrun.Properties resultSet = connection.LoginSync(Environment.UserName + "@" + Environment.MachineName, "", AppDefines.TspVersion, UserDataHelper.Instance.ClientID, 30);
					// An error property in the login reply means rejection: the connection is
					// stopped and disposed so the next pass starts from a fresh object.
					if (resultSet.hasProperty("error"))
					{
						connection.Stop();
						connection.Dispose();
						connection = null;
						Console.WriteLine("Login Error: " + resultSet.getString("error", "unknown error"));
						if (tryCount-- == 0)
						{
							throw new ClusterLoginFailureException(resultSet.getString("error", "unknown error"));
						}
						Thread.Sleep(1000);
						continue;
					}
					// Reset after a successful login so that a later unexpected drop takes the
					// reconnect path in ClusterConnection_OnDisconnect.
					UserInitiatedDisconnect = false;
					connection.OnDisconnect += ClusterConnection_OnDisconnect;
					// The monitor-log handler lives on the shared proxy connection, so it is
					// removed before being added; repeated Connect calls therefore never attach it
					// twice.
					ClientProxyDataProvider.Instance.Connection.OnMonitorLogUpdate -= ClusterConnection_OnMonitorLogUpdate;
					ClientProxyDataProvider.Instance.Connection.OnMonitorLogUpdate += ClusterConnection_OnMonitorLogUpdate;
				}
			}
			catch (ClusterLoginFailureException clfe)
			{
				// A login failure after all retries is only logged; connection is already null
				// here, so Connect returns false.
				Console.WriteLine("Connect_DoWork login exception: " + clfe.Message);
			}
			catch (Exception e)
			{
				// Any other failure, such as from Connect or Start, disposes the partly set up
				// connection so it is not kept.
				if (connection != null)
				{
					connection.Stop();
					connection.Dispose();
					connection = null;
				}
				Console.WriteLine("Connect_DoWork exception: " + e.Message);
			}

			// Only a logged-in connection is published. On failure _isConnected stays false,
			// because the earlier Disconnect cleared it, and that false is what is returned.
			if (connection != null)
			{
				ClusterConnection = connection;
				IsConnected = true;
			}
			return _isConnected;
		}

		/// <summary>
		/// Disconnect from the cluster
		/// </summary>
		public void Disconnect()
		{
			// Does nothing when not connected, which lets Connect call it unconditionally.
			if (!_isConnected) return;

			// Must be set before the disconnect handler runs, because that handler skips the retry
			// dialog and the reconnect loop only when this is true.
			UserInitiatedDisconnect = true;
			ClientProxyDataProvider.Instance.Connection.OnMonitorLogUpdate -= ClusterConnection_OnMonitorLogUpdate;
			ClusterConnection_OnDisconnect(_clusterConnection);
		}

		/// <summary>
		/// Dispose of this object - should always call this on object destruction
		/// </summary>
		public void Dispose()
		{
			// Only the status data source is released; the cluster connection is left as it is.
			if (_statusDataSource != null)
				_statusDataSource.Dispose();
		}

		/// <summary>
		/// Get the data model instance for this submission if it exists.
		/// </summary>
		/// <param name="idStr">The submission ID</param>
		/// <returns>Returns the data model instance for submission ID or null if it does not exist</returns>
		public SubmissionDataModel LookupSubmissionDataModelInstance(string idStr)
		{
			// An unknown ID yields null instead of throwing; the task and workflow lookups below
			// work the same way.
			SubmissionDataModel sdm = null;
			if (_submissionDataModelDB.ContainsKey(idStr))
			{
				sdm = _submissionDataModelDB[idStr];
			}
			return sdm;
		}
		public TaskDataModel LookupTaskDataModelInstance(long instanceNumber)
		{
			TaskDataModel tdm = null;
			if (_taskDataModelDB.ContainsKey(instanceNumber))
			{
				tdm = _taskDataModelDB[instanceNumber];
			}
			return tdm;
		}
		public WorkflowDataModel LookupWorkflowDataModelInstance(string idStr)
		{
			WorkflowDataModel wdm = null;
			if (_workflowDataModelDB.ContainsKey(idStr))
			{
				wdm = _workflowDataModelDB[idStr];
			}
			return wdm;
		}

		/// <summary>
		/// Sends the command to the cluster
		/// </summary>
		/// <param name="commandName">The string identifier for the command</param>
		/// <param name="commandData">The parameters for the command</param>
		/// <returns>The response from the service</returns>
		public Outrun.Properties SendCommandSync(string commandName, Outrun.Properties commandData)
		{
			// With no connection, an empty Properties is returned rather than null, so callers can
			// still call hasProperty on the result.
			if (ClusterConnection != null)
			{
				return ClusterConnection.SendSync(PacketType.CLIENT_TO_SERVER, commandName, commandData);
			}
			Console.WriteLine("Cluster connection is not up");
			return new Outrun.Properties();
		}

		protected override void OnActivated()
		{
			// Nothing is set up unless the cluster is connected and the status data source exists;
			// in that case State keeps its previous value.
			if (_isConnected && _statusDataSource != null)
			{
				try
				{
					State = ModelState.Fetching;

					// Set up the target node info so we only get updates for this client
					TargetNodeInfo = new Outrun.Properties();
					// TargetNodeInfo's setter ran while this object was still empty, so the host
					// set below is stored as given, without the IP normalization the setter
					// applies.
					TargetNodeInfo.set("persistent", true);
					TargetNodeInfo.set("iid", "Ico");
					TargetNodeInfo.set("port", _clusterPort);
					TargetNodeInfo.set("host", _clusterAddress);
					// The cluster-name key is removed, set to an empty string or set to Name, in
					// that order of precedence; for example, a localhost connection drops it even
					// when the hot-folder settings are filled in.
					if (_clusterAddress == "localhost")
					{
						// Client connected to localhost, it's guaranteed to be same cluster
						TargetNodeInfo.remove("cluster-name");
					}
					else if (!string.IsNullOrEmpty(Settings.Default.JoinedClusterIpAddress) ||
						!string.IsNullOrEmpty(Settings.Default.SubmittingClusterIpAddress))
					{
						// Hot folder settings set, always get updates from all clusters and remote cluster
						TargetNodeInfo.set("cluster-name", string.Empty);
					}
					else
					{
						// Get only updates from the cluster connected to
						TargetNodeInfo.set("cluster-name", _name);
					}
					// Assigned before the data source is started below, so it is already in place
					// when updates begin.
					_statusDataSource.TargetNodeInfo = TargetNodeInfo;

					// Start listening for updates
					ClientProxyDataProvider.Instance.Connection.OnWorkflowStatusUpdate += ClusterConnection_OnWorkflowStatusUpdate;
					// All three kinds of status update go into the same queue on
					// _statusDataSource, which in turn raises the three new-state events handled
					// further down.
					ClientProxyDataProvider.Instance.Connection.OnTaskStatusUpdate += ClusterConnection_OnTaskStatusUpdate;
					ClientProxyDataProvider.Instance.Connection.OnMonitorStatusUpdate += ClusterConnection_OnMonitorStatusUpdate;
					_statusDataSource.OnNewWorkflowState += StatusDataSource_OnNewWorkflowState;
					_statusDataSource.OnNewTaskState += StatusDataSource_OnNewTaskState;
					_statusDataSource.OnNewMonitorState += StatusDataSource_OnNewMonitorState;
					// Started only after every handler is attached, so no new-state event is
					// raised with nobody listening.
					_statusDataSource.Start();
				}
				catch (Exception e)
				{
					State = ModelState.Invalid;
					return;
				}
				State = ModelState.Valid;
			}
		}

		protected override void OnDeactivated()
		{
			State = ModelState.Invalid;

			// Cleanup runs only while the data source is running; State is set to Invalid
			// regardless.
			if (_statusDataSource != null && _statusDataSource.IsRunning)
			{
				// Stop listening for updates
				_statusDataSource.Stop();
				_statusDataSource.OnNewWorkflowState -= StatusDataSource_OnNewWorkflowState;
				_statusDataSource.OnNewTaskState -= StatusDataSource_OnNewTaskState;
				_statusDataSource.OnNewMonitorState -= StatusDataSource_OnNewMonitorState;
				ClientProxyDataProvider.Instance.Connection.OnWorkflowStatusUpdate -= ClusterConnection_OnWorkflowStatusUpdate;
				ClientProxyDataProvider.Instance.Connection.OnTaskStatusUpdate -= ClusterConnection_OnTaskStatusUpdate;
				ClientProxyDataProvider.Instance.Connection.OnMonitorStatusUpdate -= ClusterConnection_OnMonitorStatusUpdate;

				// Submissions are disposed under the same lock the job status view uses for its
				// list, but the collection itself is emptied later on the dispatcher.
				lock (EnvironmentMonitor.JobStatusViewModel.SubmissionListLock)
				{
					// Dispose of all the submissions in the DB since we are no longer using these models
					foreach (SubmissionDataModel sdm in _submissionDataModels)
					{
						sdm.Dispose();
					}
				}
				// The dictionaries are cleared at once on this thread, while the bound collections
				// are cleared in the queued delegate below; lookups miss from here on even though
				// the UI still shows the old items.
				_submissionDataModelDB.Clear();

				lock (EnvironmentMonitor.JobStatusViewModel.WorkflowListLock)
				{
					// Dispose of all the workflows in the DB since we are no longer using these models
					foreach (WorkflowDataModel wdm in _workflowDataModels)
					{
						wdm.Dispose();
					}
				}
				_workflowDataModelDB.Clear(); // Clear the workflows to be recalculated next time we connect to the cluster

				_taskDataModelDB.Clear(); // Clear the tasks to be recalculated next time we connect to the cluster

				// On the "UI thread", clear the contents of the observable collections (which also triggers a lot of UI repainting).
				Dispatcher.BeginInvoke(DispatcherPriority.Background,
					 (ThreadStart)(delegate()
		{
			// Each collection is cleared under the lock that the handlers below also take when
			// they add items to it.
			lock (EnvironmentMonitor.JobStatusViewModel.SubmissionListLock)
			{
				_submissionDataModels.Clear();
			}

			lock (EnvironmentMonitor.JobStatusViewModel.WorkflowListLock)
			{
				_workflowDataModels.Clear();
			}

			lock (EnvironmentMonitor.JobStatusViewModel.TaskListLock)
			{
				_taskDataModels.Clear();
			}

		}));
			}
		}

		/// <summary>
		/// Called when cluster connection is disconnected.  Attempt to reconnect
		/// </summary>
		/// <param name="connection"></param>
		void ClusterConnection_OnDisconnect(ClusterConnection connection)
		{
			// Disposes and forgets the connection; the null assignment goes through the property,
			// so bindings see the change.
			if (ClusterConnection != null)
			{
				ClusterConnection.Dispose();
				ClusterConnection = null;
				Console.WriteLine("Cluster Disconnected");
			}
			IsConnected = false;

			// Shared by the two dispatcher delegates below: the first creates the window and the
			// second closes it if it was created.
			ErrorWindow errorWindow = null;
			//show the retry dialog.
			if (!UserInitiatedDisconnect)
			{
				// Queued asynchronously, so the reconnect loop below runs on this thread while the
				// dialog is open; ShowDialog blocks only the dispatcher delegate. The window is
				// created only if this cluster is the current one, and closing it stops the loop
				// through errorWindow_Closed.
				ClusterManagerModel.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
					 (ThreadStart)(delegate()
					 {
						 if (this == ClusterManagerModel.Instance.CurrentCluster)
						 {
							 errorWindow = new ErrorWindow();
							 errorWindow.Title = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("PleaseWait");
							 errorWindow.ErrorText = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("ReconnectingToCluster");
							 errorWindow.ButtonText = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("Cancel");
							 errorWindow.ProgressVisibility = Visibility.Visible;
							 errorWindow.Closed += errorWindow_Closed;
							 errorWindow.ShowDialog();
						 }
					 }));
				// Cleared before the loop so that a cancel from an earlier reconnect does not end
				// this one.
				ForceStopReconnect = false;
				//try to reconnect.
				int tryCount = 2;
				// The check tryCount-- <= 0 passes on the third failure (2, 1, 0), so Connect runs
				// at most three times, each with its own five login attempts; Connect's internal
				// Disconnect returns at once because _isConnected is already false.
				while (!ForceStopReconnect)
				{
					Console.WriteLine("Connecting to selected cluster, after disconnect " + tryCount);
					if (Connect()) break;
					if (tryCount-- <= 0)
					{
						Console.WriteLine("Timeout in reconnect");
						break;
					}
					Thread.Sleep(1000);
				}
				// Closing the window also fires errorWindow_Closed, which sets ForceStopReconnect,
				// but that no longer matters once the loop has ended. If the show delegate created
				// no window, errorWindow is null and nothing is closed.
				ClusterManagerModel.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
					 (ThreadStart)(delegate()
					 {
						 if (errorWindow != null)
							 errorWindow.Close();
					 }));
				// After the retries give up, the current cluster is deactivated, replaced by
				// NotConnectedModel and the user is told; a cluster that is no longer current is
				// left alone.
				if (!_isConnected)
				{
					ClusterManagerModel.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
						 (ThreadStart)(delegate()
						 {
							 if (this == ClusterManagerModel.Instance.CurrentCluster)
							 {
								 Deactivate();
								 ClusterManagerModel.Instance.CurrentCluster = ClusterManagerModel.Instance.NotConnectedModel;
								 MessageBox.Show(TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("FailedToReconnect"),
												 TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("LostConnectionCaption"),
												 MessageBoxButton.OK);
							 }
						 }));
				}
			}
		}

		/// <summary>
		/// Routes a monitor log entry by its id to the first submission whose SourceID matches and
		/// that has a MonitorLog; entries with a missing or empty id, or with no matching
		/// submission, are dropped.
		/// </summary>
		void ClusterConnection_OnMonitorLogUpdate(ClusterConnection connection, Outrun.Properties props)
		{
			if (props.hasProperty("id"))
			{
				string id = props.getString("id", string.Empty);
				if (!string.IsNullOrEmpty(id))
				{
					SubmissionDataModel sdm = null;
					lock (EnvironmentMonitor.JobStatusViewModel.SubmissionListLock)
					{
						// SourceID is the MonitorID set in StatusDataSource_OnNewMonitorState. The
						// lock covers only the search, and AddLogEntry runs outside it.
						sdm = _submissionDataModels.Where(s => s.SourceID == id && s.MonitorLog != null).FirstOrDefault();
					}
					if (sdm != null)
					{
						sdm.MonitorLog.AddLogEntry(props);
					}
				}
			}
		}

		void ClusterConnection_OnMonitorStatusUpdate(ClusterConnection connection, Outrun.Properties props)
		{
			// Monitor, task and workflow updates all feed the same EnqueueStatusUpdate, so the
			// three handlers differ only in which event they are attached to.
			if (_statusDataSource != null)
			{
				_statusDataSource.EnqueueStatusUpdate(props);
			}
		}

		/// <summary>
		/// Called when a task status update is received
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="props"></param>
		void ClusterConnection_OnTaskStatusUpdate(ClusterConnection connection, Outrun.Properties props)
		{
			if (_statusDataSource != null)
			{
				_statusDataSource.EnqueueStatusUpdate(props);
			}
		}

		/// <summary>
		/// Called when a workflow status update is received
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="props"></param>
		void ClusterConnection_OnWorkflowStatusUpdate(ClusterConnection connection, Outrun.Properties props)
		{
			if (_statusDataSource != null)
			{
				_statusDataSource.EnqueueStatusUpdate(props);
			}
		}

		/// <summary>
		/// Logs a ClusterConnection log entry to file.
		/// </summary>
		/// <param name="message">text of log entry</param>
		void connection_OnConnectionConnetionLogEntry(string message)
		{
			//Add message to application log
			Logger.Log(Logger.LogLevel.DEBUG, message);
		}

		/// <summary>
		/// Raised whenever the reconnect window closes, including the close done by code after the
		/// loop; the handler unhooks itself, so each window fires it once.
		/// </summary>
		void errorWindow_Closed(object sender, EventArgs e)
		{
			ForceStopReconnect = true;
			Window w = sender as Window;
			if (w != null)
				w.Closed -= errorWindow_Closed;
		}

		/// <summary>
		/// Removes the model from the dictionary by its ID and from the bound collection, either of
		/// which may already lack it; the model is not disposed here.
		/// </summary>
		public void DisposeOfSubmissionDataModel(SubmissionDataModel sdm)
		{
			if (_submissionDataModelDB.ContainsKey(sdm.ID))
			{
				_submissionDataModelDB.Remove(sdm.ID);
			}
			lock (EnvironmentMonitor.JobStatusViewModel.SubmissionListLock)
			{
				if (_submissionDataModels.Contains(sdm))
				{
					_submissionDataModels.Remove(sdm);
				}
			}
		}

		/// <summary>
		/// Unhooked at once, so this state raises nothing further into this model.
		/// </summary>
		private void MonitorState_OnDisposeMonitorState(MonitorState ms)
		{
			ms.OnUpdateMonitorState -= MonitorState_OnUpdateMonitorState;
			ms.OnDisposeMonitorState -= MonitorState_OnDisposeMonitorState;

			// Read now and captured for the queued delegate, which runs later on the dispatcher.
			string wid = ms.WorkflowID;

			// Removes the submission keyed by this workflow ID. Each child workflow is first
			// cleared from the status data source, then Children is emptied and the submission
			// leaves both the dictionary and the collection; any failure is swallowed.
			Dispatcher.BeginInvoke(DispatcherPriority.Background,
				(ThreadStart)(delegate()
				{
					try
					{
						SubmissionDataModel sdm = null;
						if (_submissionDataModelDB.ContainsKey(wid))
						{
							sdm = _submissionDataModelDB[wid];
							foreach (var wdm in sdm.Children)
							{
								_statusDataSource.ClearWorkflow(wdm.ID);
							}
							sdm.Children.Clear();
							_submissionDataModelDB.Remove(wid);
							lock (EnvironmentMonitor.JobStatusViewModel.SubmissionListLock)
							{
								_submissionDataModels.Remove(sdm);
							}
						}
					}
					catch
					{
					}
				}));
		}

		/// <summary>
		/// Only IsRunning and WorkflowPriority changes are copied to the submission; other property
		/// names and unknown workflow IDs are ignored.
		/// </summary>
		private void MonitorState_OnUpdateMonitorState(MonitorState ms, string propName, Type propType)
		{
			Dispatcher.BeginInvoke(DispatcherPriority.Background,
				(ThreadStart)(delegate()
				{
					try
					{
						SubmissionDataModel sdm = null;
						if (_submissionDataModelDB.ContainsKey(ms.WorkflowID))
						{
							sdm = _submissionDataModelDB[ms.WorkflowID];
							if(propName == "IsRunning")
							{
								sdm.IsRunning = ms.IsRunning;
							}
							else if(propName == "WorkflowPriority")
							{
								sdm.WorkflowPriority = ms.WorkflowPriority;
							}
						}
					}
					catch
					{
					}
				}));
		}

		private void StatusDataSource_OnNewMonitorState(MonitorState ms)
		{
			// Hooked before the creation delegate is queued, so update and dispose events can
			// arrive from this point on.
			ms.OnUpdateMonitorState += MonitorState_OnUpdateMonitorState;
			ms.OnDisposeMonitorState += MonitorState_OnDisposeMonitorState;
			Dispatcher.BeginInvoke(DispatcherPriority.Background,
				(ThreadStart)(delegate()
				{
					try
					{
						// A monitor state whose WorkflowID is already known is ignored, so each
						// submission is created only once.
						if (!_submissionDataModelDB.ContainsKey(ms.WorkflowID))
						{
							SubmissionDataModel sdm = new SubmissionDataModel(ms.WorkflowID, ms.Name);
							sdm.MonitorSubmissionName = ms.SubmissionName;
							sdm.URL = ms.URL;
							sdm.SubmitTime = ms.SubmissionTime;
							sdm.SubType = SubmissionDataModel.SubmissionType.MonitorSourceSubmission;
							sdm.ProgressObject = new ProgressObjectSuccess(sdm);
							sdm.IsRunning = ms.IsRunning;
							sdm.SourceID = ms.MonitorID;
							sdm.MonitorLog = new MonitorLogDataSource(ms.MonitorID);
							sdm.WorkflowPriority = ms.WorkflowPriority;

							// The submitter is the text after the last comma of the unescaped URL
							// fragment: a fragment "#a,b,c" gives "c", and with no comma
							// LastIndexOf returns -1, so the whole fragment, '#' included, is
							// kept. A URL that Uri rejects throws before the submission is stored,
							// and the empty catch drops it.
							Uri url = new Uri(ms.URL);
							string host = Uri.UnescapeDataString(url.Fragment);;
							host = host.Substring(host.LastIndexOf(',') + 1);
							sdm.SubmitterClient = host;

							// Stored in the dictionary first, then in the collection, and only
							// then activated.
							_submissionDataModelDB.Add(ms.WorkflowID, sdm);
							lock (EnvironmentMonitor.JobStatusViewModel.SubmissionListLock)
							{
								SubmissionDataModels.Add(sdm);
							}
							sdm.Activate();
						}
					}
					catch
					{
					}
				}));
		}

		private void StatusDataSource_OnNewTaskState(TaskState ts)
		{
			ts.OnDisposeTaskState += TaskState_OnDisposeTaskState;
			Dispatcher.BeginInvoke(DispatcherPriority.Background,
				(ThreadStart)(delegate()
				{
					try
					{
						WorkflowDataModel parentwdm = null;
						// A task model is created for every new task state; its WorkflowDataModel
						// stays null when the workflow ID is empty or not yet known.
						TaskDataModel tdm = new TaskDataModel(ts);
						if (!string.IsNullOrEmpty(ts.Workflow.WorkflowID) && _workflowDataModelDB.ContainsKey(ts.Workflow.WorkflowID))
						{
							parentwdm = _workflowDataModelDB[ts.Workflow.WorkflowID];
						}
						tdm.WorkflowDataModel = parentwdm;
						lock (EnvironmentMonitor.JobStatusViewModel.TaskListLock)
						{
							TaskDataModels.Add(tdm);
						}
						// Keyed by InstanceNumber for LookupTaskDataModelInstance; the collection
						// add above happens first.
						_taskDataModelDB.Add(tdm.InstanceNumber, tdm);
						tdm.Activate();
					}
					catch
					{
					}
				}));
		}

		private void StatusDataSource_OnNewWorkflowState(WorkflowState ws)
		{
			ws.OnDisposeWorkflowState += this.WorkflowState_OnDisposeWorkflowState;
			Dispatcher.BeginInvoke(DispatcherPriority.Background,
				(ThreadStart)(delegate()
				{
					try
					{
						SubmissionDataModel parentsdm = null;
						// A workflow state with no ParentID leaves parentsdm null, so no workflow
						// model is created for it.
						if (!string.IsNullOrEmpty(ws.ParentID))
						{
							// An unknown ParentID creates a FileSourceSubmission from the
							// workflow's submission details, so the first workflow of a submission
							// also brings its parent into view.
							if (_submissionDataModelDB.ContainsKey(ws.ParentID))
							{
								parentsdm = _submissionDataModelDB[ws.ParentID];
							}
							else
							{
								parentsdm = new SubmissionDataModel(ws.ParentID, ws.SubmissionName);
								parentsdm.SubType = SubmissionDataModel.SubmissionType.FileSourceSubmission;
								parentsdm.SubmitTime = ws.SubmissionTime;
								parentsdm.SubmitterClient = ws.SubmissionClient;
								_submissionDataModelDB.Add(ws.ParentID, parentsdm);
								lock (EnvironmentMonitor.JobStatusViewModel.SubmissionListLock)
								{
									_submissionDataModels.Add(parentsdm);
								}
								parentsdm.Activate();
							}
						}

						if (parentsdm != null)
						{
							// The display name falls back to the workflow ID when the workflow has
							// no name.
							WorkflowDataModel wdm = new WorkflowDataModel(ws.WorkflowID, string.IsNullOrEmpty(ws.WorkflowName) ? ws.WorkflowID : ws.WorkflowName, parentsdm, ws);
							wdm.SequenceNumber = ws.SequenceNumber;
							// Each new workflow overwrites this, so it holds the sequence number
							// of the most recently reported workflow, not necessarily the highest
							// one.
							parentsdm.LatestSequenceNumber = ws.SequenceNumber;
							// Dictionary.Add throws on a WorkflowID already present; the empty
							// catch then skips the collection add and Activate, so the same
							// workflow is never listed twice.
							_workflowDataModelDB.Add(ws.WorkflowID, wdm);
							lock (EnvironmentMonitor.JobStatusViewModel.WorkflowListLock)
							{
								_workflowDataModels.Add(wdm);
							}
							wdm.Activate();
						}
					}
					catch
					{
					}
				}));
		}

		private void TaskState_OnDisposeTaskState(TaskState ts)
		{
			// Unhooked at once; the TaskID is copied for the queued delegate.
			ts.OnDisposeTaskState -= TaskState_OnDisposeTaskState;
			string tid = ts.TaskID;

			Dispatcher.BeginInvoke(DispatcherPriority.Background,
				(ThreadStart)delegate()
				{
					try
					{
						IEnumerable<TaskDataModel> tdms;
						lock (EnvironmentMonitor.JobStatusViewModel.TaskListLock)
						{
							// The task model is matched by its JobID against the state's TaskID,
							// and only the first match is removed, from the dictionary by its
							// InstanceNumber and from the collection.
							tdms = _taskDataModels.Where(j => j.JobID == tid);
							if (tdms != null && tdms.Count() > 0)
							{
								TaskDataModel tdm = tdms.First();
								_taskDataModelDB.Remove(tdm.InstanceNumber);
								_taskDataModels.Remove(tdm);
							}
						}
					}
					catch
					{
					}
				});
		}

		private void WorkflowState_OnDisposeWorkflowState(WorkflowState ws)
		{
			// Unhooked at once; only the workflow ID is copied, while ws.ParentID is read later
			// inside the delegate.
			ws.OnDisposeWorkflowState -= WorkflowState_OnDisposeWorkflowState;
			string wid = ws.WorkflowID;

			Dispatcher.BeginInvoke(DispatcherPriority.Background,
				(ThreadStart)(delegate()
				{
					try
					{
						if (_workflowDataModelDB.ContainsKey(wid))
						{
							WorkflowDataModel wdm = _workflowDataModelDB[wid];
							_workflowDataModelDB.Remove(wid);
							lock (EnvironmentMonitor.JobStatusViewModel.WorkflowListLock)
							{
								_workflowDataModels.Remove(wdm);
							}
							wdm.Children.Clear();
							// Detaches the workflow from its parent submission; the submission
							// itself stays even when this was its last workflow.
							if (_submissionDataModelDB.ContainsKey(ws.ParentID))
							{
								_submissionDataModelDB[ws.ParentID].UnregisterChild(wdm);
							}
						}
					}
					catch
					{
					}
				}));
		}
	}
}
