/*
 * Drives a preview window that follows one submission's progress. Assigning Sdm subscribes to the
 * submission's PropertyChanged event. On each notification, the handler takes the first workflow,
 * finds its Encode and Transfer tasks, copies the encode task's progress and colour, and reads the
 * output file name and path from the transfer task's state variables. It then maps the
 * submission's ProgressObject type to a status text. On success or failure it marks the run
 * finished once and relabels the window's close button. Success also selects the output file in
 * Explorer and may close the window.
 */
namespace Obratia.Ico.Preview
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using Obratia.Ico.DataModel;
    using Obratia.Outrun;
    using Obratia.Ico.Properties;

    public class PreviewWindowViewModel : ViewModelBase
    {
        private bool hasFinished;
        private PreviewWindow _window;
        private SubmissionDataModel sdm;
        private TaskDataModel tdm;
        /// <summary>
        /// Starts as "Pending", the same text the handler sets for a pending submission.
        /// </summary>
        private String statusMessage = "Pending";
        private string progressColor = "#00DD00";
        private double progress;
        private bool closeWindowOnFinish;

        public bool HasFinished
        {
            get
            {
                return this.hasFinished;
            }
        }

     

        /// <summary>
        /// The setter also writes the application setting. The getter reads only the field, so the
        /// field stays false until something assigns this property.
        /// </summary>
        public bool CloseWindowOnFinsh
        {
            get { return closeWindowOnFinish; }
            set { 
                closeWindowOnFinish = value;
                Obratia.Ico.Properties.Settings.Default.ClosePreviewWindowOnFinish = value;
            }
        }

        public SubmissionDataModel Sdm
        {
            get
            {

                return sdm;
            }
            set
            {
                // Unhooks the previous submission first, so only the current one can drive the
                // window.
                if (sdm != null)
                {
                    sdm.PropertyChanged -= SubmissionDataModel_PropertyChanged;
                }

                sdm = value;

                if (sdm != null)
                {
                    sdm.PropertyChanged += SubmissionDataModel_PropertyChanged;
                }

            }
        }

        public TaskDataModel Tdm
        {
            get { return tdm; }
            set { tdm = value; }
        }



        public double Progress
        {
            get
            {
                return progress;
            }
            set
            {
                progress = value;
                SendPropertyChanged("Progress");
            }
        }

        public String StatusMessage
        {
            get
            {
                return this.statusMessage;
            }
            set
            {
                this.statusMessage = value;
                SendPropertyChanged("StatusMessage");
            }
        }

        public String ProgressColor
        {
            get
            {
                return this.progressColor;
            }
            set
            {
                this.progressColor = value;
                SendPropertyChanged("ProgressColor");
            }
        }

        

        public PreviewWindowViewModel(PreviewWindow window)
        {
            this._window = window;
        }

        private void SubmissionDataModel_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {

            // Found again on every notification, unlike the encode task, which is kept in the Tdm
            // field.
            TaskDataModel Ttdm = null;  // handle TransferTask object if we need it

            // if submission has children and workflow not set
            if (Sdm.Children.Count > 0 && Wdm == null)
            {
                // set workflow
                Wdm = Sdm.Children[0];
            }


            if (Sdm.Children.Count > 0 && Sdm.Children[0].Children.Count > 0)
            {

                // The loop variable hides the tdm field, which is why the field is set through
                // this.Tdm. If several Encode tasks exist, the last one wins.
                foreach (TaskDataModel tdm in Wdm.Children)
                {
                    if (tdm.TaskType == "Encode")
                    {
                        this.Tdm = tdm;
                    }

                    if (tdm.TaskType == "Transfer")
                    {
                        Ttdm = tdm;
                    }
                }
            }


            // Update progress with encoded task
            if (Tdm != null)
            {
                ProgressColor = Tdm.ProgressColor;
                Progress = Tdm.Progress;


            }



            if(Ttdm!=null && Ttdm.StateVariables!=null)
            { 
                // Get some info for the open file and open in folder buttons 
                Obratia.Outrun.Properties svs = Ttdm.StateVariables;

                if (svs.hasProperty("outfile-file"))
                {
                    // Falls back to the current Filename when the key is missing. A missing path
                    // gives an empty Fullpath.
                    Filename = svs.getString("outfile-file", Filename);
                    Fullpath = svs.getString("outfile-path", "");
                }
            }

            // change message according to progress state.
          
            if (Sdm.ProgressObject is ProgressObjectPending)
            {
                 StatusMessage = "Pending";
            }
            else if (Sdm.ProgressObject is ProgressObjectRunning)
            {
                 StatusMessage = "Active";

            }
            else if (Sdm.ProgressObject is ProgressObjectSuccess)
            {
                // PropertyChanged keeps firing after completion, so this flag makes the success
                // handling run only once.
                if (!hasFinished)
                {
                    hasFinished = true;

                    this._window.closeButton.Content = "Close";

                    StatusMessage = Tdm.StatusMessage;
                    SendPropertyChanged("HasFinished");
                    // Called after hasFinished is set, because ShowFileOnDisk does nothing while
                    // it is false.
                    ShowFileOnDisk();


                    if (CloseWindowOnFinsh)
                    {
                      _window.Close();
                    }
                }
            }
            else if (Sdm.ProgressObject is ProgressObjectFailed)
            {
                if (!hasFinished)
                {
                    // Overrides the encode task's colour, which was copied earlier in this same
                    // call.
                    ProgressColor =("#DD0000");

                    StatusMessage = Tdm != null ? Tdm.StatusMessage : "Failed";
                    this._window.closeButton.Content = "Close";

                   

                    hasFinished = true;
                }
            }   
        }

     


     

        public void OpenFile()
        {
            // Starts Fullpath through the shell, so the file opens in whatever program is
            // associated with its type.
            if (hasFinished)
            {
                ProcessStartInfo proc = new ProcessStartInfo(Fullpath);
                Process.Start(proc);
            }
        }

        public void ShowFileOnDisk()
        {
 
            if (hasFinished)
            {
                // The path is quoted so that spaces survive. For example, C:\out\a b.mp4 becomes
                // /select, "C:\out\a b.mp4", which opens Explorer with that file highlighted.
                string argument = "/select, \"" + Fullpath + "\"";
                ProcessStartInfo proc = new ProcessStartInfo("explorer.exe", argument);
                Process.Start(proc);
            }

        }

        private string filename;

        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        private string filepath;

        public string Filepath
        {
            get { return filepath; }
            set { filepath = value; }
        }

        private string fullpath;

        public string Fullpath
        {
            get { return fullpath; }
            set { fullpath = value; }
        }


        private WorkflowDataModel wdm;

        public WorkflowDataModel Wdm
        {
            get { return wdm; }
            set { wdm = value; }
        }


    }
}
