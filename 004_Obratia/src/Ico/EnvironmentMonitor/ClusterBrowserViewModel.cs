/*
 * Adapts the shared cluster manager model for the cluster window. It builds the operation combo
 * box list and the local node status label, and it holds command objects that connect to, join,
 * create, leave or delete a cluster or open a manual join/submit dialog. A selection in the view
 * goes through SelectCommand into UpdateAvailableCommands, which rebuilds OperationCollection and
 * sets whether the manual join/submit command can run. DoSelectedOperation then runs the command
 * that matches the chosen item's Tag. Most decisions read the local node flags "private" and
 * "backup" and ClusterManagerModel.Instance. A successful join or leave clears the stored
 * settings, refreshes local node info and then sets CurrentCluster, in that order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Obratia.Ico.DataModel;
using Obratia.Outrun.Utilities;

namespace Obratia.Ico.EnvironmentMonitor
{
	/// <summary>
	/// The ClusterBrowserViewModel interfaces with the ClusterManagerModel acting as an adapter
	/// between the ClusterManagerModel and various views
	/// </summary>
	public class ClusterBrowserViewModel : ViewModelBase
	{
		/// <summary>
		/// The model passed to the constructor, exposed through the ClusterManagerModel property.
		/// SelectedClusters and ConnectCommand reach it that way, while most other code here goes
		/// to ClusterManagerModel.Instance directly.
		/// </summary>
		ClusterManagerModel clusterManagerModel;

		/// <summary>
		/// Values stored in each ComboBoxItem's Tag. DoSelectedOperation switches on them; a value
		/// with no case there, such as the two Accepting values, falls to default and does nothing.
		/// </summary>
		public enum ClusterComboBoxValues
		{
			ChooseAnOperation,
			OperateAlone,
			CreateCluster,
			SubmitToCluster,
			JoinCluster,
			AcceptingAllJobs,
			AcceptingOnlyMyJobs
		};

		/// <summary>
		/// The commands are created first, each holding this view model. The binding returned by
		/// Register for ClusterWindow is then added to CommandBindings, so that window can route
		/// the manual join/submit command here.
		/// </summary>
		public ClusterBrowserViewModel(ClusterManagerModel clusterManagerModel)
		{
			this.connectCommandModel = new ClusterBrowserViewModel.ConnectCommand(this);
			this.joinClusterCommandModel = new ClusterBrowserViewModel.JoinClusterCommand(this);
			this.manualJoinSubmitToClusterCommand = new ClusterBrowserViewModel.ManualJoinSubmitToClusterCommand(this);
			this.createWorkgroupCommand = new ClusterBrowserViewModel.CreateWorkgroupCommand(this);
			this.leaveWorkgroupCommand = new ClusterBrowserViewModel.LeaveWorkgroupCommand(this);
			this.deleteWorkgroupCommand = new ClusterBrowserViewModel.DeleteWorkgroupCommand(this);
			// This field is typed SelectCommand rather than CommandModelBase because SelectCommand
			// implements ICommand directly.
			this.selectClusterCommandModel = new ClusterBrowserViewModel.SelectCommand(this);
			this.clusterManagerModel = clusterManagerModel;

			this.CommandBindings.Add(this.ManualJoinSubmitToClusterCommandModel.Register(typeof(Ico.ClusterAdministration.ClusterWindow)));

			ComboBoxItem item = new ComboBoxItem();
			item.Content = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("Cluster.AcceptingAllJobs");
			item.Tag = ClusterComboBoxValues.AcceptingAllJobs;
			// The all-jobs item starts selected when "jobs-only-this-machine" is false, which is
			// also the result when the flag is unset. The next item reads the same flag, so
			// exactly one of the two starts selected.
			if (UserDataHelper.Instance.LocalNodeInfo.getBoolean("jobs-only-this-machine", false) == false)
				item.IsSelected = true;
			else
				item.IsSelected = false;

			item = new ComboBoxItem();
			item.Content = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("Cluster.AcceptingOnlyMyJobss");
			item.Tag = ClusterComboBoxValues.AcceptingOnlyMyJobs;
			item.IsSelected = UserDataHelper.Instance.LocalNodeInfo.getBoolean("jobs-only-this-machine", false);
		}

		#region ClusterManagerModel

		/// <summary>
		/// Get back the ClusterManagerModelData that represents the data model behind the cluster browser
		/// </summary>
		public ClusterManagerModel ClusterManagerModel { get { return this.clusterManagerModel; } }

		#endregion // ClusterManagerModel

		#region ClusterNameToCreate

		/// <summary>
		/// Defaults to the lower-cased machine name.
		/// </summary>
		string clusterNameToCreate = Environment.MachineName.ToLower();

		public string ClusterNameToCreate
		{
			get { return this.clusterNameToCreate; }
			set
			{
				// PropertyChanged is raised only on a real change, so assigning the same name
				// again sends no notification.
				if (this.clusterNameToCreate != value)
				{
					this.clusterNameToCreate = value;
					this.SendPropertyChanged("ClusterNameToCreate");
				}
			}
		}

		#endregion // ClusterNameToCreate

		#region ConnectCommandModel, CreateWorkgroupCommandModel, DeleteWorkgroupCommandModel, JoinClusterCommandModel, LeaveWorkgroupCommandModel, ManualJoinSubmitToClusterCommandModel

		// Create the Command instances for this ViewModel
		CommandModelBase connectCommandModel;
		CommandModelBase createWorkgroupCommand;
		CommandModelBase deleteWorkgroupCommand;
		CommandModelBase joinClusterCommandModel;
		CommandModelBase leaveWorkgroupCommand;
		CommandModelBase manualJoinSubmitToClusterCommand;

		/// <summary>
		/// Get back the ConnectCommandModle for this ViewModel
		/// </summary>
		public CommandModelBase ConnectCommandModel
		{
			get { return this.connectCommandModel; }
		}

		/// <summary>
		/// Get back the CreateWorkgroupCommand for this ViewMOdel
		/// </summary>
		public CommandModelBase CreateWorkgroupCommandModel
		{
			get { return this.createWorkgroupCommand; }
		}

		/// <summary>
		/// Get back the DeleteWorkgroupCommand for this ViewModel
		/// </summary>
		public CommandModelBase DeleteWorkgroupCommandModel
		{
			get { return this.deleteWorkgroupCommand; }
		}

		/// <summary>
		/// Get back the JoinClusterCommandModel for this ViewModel
		/// </summary>
		public CommandModelBase JoinClusterCommandModel
		{
			get { return this.joinClusterCommandModel; }
		}

		/// <summary>
		/// Get back the LeaveWorkgroupCommandModel for this ViewModel
		/// </summary>
		public CommandModelBase LeaveWorkgroupCommandModel
		{
			get { return this.leaveWorkgroupCommand; }
		}

		/// <summary>
		/// Get back the ManualJoinSubmitToClusterCommandModle for this ViewModel
		/// </summary>
		public CommandModelBase ManualJoinSubmitToClusterCommandModel
		{
			get { return this.manualJoinSubmitToClusterCommand; }
		}

		#endregion

		#region OperationCollection

		/// <summary>
		/// Items for the operation combo box. UpdateAvailableCommands clears and refills this same
		/// instance, so bound views see collection change notifications rather than a property
		/// change.
		/// </summary>
		ObservableCollection<ComboBoxItem> operationCollection = new ObservableCollection<ComboBoxItem>();

		public ObservableCollection<ComboBoxItem> OperationCollection
		{
			get { return this.operationCollection; }
			private set
			{
				if (this.operationCollection != value)
				{
					this.operationCollection = value;
					this.SendPropertyChanged("OperationCollection");
				}
			}
		}

		#endregion // OperationCollection

		#region PrivateNodeIsConnectedTo

		/// <summary>
		/// Status text built by UpdateThisMachineNodeInformation. It stays empty until that method
		/// runs.
		/// </summary>
		string privateNodeIsConnectedTo = string.Empty;

		public string PrivateNodeIsConnectedTo
		{
			get { return this.privateNodeIsConnectedTo; }
			private set
			{
				if (this.privateNodeIsConnectedTo != value)
				{
					this.privateNodeIsConnectedTo = value;
					this.SendPropertyChanged("PrivateNodeIsConnectedTo");
				}
			}
		}

		#endregion // PrivateNodeIsConnectedTo

		#region SelectClusterCommandModel

		SelectCommand selectClusterCommandModel;

		/// <summary>
		/// When the selection of ClusterDataModel items change we check the selected items to see if we should
		/// update the collection of available commands. For example, when a node is compatible commands like,
		/// "Create a new cluster..." will be available for execution.
		/// </summary>
		public SelectCommand SelectClusterCommandModel
		{
			get { return this.selectClusterCommandModel; }
		}

		#endregion // SelectClusterCommandModel

		#region SelectedClusters

		/// <summary>
		/// This property returns a list of ClusterDataModel items that are in the underlying ComlpatibleClusterDataModels list and
		/// are considered selected
		/// </summary>
		public List<ClusterDataModel> SelectedClusters
		{
			get
			{
				// A new list is built on every get. It holds only items whose IsSelected is true,
				// in ClusterDataModels order. Callers that read the property several times walk
				// the collection each time.
				List<ClusterDataModel> selected = new List<ClusterDataModel>();
				System.Collections.Generic.IEnumerator<ClusterDataModel> e =
					this.clusterManagerModel.ClusterDataModels.GetEnumerator();
				while (e.MoveNext())
				{
					ClusterDataModel dataModel = e.Current;
					if (dataModel.IsSelected == true)
						selected.Add(dataModel);
				}
				return selected;
			}
		}

		#endregion // SelectedClusters

		#region public void DoSelectedOperation(ClusterWindow window, ClusterComboBoxValues operation)
		/// <summary>
		/// Runs the action for the operation chosen in the combo box. ChooseAnOperation and any
		/// unmatched value do nothing.
		/// </summary>
		public void DoSelectedOperation(Ico.ClusterAdministration.ClusterWindow window, ClusterComboBoxValues operation)
		{
			switch (operation)
			{
				case ClusterComboBoxValues.ChooseAnOperation:
					break;
				case ClusterComboBoxValues.JoinCluster:
					// The commands reached from this switch never read their event args, which is
					// why null can be passed here.
					this.JoinClusterCommandModel.OnExecute(this, null);
					break;
				case ClusterComboBoxValues.SubmitToCluster:
					{
						// First throws when nothing is selected, so this branch needs at least one
						// selected cluster. With several selected, the first in ClusterDataModels
						// order is used.
						ClusterDataModel selected = this.SelectedClusters.First<ClusterDataModel>();
						// Submitting only makes the cluster current and stores its name and
						// address in the settings; no join call is made here.
						ClusterManagerModel.Instance.CurrentCluster = selected;
						Obratia.Ico.Properties.Settings.Default.BonjourSubmittingClusterName = selected.Name;
						Obratia.Ico.Properties.Settings.Default.BonjourSubmittingClusterAddress = selected.ClusterAddress;
					}
					break;
				case ClusterComboBoxValues.CreateCluster:
					this.CreateWorkgroupCommandModel.OnExecute(this, null);
					break;
				case ClusterComboBoxValues.OperateAlone:
					this.LeaveWorkgroupCommandModel.OnExecute(this, null);
					break;
				default:
					break;
			}
		}
		#endregion

		#region public void UpdateAvailableCommands(DataModelBase dm)
		/// <summary>
		/// Based on the information we have about the current selection change the available commands.
		/// </summary>
		/// <param name="dm"></param>
		public void UpdateAvailableCommands(DataModelBase dm)
		{
			// The "private" flag, false when unset, decides which branch below runs.
			bool isPrivateNode = Obratia.Outrun.Utilities.UserDataHelper.Instance.LocalNodeInfo.getBoolean("private", false);
			// Each call rebuilds the list from empty. "Choose an operation..." is always added
			// first and starts selected.
			this.OperationCollection.Clear();

			// Always show "Choose an operation..." option.
			ComboBoxItem choose = new ComboBoxItem();
			choose.Content = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("Cluster.ChooseAnOperation");
			choose.Tag = ClusterComboBoxValues.ChooseAnOperation;
			choose.IsSelected = true;
			this.OperationCollection.Add(choose);

			// We are public and the clsuter we are looking at is not the one we are connected to
			if (isPrivateNode == false
				|| (isPrivateNode == true
				 && (ClusterManagerModel.Instance.CurrentCluster != ClusterManagerModel.Instance.PrivateNode
				  && ClusterManagerModel.Instance.CurrentCluster != ClusterManagerModel.Instance.NotConnectedModel)))
			{
				// This branch is reached when the node is not private, or is private but currently
				// connected to a cluster other than PrivateNode and NotConnectedModel. The list is
				// then only Choose plus Operate alone, whatever dm is.
				ComboBoxItem operateAlone;
				operateAlone = new ComboBoxItem();
				operateAlone.Content = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("Cluster.OperateAlone");
				operateAlone.Tag = ClusterComboBoxValues.OperateAlone;
				operateAlone.IsSelected = false;
				this.OperationCollection.Add(operateAlone);

				((ClusterBrowserViewModel.ManualJoinSubmitToClusterCommand)this.manualJoinSubmitToClusterCommand).JoinedOrSubmitting = true;
				// Returning here skips the reset at the end of the method. JoinedOrSubmitting
				// stays true, so the manual join/submit command reports that it cannot execute.
				return;
			}
			else if (dm is ClusterDataModel && (dm as ClusterDataModel).IsCompatible == true)
			{
				// A compatible cluster is selected while the node is private and not connected
				// elsewhere. A private cluster offers only Create; any other cluster offers
				// Create, Submit and Join, in that order.
				ClusterDataModel cluster = dm as ClusterDataModel;
				if (cluster.IsPrivateCluster == true)
				{
					choose = new ComboBoxItem();
					choose.Content = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("Cluster.CreateCluster");
					choose.Tag = ClusterComboBoxValues.CreateCluster;
					choose.IsSelected = false;
					this.OperationCollection.Add(choose);
				}
				else
				{
					choose = new ComboBoxItem();
					choose.Content = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("Cluster.CreateCluster");
					choose.Tag = ClusterComboBoxValues.CreateCluster;
					choose.IsSelected = false;
					this.OperationCollection.Add(choose);

					choose = new ComboBoxItem();
					choose.Content = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("Cluster.SubmitToCluster");
					choose.Tag = ClusterComboBoxValues.SubmitToCluster;
					choose.IsSelected = false;
					this.OperationCollection.Add(choose);

					choose = new ComboBoxItem();
					choose.Content = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("Cluster.JoinCluster");
					choose.Tag = ClusterComboBoxValues.JoinCluster;
					choose.IsSelected = false;
					this.OperationCollection.Add(choose);
				}
			}
			else if (dm == null || dm is NodeModel)
			{
				{
					// No selection offers only Create. That covers a null dm, which is also what
					// SelectCommand passes for a parameter that is not a DataModelBase, and a node
					// selection. An incompatible cluster matches no branch and leaves just Choose.
					choose = new ComboBoxItem();
					choose.Content = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("Cluster.CreateCluster");
					choose.Tag = ClusterComboBoxValues.CreateCluster;
					choose.IsSelected = false;
					this.OperationCollection.Add(choose);
				}
			}

			((ClusterBrowserViewModel.ManualJoinSubmitToClusterCommand)this.manualJoinSubmitToClusterCommand).JoinedOrSubmitting = false;
		}
		#endregion // public void UpdateAvailableCommands(DataModelBase dm)

		#region public void UpdateThisMachineNodeInformation(ClusterDataModel dm)
		/// <summary>
		/// Generate the label that shows that this node is connected or not connected, private, or part of
		/// some cluster
		/// </summary>
		public void UpdateThisMachineNodeInformation(ClusterDataModel dm)
		{
			// This runs on every call, before any LocalNodeInfo flag below is read.
			ControlInterfaceManager.Instance.GetLocalNodeInfo();

			// Shared prefix, e.g. "<ThisMachine> (edit-bay-3) ". The trailing space separates it
			// from the status text appended to nodeStatusLabel.
			string thisMachineLabel = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("Cluster.ThisMachine") + " (" + Environment.MachineName.ToLower() + ") ";
			// nodeStatusLabel grows from this prefix: each branch appends a status resource and,
			// where there is one, " " plus a name. Each branch also sets MonitorExpanderTitle
			// separately.
			string nodeStatusLabel = thisMachineLabel;

			// dm must not be null, because IsConnected is read before anything else. When dm is
			// not connected, both the label and the expander title show the not-connected text.
			if (dm.IsConnected == false)
			{
				nodeStatusLabel += TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("Cluster.IsNotConnected");

				MainApplicationWindowViewModel.Instance.MonitorExpanderTitle = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("Cluster.IsNotConnected");
			}
			else
			{
				if (UserDataHelper.Instance.LocalNodeInfo.getBoolean("private", false) == true)
				{
					// A private node connected to some other cluster is submitting to it. The
					// stored IP is added in parentheses only when the name equals the stored
					// SubmittingClusterName; for example "farm" becomes "farm (" +
					// SubmittingClusterIpAddress + ")".
					if (ClusterManagerModel.Instance.CurrentCluster != ClusterManagerModel.Instance.PrivateNode)
					{
						string submittingClusterName = ClusterManagerModel.Instance.CurrentCluster.Name;
						if (submittingClusterName == Obratia.Ico.Properties.Settings.Default.SubmittingClusterName)
							submittingClusterName = submittingClusterName + " (" + Obratia.Ico.Properties.Settings.Default.SubmittingClusterIpAddress + ")";

						nodeStatusLabel += TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("Cluster.IsSubmittingTo");
						nodeStatusLabel = nodeStatusLabel + " " + submittingClusterName;

						MainApplicationWindowViewModel.Instance.MonitorExpanderTitle = submittingClusterName;
					}
					else
					{
						// A private node on its own: the expander title is the prefix alone,
						// including its trailing space.
						nodeStatusLabel += TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("Cluster.IsPrivate");
						MainApplicationWindowViewModel.Instance.MonitorExpanderTitle = thisMachineLabel;
					}
				}
				else
				{
					// Member node: the "cluster-name" flag is used, and dm.Name replaces it only
					// when that flag is null or empty. The same IP suffix rule then applies,
					// checked against JoinedClusterName.
					string clusterName = UserDataHelper.Instance.LocalNodeInfo.getString("cluster-name", string.Empty);
					if (string.IsNullOrEmpty(clusterName))
						clusterName = dm.Name;

					if (clusterName == Obratia.Ico.Properties.Settings.Default.JoinedClusterName)
						clusterName = clusterName + " (" + Obratia.Ico.Properties.Settings.Default.JoinedClusterIpAddress + ")";

					// The "backup" flag chooses the master-of wording over part-of. The cluster
					// name is appended the same way in both cases.
					if (UserDataHelper.Instance.LocalNodeInfo.getBoolean("backup", false) == true)
					{
						nodeStatusLabel += TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("Cluster.IsMasterOf");
						nodeStatusLabel = nodeStatusLabel + " " + clusterName;
					}
					else
					{
						nodeStatusLabel += TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("Cluster.IsPartOf");
						nodeStatusLabel = nodeStatusLabel + " " + clusterName;
					}
					
					MainApplicationWindowViewModel.Instance.MonitorExpanderTitle = clusterName;
				}
			}

			// This raises PropertyChanged only when the text differs from the previous label.
			this.PrivateNodeIsConnectedTo = nodeStatusLabel;

			// The first selected compatible cluster, in ClusterDataModels order, drives the
			// operation list. dm is used only when there is no such cluster.
			foreach (ClusterDataModel item in this.ClusterManagerModel.ClusterDataModels)
			{
				if (item.IsSelected == true && item.IsCompatible == true)
				{
					this.UpdateAvailableCommands(item);
					return;
				}
			}

			this.UpdateAvailableCommands(dm);
		}
		#endregion

		#region Command Models
		/// <summary>
		/// Create a concrete version of the ConnectCommand class
		/// </summary>
		public class ConnectCommand : CommandModelBase
		{
			public ConnectCommand(ClusterBrowserViewModel clusterViewModel)
				: base(clusterViewModel)
			{
			}

			/// <summary>
			/// Acts only on a ClusterDataModel parameter that differs from the current cluster. It
			/// disconnects first, then makes the new selection current unless it is
			/// NotConnectedModel, in which case the node stays disconnected.
			/// </summary>
			public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
			{
				if (e.Parameter is ClusterDataModel)
				{
					ClusterDataModel newSelection = e.Parameter as ClusterDataModel;
					if (newSelection != (_viewModel as ClusterBrowserViewModel).ClusterManagerModel.CurrentCluster)
					{
						ClusterManagerModel.Instance.DisconnectFromCurrentCluster();

						// If not connected then we have choosen not to connect to a cluster
						if (newSelection != ClusterManagerModel.Instance.NotConnectedModel)
						{
							ClusterManagerModel.Instance.CurrentCluster = newSelection;
						}
					}
				}
			}

			public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
			{
				// Enabled only with exactly one selected cluster. Handled mirrors CanExecute, so
				// with zero or several selected the query is left to other handlers.
				// SelectedClusters is rebuilt for each of the two reads.
				e.CanExecute = (_viewModel as ClusterBrowserViewModel).SelectedClusters.Count == 1;
				e.Handled = (_viewModel as ClusterBrowserViewModel).SelectedClusters.Count == 1;
			}
		}

		/// <summary>
		/// Create an concrete version of the CreateWorkgroupCommand class
		/// </summary>
		public class CreateWorkgroupCommand : CommandModelBase
		{
			public CreateWorkgroupCommand(ClusterBrowserViewModel clusterViewModel)
				: base(clusterViewModel)
			{

			}

			public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
			{
				// Get the name of the workgroup we want to create
				Ico.ClusterAdministration.EnterClusterName name = new Ico.ClusterAdministration.EnterClusterName();
				name.Owner = MainApplicationWindow.clusterWindow;
				name.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				if (name.ShowDialog() == true)
				{
					// Do the Control Interface call to create the master node.
					string errDesc = string.Empty;
					// This is the same call JoinClusterCommand makes, but with the typed name and
					// true instead of false. On failure errDesc is shown and the current cluster
					// is kept. On success the old connection is dropped and local node info
					// refreshed, but CurrentCluster is not set here.
					if (ControlInterfaceManager.Instance.JoinCluster(name.workgroupName, true, out errDesc) == false)
					{
						System.Windows.MessageBox.Show(errDesc);
					}
					else
					{
						ClusterManagerModel.Instance.DisconnectFromCurrentCluster();
						ControlInterfaceManager.Instance.GetLocalNodeInfo();
					}
				}

			}

			public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
			{
				e.CanExecute = false;
				e.Handled = false;
				// Enabled only when the local node is private; otherwise CanExecute and Handled
				// both stay false.
				if (UserDataHelper.Instance.LocalNodeInfo.getBoolean("private", false) == true)
				{
					e.CanExecute = true;
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Create a concrete version of the DeleteWorkgroupCommand class
		/// </summary>
		public class DeleteWorkgroupCommand : CommandModelBase
		{
			public DeleteWorkgroupCommand(ClusterBrowserViewModel clusterViewModel)
				: base(clusterViewModel)
			{

			}

			public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
			{
				// The disconnect is flagged as user-initiated before MakePrivateNode is called.
				// Only on success is local node info refreshed and PrivateNode made current.
				// Unlike LeaveWorkgroupCommand, there is no warning dialog and the stored cluster
				// settings are kept.
				ClusterManagerModel.Instance.CurrentCluster.UserInitiatedDisconnect = true;

				string errDesc = string.Empty;
				if (ControlInterfaceManager.Instance.MakePrivateNode(out errDesc) == true)
				{
					ControlInterfaceManager.Instance.GetLocalNodeInfo();
					ClusterManagerModel.Instance.CurrentCluster = ClusterManagerModel.Instance.PrivateNode;
				}
			}

			public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
			{
				e.CanExecute = false;
				e.Handled = false;

				// Enabled only for a non-private node whose "backup" flag is true, the case
				// UpdateThisMachineNodeInformation labels as master of the cluster.
				if (UserDataHelper.Instance.LocalNodeInfo.getBoolean("private", false) == false
					&& UserDataHelper.Instance.LocalNodeInfo.getBoolean("backup", false) == true)
				{
					e.CanExecute = true;
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Create a concrete version of the JoinClusterCommand class
		/// </summary>
		public class JoinClusterCommand : CommandModelBase
		{
			public JoinClusterCommand(ClusterBrowserViewModel clusterViewModel)
				: base(clusterViewModel)
			{
			}

			public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
			{
				// Needs exactly one selected cluster; otherwise nothing happens.
				List<ClusterDataModel> selection = (_viewModel as ClusterBrowserViewModel).SelectedClusters;
				if (selection.Count == 1)
				{
					bool continueOn = true;
					// The warning is shown while the "warningWindow_joinCluster" setting is true,
					// and the window is given that setting's name. The user's answer in the dialog
					// decides whether the join goes ahead.
					if ((bool)Obratia.Ico.Properties.Settings.Default["warningWindow_joinCluster"] == true)
					{
						WarningWindow ww = new WarningWindow();
						ww.Owner = MainApplicationWindow.Instance;
						ww.WarningProperty = "warningWindow_joinCluster";
						ww.WarningMessage = "Joining a cluster will stop all current jobs running on your machine.";
						continueOn = ww.ShowDialog().Value;
					}

					if (continueOn == true)
					{
						string errDesc = string.Empty;
						// Joins by the selected cluster's name. On failure errDesc is shown and
						// nothing else changes.
						if (ControlInterfaceManager.Instance.JoinCluster(selection.First().Name, false, out errDesc) == false)
						{
							System.Windows.MessageBox.Show(errDesc);
						}
						else
						{
							// On success the old connection is dropped first. All six stored join
							// and submit settings are then cleared, so later status labels add no
							// IP suffix from an earlier join. The selected cluster is made current
							// only after the local node info refresh.
							ClusterManagerModel.Instance.DisconnectFromCurrentCluster();

							// Asjust things just in case there was a JoinClusterCommand with explicit IP before
							Obratia.Ico.Properties.Settings.Default.JoinedClusterIpAddress = string.Empty;
							Obratia.Ico.Properties.Settings.Default.JoinedClusterName = string.Empty;
							// Clear the interum join information
							Obratia.Ico.Properties.Settings.Default.SubmittingClusterIpAddress = string.Empty;
							Obratia.Ico.Properties.Settings.Default.SubmittingClusterName = string.Empty;
							Obratia.Ico.Properties.Settings.Default.BonjourSubmittingClusterAddress = string.Empty;
							Obratia.Ico.Properties.Settings.Default.BonjourSubmittingClusterName = string.Empty;

							// Set the current cluster selection
							Obratia.Ico.DataModel.ControlInterfaceManager.Instance.GetLocalNodeInfo();
							ClusterDataModel cdms = selection.First();
							ClusterManagerModel.Instance.CurrentCluster = cdms;
						}
					}
				}
			}

			public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
			{
				e.CanExecute = false;
				e.Handled = false;
				// The command can be enabled only when the node is private and exactly one cluster
				// other than PrivateNode is selected.
				if (
						UserDataHelper.Instance.LocalNodeInfo.getBoolean("private", false) == true
						&& (_viewModel as ClusterBrowserViewModel).SelectedClusters.Count == 1
						&& (_viewModel as ClusterBrowserViewModel).SelectedClusters[0] != ClusterManagerModel.Instance.PrivateNode
					)
				{
					// A selected cluster with no nodes enables the command outright. Otherwise its
					// first node must not be private, and a master must be found among its nodes.
					if ((_viewModel as ClusterBrowserViewModel).SelectedClusters[0].NodeModels.Count > 0)
					{
						if ((_viewModel as ClusterBrowserViewModel).SelectedClusters[0].NodeModels[0].IsPrivate == false)
						{
							// foundMaster ends true if any node is master. For example, nodes
							// [worker, master] enable the command, while [worker, worker] leave it
							// disabled.
							bool foundMaster = false;
							foreach (NodeModel item in (_viewModel as ClusterBrowserViewModel).SelectedClusters[0].NodeModels)
							{
								if (item.IsMaster == true)
									foundMaster = true;
							}

							if (foundMaster == true)
							{
								e.CanExecute = true;
								e.Handled = true;
							}
						}
					}
					else
					{
						e.CanExecute = true;
						e.Handled = true;
					}
				}
			}
		}

		/// <summary>
		/// Create a concrete version of the LeaveWorkgroupCommand class
		/// </summary>
		public class LeaveWorkgroupCommand : CommandModelBase
		{
			public LeaveWorkgroupCommand(ClusterBrowserViewModel clusterViewModel)
				: base(clusterViewModel)
			{
			}

			public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
			{
				// The disconnect is flagged as user-initiated before the warning dialog is shown.
				ClusterManagerModel.Instance.CurrentCluster.UserInitiatedDisconnect = true;

				bool continueOn = true;
				// This is the same warning gate as in JoinClusterCommand, keyed by
				// "warningWindow_leaveCluster".
				if ((bool)Obratia.Ico.Properties.Settings.Default["warningWindow_leaveCluster"] == true)
				{
					WarningWindow ww = new WarningWindow();
					ww.Owner = MainApplicationWindow.Instance;
					ww.WarningProperty = "warningWindow_leaveCluster";
					ww.WarningMessage = "Leaving a cluster will stop all current jobs running on your machine.";
					continueOn = ww.ShowDialog().Value;
				}

				if (continueOn == true)
				{
					string errDesc = string.Empty;
					// On success the same six settings as a join are cleared, local node info is
					// refreshed and PrivateNode is made current. The select command then runs with
					// PrivateNode so the operation list is rebuilt for it. On failure nothing else
					// changes.
					if (ControlInterfaceManager.Instance.MakePrivateNode(out errDesc) == true)
					{
                        // Adjust things just in case there was a JoinClusterCommand with explicit IP before
                        Obratia.Ico.Properties.Settings.Default.JoinedClusterIpAddress = string.Empty;
                        Obratia.Ico.Properties.Settings.Default.JoinedClusterName = string.Empty;
                        // Clear the interum join information
                        Obratia.Ico.Properties.Settings.Default.SubmittingClusterIpAddress = string.Empty;
                        Obratia.Ico.Properties.Settings.Default.SubmittingClusterName = string.Empty;
                        Obratia.Ico.Properties.Settings.Default.BonjourSubmittingClusterAddress = string.Empty;
                        Obratia.Ico.Properties.Settings.Default.BonjourSubmittingClusterName = string.Empty;

                        // Set the current cluster selection
                        ControlInterfaceManager.Instance.GetLocalNodeInfo();
						ClusterManagerModel.Instance.CurrentCluster = ClusterManagerModel.Instance.PrivateNode;

						(_viewModel as ClusterBrowserViewModel).selectClusterCommandModel.Execute(ClusterManagerModel.Instance.PrivateNode);
					}
				}
			}

			public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
			{
				e.CanExecute = false;
				e.Handled = false;
				// Enabled only for a node that is neither private nor "backup"; the backup case is
				// where DeleteWorkgroupCommand is enabled instead.
				if (UserDataHelper.Instance.LocalNodeInfo.getBoolean("private", false) == false
					&& UserDataHelper.Instance.LocalNodeInfo.getBoolean("backup", false) == false)
				{
					e.CanExecute = true;
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Create a concrete version of the ManualJoinSubmitToClusterCommand class
		/// </summary>
		public class ManualJoinSubmitToClusterCommand : CommandModelBase
		{
			/// <summary>
			/// UpdateAvailableCommands sets this flag: true on its early-return branch and false on
			/// every other path. CanExecute below is its negation.
			/// </summary>
			bool _joinedOrSubmitting = false;
			public bool JoinedOrSubmitting
			{
				get { return _joinedOrSubmitting; }
				set { _joinedOrSubmitting = value; }
			}

			public ManualJoinSubmitToClusterCommand(ClusterBrowserViewModel clusterViewModel)
				: base(clusterViewModel)
			{
			}

			public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
			{
				string errorDescription = string.Empty;
				// e.Parameter is passed unchanged, together with this view model, to the
				// ManualJoinSubmitToCluster dialog. A null or non-string parameter leaves
				// ipAddress null.
				string ipAddress = e.Parameter as string;
				// The parameter is the dialog's verb ("join" or "submit"); without one nothing
				// happens. The event is marked handled either way.
				if (string.IsNullOrEmpty(ipAddress) == false)
				{
					ClusterBrowserViewModel viewModel = _viewModel as ClusterBrowserViewModel;
					if (viewModel != null)
					{
						ManualJoinSubmitToCluster manualJoin = new ManualJoinSubmitToCluster(ipAddress, viewModel);

						// Only a confirmed dialog that produced a NewDataModel changes
						// CurrentCluster.
						if (manualJoin.ShowDialog().Value == true && manualJoin.NewDataModel != null)
						{
							Obratia.Ico.DataModel.ClusterManagerModel.Instance.CurrentCluster = manualJoin.NewDataModel;
						}
					}
				}

				e.Handled = true;
			}

			public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
			{
				e.CanExecute = (this.JoinedOrSubmitting == false);
				// Handled stays false, so other handlers on the route can still answer the query.
				e.Handled = false;
			}
		}

		/// <summary>
		/// Create a concrete version of the SelectCommand class which is the only way to update the ViewModel if new Commands are available
		/// </summary>
		public class SelectCommand : ICommand
		{
			/// <summary>
			/// The view model whose operation list Execute rebuilds.
			/// </summary>
			private ClusterBrowserViewModel viewModel;

			public SelectCommand(ClusterBrowserViewModel viewModel)
			{
				this.viewModel = viewModel;
			}
			public bool CanExecute(object parameter)
			{
				// Returns true for any parameter.
				return true;
			}

			public event EventHandler CanExecuteChanged;

			public void Execute(object parameter)
			{
				// The as cast turns any parameter that is not a DataModelBase into null.
				// UpdateAvailableCommands treats null as no selection and offers Create cluster,
				// unless its early branch applies.
				this.viewModel.UpdateAvailableCommands(parameter as DataModelBase);
			}
		}
		#endregion
	}
}
