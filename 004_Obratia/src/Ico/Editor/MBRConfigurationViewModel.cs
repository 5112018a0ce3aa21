/*
 * Backs the MBR configuration window. The streaming flags, package name, fragment duration and
 * destination ID are kept on the window itself, with change notifications raised and all but the
 * destination ID mirrored into application settings. The constructor builds the Ok and Cancel
 * command models and then seeds the values from settings through the setters. DeploymentTasks
 * turns a name-to-guid dictionary into Destinations and picks the only entry automatically.
 * CanSubmit combines the flags and the destination; Ok marks the window as confirmed before
 * closing it, while Cancel only closes it.
 */
namespace Obratia.Ico.Editor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Input;

    /// <summary>
    /// View Model for the MBR configuration screen
    /// </summary>
    internal class MBRConfigurationViewModel : ViewModelBase
    {
        /// <summary>
        /// The model that will be used to handle the cancel MBR request
        /// </summary>
        private CancelMbrCommandModel cancelMbrCommand;

        private OkMbrCommandModel okMbrCommand;
	
        private MBRConfigWindow window;

        private ObservableCollection<DestinationSelections> destinations;

        /// <summary>
        /// The window is stored before the setters run because every one of these getters and
        /// setters reads or writes it. Seeding through the setters also writes each value back to
        /// Settings.Default and raises its notifications.
        /// </summary>
        public MBRConfigurationViewModel(MBRConfigWindow window)
        {
            this.window = window;
            this.okMbrCommand = new OkMbrCommandModel(window, this);
            this.cancelMbrCommand = new CancelMbrCommandModel(window, this);

            Obratia.Ico.Properties.Settings settings = Obratia.Ico.Properties.Settings.Default;
            HttpStreaming = settings.HttpStreaming ;
            SmoothStreaming = settings.SmoothStreaming;
            DashStreaming = settings.DashStreaming;
            PackageName = settings.PackageName;
            FragmentDuration = settings.FragmentDuration;            
        }

        /// <summary>
        /// Each of the three streaming flags also raises CanSubmit, since that value depends on
        /// them.
        /// </summary>
        public bool HttpStreaming
        {
            get
            {
                return window.HttpStreaming;
            }
            set
            {
                window.HttpStreaming = value;
                SendPropertyChanged("HttpStreaming");
                SendPropertyChanged("CanSubmit");

                Obratia.Ico.Properties.Settings settings = Obratia.Ico.Properties.Settings.Default;
                settings.HttpStreaming = value;
            }
        }

        public bool SmoothStreaming
        {
            get
            {
                return window.SmoothStreaming;
            }
            set
            {
                window.SmoothStreaming = value;
                SendPropertyChanged("SmoothStreaming");
                SendPropertyChanged("CanSubmit");

                Obratia.Ico.Properties.Settings settings = Obratia.Ico.Properties.Settings.Default;
                settings.SmoothStreaming = value;
            }
        }


        public bool DashStreaming
        {
            get
            {
                return window.DashStreaming;
            }
            set
            {
                window.DashStreaming = value;
                SendPropertyChanged("DashStreaming");
                SendPropertyChanged("CanSubmit");

                Obratia.Ico.Properties.Settings settings = Obratia.Ico.Properties.Settings.Default;
                settings.DashStreaming = value;
            }
        }

        public string PackageName
        {
            get
            {
                return window.PackageName;
            }
            set
            {
                window.PackageName = value;
                SendPropertyChanged("PackageName");

                Obratia.Ico.Properties.Settings settings = Obratia.Ico.Properties.Settings.Default;
                settings.PackageName = value;
            }
        }

        /// <summary>
        /// Keeps only text that Int32.TryParse accepts, which includes a sign and surrounding
        /// spaces, for example "-5" or " 12 ". The empty string is kept without a change
        /// notification, and any other text, such as "1a", is ignored and leaves the previous
        /// value.
        /// </summary>
        public string FragmentDuration
        {
            get
            {
                return window.FragmentDuration;
            }
            set
            {
                int testVal = 0;
                Obratia.Ico.Properties.Settings settings = Obratia.Ico.Properties.Settings.Default;
                if (Int32.TryParse(value, out testVal))
                {
                    // if we get a non-null string and the parse works, set that as the value.
                    window.FragmentDuration = value;
                    SendPropertyChanged("FragmentDuration");
                    settings.FragmentDuration = value;
                }
                else if (value == string.Empty)
                {
                    // if we get an empty string, use that as the value so the delete keystroke can delete the previous numerals. 
                    window.FragmentDuration = value;
                    settings.FragmentDuration = value;
                }
               
            }
        }

        /// <summary>
        /// Not mirrored into settings; it raises CanSubmit because a null ID blocks submission.
        /// </summary>
        public string DestinationId
        {
            get
            {
                return window.DestinationId;
            }
            set
            {
                window.DestinationId = value;
                SendPropertyChanged("CanSubmit");
                SendPropertyChanged("DestinationId");
            }
        }

        /// <summary>
        /// Set-only: each entry becomes a DestinationSelections with the key as Name and the value
        /// as Guid, in the dictionary's enumeration order. A null dictionary throws in the loop.
        /// </summary>
        public Dictionary<string, string> DeploymentTasks
        {
            set
            {
                Dictionary<string, string> deps = value;
                ObservableCollection<DestinationSelections> destinations = new ObservableCollection<DestinationSelections>();
                foreach (var key in deps)
                {
                    destinations.Add(new DestinationSelections()
                    {
                        Name = key.Key,
                        Guid = key.Value
                    });
                }

                this.destinations = destinations;             
                
                // if there is only one thing in the destination, just set the destination ID automatically.
                if (this.destinations.Count == 1)
                {
                    // Goes through the DestinationId setter so that CanSubmit is re-evaluated;
                    // with zero or several entries the current ID is left as it is.
                    DestinationId = this.destinations[0].Guid;
                }
            }

        }

        public ObservableCollection<DestinationSelections> Destinations
        {
            get
            {
                return this.destinations;
            }

            set
            {
                this.destinations = value;
                SendPropertyChanged("Destinations");
            }
        }

        /// <summary>
        /// True only when at least one streaming format is on and a destination ID is set; an
        /// empty-string ID counts as set.
        /// </summary>
        public bool CanSubmit
        {
            get
            {
                if (this.DashStreaming || this.HttpStreaming || this.SmoothStreaming)
                {
                    if (this.DestinationId != null)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Getter for the command used to confirm the MBR configuration
        /// </summary>
        public CommandModelBase OkMbrCommand
        {
            get
            {
                return this.okMbrCommand;
            }
        }

        /// <summary>
        /// Getter for the command used to cancel a MBR transcode
        /// </summary>
        public CommandModelBase CancelMbrCommand
        {
            get
            {
                return this.cancelMbrCommand;
            }
        }

        /// <summary>
        /// This class defines the command model for the Ok button. It marks the selection as confirmed and closes the config window.
        /// </summary>
        public class OkMbrCommandModel : CommandModelBase
        {
            private MBRConfigWindow window;

            public OkMbrCommandModel(MBRConfigWindow window, MBRConfigurationViewModel viewModel)
                : base(viewModel)
            {         
                this.window = window;
            }

            /// <summary>
            /// OkSelected is set before Close, so code that reads it after the window closes sees
            /// the confirmation.
            /// </summary>
            public override void OnExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
            {
                window.OkSelected = true;
                window.Close();
            }

            /// <summary>
            /// Always enabled.
            /// </summary>
            public override void OnQueryEnabled(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
            {
                e.CanExecute = true;
                e.Handled = true;
            }

        }
      
        /// <summary>
        /// This class defines the command model for the Cancel button. It simply closes the config window.
        /// </summary>
        public class CancelMbrCommandModel : CommandModelBase
        {
            private MBRConfigWindow window;

            public CancelMbrCommandModel(MBRConfigWindow window, MBRConfigurationViewModel viewModel) : base(viewModel) {                
                this.window = window;
            }

            /// <summary>
            /// Closes the window without touching OkSelected.
            /// </summary>
            public override void OnExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
            {                
                window.Close();
            }

            public override void OnQueryEnabled(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) 
            {                
                e.CanExecute = true;
                e.Handled = true;
            }
        }
    }
}
