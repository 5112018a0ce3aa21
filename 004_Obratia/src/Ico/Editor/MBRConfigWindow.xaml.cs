/*
 * Code-behind for the MBR configuration dialog. Its fields hold three streaming-format flags, a
 * package name, a fragment duration kept as text and a destination id, each exposed through a
 * plain property that raises no change notification. The constructor builds an
 * MBRConfigurationViewModel around the window and uses it as the data context for both mbrConfig
 * and mbrConfigBottom.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Obratia.Outrun.Utilities.Logging;

namespace Obratia.Ico.Editor
{
    /// <summary>
    /// Interaction logic for MBRConfigWindow.xaml
    /// </summary>
    public partial class MBRConfigWindow : Window
    {
        bool okSelected = false;
        bool httpStreaming = false;
        bool smoothStreaming = false;
        bool dashStreaming = false;
        string packageName = "";
        string fragmentDuration = "";
        /// <summary>
        /// destinationId has no initializer, so it is null until set, unlike the two strings above,
        /// which start empty.
        /// </summary>
        string destinationId;
        Dictionary<string, string> deploymentTasks = null;

        public MBRConfigWindow()
        {
            InitializeComponent();
            mbrConfig.DataContext = new MBRConfigurationViewModel(this);
            // Sharing one instance keeps both parts of the window bound to the same state.
            mbrConfigBottom.DataContext = mbrConfig.DataContext;
        }

        public bool OkSelected
        {
            get { return okSelected; }
            set { okSelected = value; }
        }

        public bool HttpStreaming
        {
            get { return httpStreaming; }
            set { httpStreaming = value; }
        }

        public bool SmoothStreaming
        {
            get { return smoothStreaming; }
            set { smoothStreaming = value; }
        }

        public bool DashStreaming
        {
            get { return dashStreaming; }
            set { dashStreaming = value; }
        }

        public string PackageName
        {
            get { return packageName; }
            set { packageName = value; }
        }

        public string FragmentDuration
        {
            get { return fragmentDuration; }
            set { fragmentDuration = value; }
        }

        public string DestinationId
        {
            get { return destinationId; }
            set { destinationId = value; }
        }

        public Dictionary<string, string> DeploymentTasks
        {
            // Write-only: stores the dictionary and passes the same reference to the view model
            // created in the constructor, so it can be set at any time after construction.
            set 
            {
                deploymentTasks = value;
                (mbrConfig.DataContext as MBRConfigurationViewModel).DeploymentTasks = deploymentTasks;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
