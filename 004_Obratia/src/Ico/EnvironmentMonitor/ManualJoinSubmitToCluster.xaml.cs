/*
 * Drives a dialog in which the user types or picks a cluster address and, depending on the verb
 * "join" or "submit", either joins that cluster or records it as the submit target. The window
 * sets a ManualJoinSubmitToClusterViewModel as its DataContext; the view model registers the OK
 * and Cancel commands for this window type and loads the comma-separated address history from
 * Settings. OK asks ControlInterfaceManager for cluster data. On success it stores the cluster
 * address and name in Settings, adds the address to the history, saves it and closes with
 * DialogResult true. Callers then read the found cluster through the window's NewDataModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Windows.Input;
using Obratia.Ico.DataModel;
using Obratia.Ico.Properties;
using System.Text;

/// For Cluster Management UI
namespace Obratia.Ico.EnvironmentMonitor
{
	/// <summary>
	/// Enabled only while the combo box shows text; execution branches on the view model's Verb.
	/// </summary>
	public class OkJoinSubmitCommand : CommandModelBase
	{
        public OkJoinSubmitCommand(ManualJoinSubmitToClusterViewModel viewModel)
            : base(viewModel)
        {
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // With any other sender nothing runs, but the event is still marked handled.
            var view = sender as ManualJoinSubmitToCluster;
            if (view != null)
            {
                var viewModel = _viewModel as ManualJoinSubmitToClusterViewModel;
                if (viewModel != null)
                {
                    if (viewModel.Verb == "join")
                    {
                        // Typed text is used only when no history item is selected; a selected
                        // item takes precedence over typed text.
                        if (string.IsNullOrEmpty(viewModel.SelectedItem) == true && (string.IsNullOrEmpty(viewModel.IpAddress) == false))
                        {
                            viewModel.NewDataModel = ControlInterfaceManager.Instance.JoinClusterViaIpAddress(viewModel.IpAddress);
                        }
                        else if (string.IsNullOrEmpty(viewModel.SelectedItem) == false)
                        {
                            viewModel.NewDataModel = ControlInterfaceManager.Instance.JoinClusterViaIpAddress(viewModel.SelectedItem);
                        }
       
                        // A null result leaves the dialog open so the user can try another
                        // address.
                        if (viewModel.NewDataModel != null)
                        {
                            Settings.Default.JoinedClusterIpAddress = viewModel.NewDataModel.ClusterAddress;
                            Settings.Default.JoinedClusterName = viewModel.NewDataModel.Name;
                            viewModel.AddIpAddress(Settings.Default.JoinedClusterIpAddress);
                            // Joining drops the current cluster connection before the local node
                            // info is fetched again; submit mode skips both steps.
                            ClusterManagerModel.Instance.DisconnectFromCurrentCluster();

                            ControlInterfaceManager.Instance.GetLocalNodeInfo();
                            viewModel.SaveIpAddresses();
                            // DialogResult and Close are run through the window's Dispatcher so
                            // they execute on its UI thread.
                            view.Dispatcher.Invoke(new System.Action(() =>
                            {
                                view.DialogResult = true;
                                view.Close();
                            }));
                        }
                    }
                    else if (viewModel.Verb == "submit")
                    {
                        if (string.IsNullOrEmpty(viewModel.SelectedItem) == true && (string.IsNullOrEmpty(viewModel.IpAddress) == false))
                        {
                            viewModel.NewDataModel = ControlInterfaceManager.Instance.GetClusterInfoFromIpAddress(viewModel.IpAddress);
                        }
                        else if (string.IsNullOrEmpty(viewModel.SelectedItem) == false)
                        {
                            viewModel.NewDataModel = ControlInterfaceManager.Instance.GetClusterInfoFromIpAddress(viewModel.SelectedItem);
                        }

                        if (viewModel.NewDataModel != null)
                        {
                            // Submit stores its target under separate Submitting settings, so the
                            // joined-cluster settings stay untouched.
                            Settings.Default.SubmittingClusterIpAddress = viewModel.NewDataModel.ClusterAddress;
                            Settings.Default.SubmittingClusterName = viewModel.NewDataModel.Name;
                            viewModel.AddIpAddress(Settings.Default.SubmittingClusterIpAddress);
                            viewModel.SaveIpAddresses();
                            view.Dispatcher.Invoke(new System.Action(() =>
                            {
                                view.DialogResult = true;
                                view.Close();
                            }));
                        }
                    }
                }
            }
            e.Handled = true;
        }

        public override void OnQueryEnabled(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            var view = sender as ManualJoinSubmitToCluster;
            if (view != null)
            {
                // Reads the combo box text directly; for any other sender CanExecute keeps its
                // default.
                e.CanExecute = !string.IsNullOrEmpty(view.IPAddressComboBox.Text);
            }

            e.Handled = true;
        }
    }

    /// <summary>
    /// Closes the dialog with DialogResult false; no settings or history change.
    /// </summary>
    public class CancelJoinSubmitCommand : CommandModelBase
    {
        public CancelJoinSubmitCommand(ManualJoinSubmitToClusterViewModel viewModel)
            : base(viewModel)
        {
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var view = sender as ManualJoinSubmitToCluster;
            if (view != null)
            {
                  view.Dispatcher.Invoke(new System.Action(() =>
                    {
                        view.DialogResult = false;
                        view.Close();
                    }));
            }
            
            e.Handled = true;
        }
    }

    /// <summary>
    /// Holds the dialog state: the verb, the typed address, the selected history item, the address
    /// history and the cluster found by OK.
    /// </summary>
    public class ManualJoinSubmitToClusterViewModel: ViewModelBase
	{
        private CancelJoinSubmitCommand _cancelJoinSubmitCommand;
        private ClusterDataModel _newDataModel;
        private OkJoinSubmitCommand _okJoinSubmitCommand;
        private ClusterBrowserViewModel _parentViewModel;
        private ManualJoinSubmitToCluster _view;
        private string _selectedItem;
        private string _ipAddress = string.Empty;
        private List<string> _usedIpAddresses = new List<string>();
        private string _verb = string.Empty;


        /// <summary>
        /// Each command is registered for the ManualJoinSubmitToCluster type, and its binding is
        /// added to CommandBindings.
        /// </summary>
        public ManualJoinSubmitToClusterViewModel(string verb, ManualJoinSubmitToCluster view, ClusterBrowserViewModel parentViewModel)
		{

            this._verb = verb;
            this._view = view;
            this._parentViewModel = parentViewModel;

            this._cancelJoinSubmitCommand = new CancelJoinSubmitCommand(this);
            this.CommandBindings.Add(this._cancelJoinSubmitCommand.Register(typeof(ManualJoinSubmitToCluster)));

            this._okJoinSubmitCommand = new OkJoinSubmitCommand(this);
            this.CommandBindings.Add(this._okJoinSubmitCommand.Register(typeof(ManualJoinSubmitToCluster)));

			// we need to populate the combobox with the previously used ip addresses.
			if(string.IsNullOrEmpty(Settings.Default.UsedIpAddresses) == false)
			{
                string[] separator = { "," };
                // Empty pieces are dropped; e.g. "A,,B" gives A and B, and A becomes SelectedItem.
                string[] tmp = Settings.Default.UsedIpAddresses.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                foreach (var add in tmp)
                {
                    if (string.IsNullOrEmpty(add) == false)
                    {
                        _usedIpAddresses.Add(add);
                    }
                }

                if (_usedIpAddresses.Count > 0)
                {
                    SelectedItem = _usedIpAddresses[0];
                }
            }
        }

        public CancelJoinSubmitCommand CancelJoinSubmitCommandImpl
        {
            get { return this._cancelJoinSubmitCommand; }
        }

        public string IpAddress
        {
            get { return _ipAddress; }  
            set
            {
                if (_ipAddress != value)
                {
                    _ipAddress = value;
                    SendPropertyChanged("IpAddress");
                }
            }
        }

        /// <summary>
        /// Unlike IpAddress, this notifies on every set, even when the value is unchanged.
        /// </summary>
        public string SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                SendPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Set by the OK command from the cluster lookup.
        /// </summary>
        public ClusterDataModel NewDataModel
        {
            get { return _newDataModel; }
            set { _newDataModel = value; }
        }

        public OkJoinSubmitCommand OkJoinSubmitCommandImpl
        {
            get { return this._okJoinSubmitCommand; }
        }

        public ClusterBrowserViewModel ParentViewModel
        {
            get { return this._parentViewModel; }
        }

        public List<string> UsedIpAddresses
        {
            get { return this._usedIpAddresses; }
        }

        public string Verb
        {
            get { return this._verb; }
        }

        public ManualJoinSubmitToCluster View
        {
            get { return this._view; }
        }

        /// <summary>
        /// Appends ip unless it is empty or already present by exact string match; entries are
        /// never reordered, so the first one, which the constructor preselects, stays first.
        /// </summary>
        public void AddIpAddress(string ip)
        {
			if(string.IsNullOrEmpty(ip) == false)
			{
                var founds = _usedIpAddresses.Where((adr) => adr == ip);
                var found = founds.FirstOrDefault();
                if (found == null)
                {
                    _usedIpAddresses.Add(ip);
                }
			}
        }

        /// <summary>
        /// Joins the history with commas and trims the trailing comma: A and B give "A,B", and an
        /// empty list gives an empty string. The constructor splits this same format back.
        /// </summary>
        public void SaveIpAddresses()
        {
            var str = new StringBuilder();
            foreach(var add in _usedIpAddresses)
            {
                str.Append(add);
                str.Append(",");
            }

            var ips = str.ToString();
            if (ips.EndsWith(",") == true)
            {
                ips = ips.Remove(ips.Length - 1);
            }

            Settings.Default.UsedIpAddresses = ips;
        }
    }

	
	public partial class ManualJoinSubmitToCluster : Window
	{
		
		#region Constructor
		public ManualJoinSubmitToCluster(string verb, ClusterBrowserViewModel parentViewModel)
		{
			InitializeComponent();

            // The editable text box lives inside the combo box template; if the template has no
            // such part, its background is left unchanged.
            var textBox = IPAddressComboBox.Template.FindName("PART_EditableTextBox", IPAddressComboBox) as System.Windows.Controls.TextBox;
            if (textBox != null)
            {
                textBox.Background = System.Windows.Media.Brushes.Black;
            }

			// Created after InitializeComponent, so the combo box already exists when the commands
			// and bindings use it.
			this.DataContext = new ManualJoinSubmitToClusterViewModel(verb, this, parentViewModel);

            // Any other verb keeps the window's default title.
            if (verb == "join")
            {
                this.Title = "Join Cluster";
            }
            else if (verb == "submit")
            {
                this.Title = "Submit To Cluster";
            }

			// make sure the textbox has focus.
			System.Windows.Input.FocusManager.SetFocusedElement(this, IPAddressComboBox);
		}
		#endregion Constructor
		#region Methods
        #endregion Methods
        #region Properties

        /// <summary>
        /// Read by the caller after the dialog closes; the cast assumes DataContext is still the
        /// view model set in the constructor.
        /// </summary>
        public ClusterDataModel NewDataModel
        {
            get { return ((ManualJoinSubmitToClusterViewModel)this.DataContext).NewDataModel; }
        }
		#endregion Properties
		#region Event Handlers
		#endregion Event Handlers

        /// <summary>
        /// Copies the combo box text into IpAddress on each key release; this is how typed text
        /// reaches the view model.
        /// </summary>
        private void IPAddressTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            ((ManualJoinSubmitToClusterViewModel)this.DataContext).IpAddress = this.IPAddressComboBox.Text;
        }
    }
}
