/*
 * Saves and restores the layout of a JobStatusView hosted inside a ContentControl, using
 * application settings. Load and Save first locate the JobStatusView child. If the host is not
 * loaded yet, they wait for its Loaded event with a one-shot handler that removes itself.
 * LoadState sets the Jobs and Tasks toggle buttons, runs the content chooser command for the
 * chosen view, and restores two star-sized column widths. SaveState writes the button state and
 * both widths back to the settings. Both state methods do nothing while no view has been found.
 */
using System.Windows;
using System.Windows.Controls;
using Obratia.Ico.EnvironmentMonitor;
using Obratia.Ico.Properties;
using Obratia.Outrun.Utilities.WpfUtilities;

namespace Obratia.Ico.UIState
{
    public class StatusPaneState : UIState<ContentControl>
    {
        /// <summary>
        /// Set by Load, or by a deferred Save, and null until then. LoadState and SaveState skip
        /// all work while it is null.
        /// </summary>
        private JobStatusView jobStatusView;

        public StatusPaneState(ContentControl monitorArea) : base(monitorArea) { }

        public override void Load()
        {
            if (!Element.IsLoaded)
            {
                // The handler starts as null so the lambda can refer to itself and unsubscribe. It
                // then runs only on the first Loaded event.
                RoutedEventHandler handler = null;
                handler = (object b, RoutedEventArgs c) =>
                    {
                        Element.Loaded -= handler;
                        jobStatusView = Element.FindVisualChild<JobStatusView>();
                        LoadState();
                    };
                Element.Loaded += handler;
            }
            else
            {
                jobStatusView = Element.FindVisualChild<JobStatusView>();
                LoadState();
            }
        }

        /// <summary>
        /// When the element is already loaded, Save does not search again. It relies on the view
        /// that an earlier Load found.
        /// </summary>
        public override void Save()
        {
            if (!Element.IsLoaded)
            {
                RoutedEventHandler handler = null;
                handler = (object b, RoutedEventArgs c) =>
                    {
                        Element.Loaded -= handler;
                        jobStatusView = Element.FindVisualChild<JobStatusView>();
                        SaveState();
                    };
                Element.Loaded += handler;
            }
            else SaveState();
        }

        private void SaveState()
        {
            if (jobStatusView != null)
            {
                Settings.Default.IsStatusJobsButtonChecked = jobStatusView.JobsButton.IsChecked.Value;
                // For star-sized columns, Width.Value is the star factor, so the stored value is a
                // proportion. For example, 0.3 is stored for a 0.3* column.
                Settings.Default.StatusJobsViewWorkflowsColumnWidth = jobStatusView.JobStatusViewWorkflowsColumn.Width.Value;
                Settings.Default.StatusJobsViewJobsColumnWidth = jobStatusView.JobStatusViewJobsColumn.Width.Value;
            }
        }

        private void LoadState()
        {
            if (jobStatusView != null)
            {
                bool jobsViewSelected = Settings.Default.IsStatusJobsButtonChecked;
                jobStatusView.JobsButton.IsChecked = jobsViewSelected;
                jobStatusView.TasksButton.IsChecked = !jobsViewSelected;

                JobStatusViewModel dataContext = jobStatusView.DataContext as JobStatusViewModel;
                // The command gets the matching content object as its parameter and the view as
                // its target. This mirrors the button state set just above.
                if (jobsViewSelected) dataContext.ContentChooserCommand.Command.Execute(jobStatusView.NewJobsView, jobStatusView);
                else dataContext.ContentChooserCommand.Command.Execute(jobStatusView.NewTaskView, jobStatusView);

                double workflowsSize = Settings.Default.StatusJobsViewWorkflowsColumnWidth;
                double jobsSize = Settings.Default.StatusJobsViewJobsColumnWidth;
                // A negative width is treated as no usable saved value. Both widths are then
                // reset, so stored values of -1 and 2 become 0.5 and 0.5, an even split.
                if (workflowsSize < 0 || jobsSize < 0)
                {
                    workflowsSize = 0.5d;
                    jobsSize = 0.5d;
                }
                // Star units are relative, so 0.5/0.5 gives the same split as 1/1.
                jobStatusView.JobStatusViewWorkflowsColumn.Width = new GridLength(workflowsSize, GridUnitType.Star);
                jobStatusView.JobStatusViewJobsColumn.Width = new GridLength(jobsSize, GridUnitType.Star);
            }
        }
    }
}
