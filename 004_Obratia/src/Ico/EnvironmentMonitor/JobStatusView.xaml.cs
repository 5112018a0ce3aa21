using System;

using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.TreeListView;
using Obratia.Ico.DataModel;
using Obratia.Ico.CustomControls;

namespace Obratia.Ico.EnvironmentMonitor
{
    /// <summary>
    /// Interaction logic for JobStatusView.xaml
    /// </summary>
    public partial class JobStatusView : UserControl
    {
        public JobStatusView()
        {
            this.InitializeComponent();

            // The view model is created before the fader content is chosen and before the tree is
            // collapsed. Those steps, and the bindings, read from the DataContext.
            this.DataContext = new JobStatusViewModel(this);

            // The initial content follows the segmented buttons. Jobs is checked in markup, so
            // this normally shows the jobs view.
            if (this.JobsButton.IsChecked == true)
            {
                Fader.CurrentContent = this.NewJobsView;
            }
            else if (this.TasksButton.IsChecked == true)
            {
                Fader.CurrentContent = this.NewTaskView;
            }

            // Turning TestRowExpansion off makes the expansion handlers ignore this initial
            // collapse, so it does not change the sort flag on the view model. It must be turned
            // back on afterwards, or later user expansions are ignored too.
            TestRowExpansion = false;
            this.WorkflowDataModelTreeListView.CollapseAllHierarchyItems();
            TestRowExpansion = true;
        }


        bool _splitterDragInProgress = false;

        public bool TestRowExpansion { get; set; }

        public void RecalcWorkflowGridViewColumnWidth()
        {
            // Occurs when either the splitter is moved or when the main window is resized

            double TempColumnsWidth =
                this.SubmissionDataModelOnOffGridViewColumn.ActualWidth +
                this.SubmissionDataModelTypeGridViewColumn.ActualWidth +
                this.SubmissionDataModelWorkflowGridViewColumn.ActualWidth +
                this.SubmissionDataModelSubmittedGridViewColumn.ActualWidth +
                this.SubmissionDataModelProgressGridViewColumn.ActualWidth +
                this.SubmissionDataModelPriorityGridViewColumn.ActualWidth +
                this.SubmissionDataModelScrollerGridViewColumn.ActualWidth;

            // The workflow data column absorbs whatever the other columns leave free in the
            // splitter column. Example: splitter column 600, columns summing 500 with workflow at
            // 150 gives 150 + 100 = 250. The result can drop to zero or below if the other columns
            // already fill the space.
            double TotalWidth =
                this.SubmissionDataModelWorkflowGridViewColumn.ActualWidth + (this.JobStatusViewWorkflowsColumn.ActualWidth - TempColumnsWidth);

            this.SubmissionDataModelWorkflowGridViewColumn.Width = new GridViewLength(TotalWidth, GridViewLengthUnitType.Pixel);
        }

        public bool SnapJobStatusViewWorkflowsColumnWithinWindow()
        {
            // When the splitter column changes, make sure that the job view column never grows larger than the main window.

            // NOTE: Since this code gets called during MainWindow resize, we CANNOT reference ANYTHING in the MainApplicationWindow.Instance.ViewModel property.
            // The simple act of referencing ANYTHING in that property prevents the MainWindow resize from completing properly, due to chained property
            // change notifications (???).

            if (JobStatusViewWorkflowsColumn.ActualWidth >= MainApplicationWindow.Instance.ActualWidth)
            {
                // Leaves a 50 pixel margin. With a 1200 pixel window the column is pinned to 1150.
                double enforceMaxWidth = MainApplicationWindow.Instance.ActualWidth - 50;

                double TempColumnsWidth =
                    this.SubmissionDataModelOnOffGridViewColumn.ActualWidth +
                    this.SubmissionDataModelTypeGridViewColumn.ActualWidth +
                    this.SubmissionDataModelWorkflowGridViewColumn.ActualWidth +
                    this.SubmissionDataModelSubmittedGridViewColumn.ActualWidth +
                    this.SubmissionDataModelProgressGridViewColumn.ActualWidth +
                    this.SubmissionDataModelPriorityGridViewColumn.ActualWidth +
                    this.SubmissionDataModelScrollerGridViewColumn.ActualWidth;

                // The workflow data column takes up the difference between the pinned width and
                // the current sum of all columns. Example: pinned 1150, columns summing 900 with
                // workflow at 200 gives 200 + 250 = 450.
                double TotalWidth =
                    this.SubmissionDataModelWorkflowGridViewColumn.ActualWidth + (enforceMaxWidth - TempColumnsWidth);

                this.SubmissionDataModelWorkflowGridViewColumn.Width = new GridViewLength(TotalWidth, GridViewLengthUnitType.Pixel);
                this.JobStatusViewWorkflowsColumn.Width = new GridLength(enforceMaxWidth, GridUnitType.Pixel);

                return true;
            }

            return false;
        }

        public void SnapJobsViewWorkflowsColumn()
        {
            // Any width change to any column in the grid causes the workflow column to snap its width to its own width

            double TempColumnsWidth =
                this.SubmissionDataModelOnOffGridViewColumn.ActualWidth +
                this.SubmissionDataModelTypeGridViewColumn.ActualWidth +
                this.SubmissionDataModelWorkflowGridViewColumn.ActualWidth +
                this.SubmissionDataModelSubmittedGridViewColumn.ActualWidth +
                this.SubmissionDataModelProgressGridViewColumn.ActualWidth +
                this.SubmissionDataModelPriorityGridViewColumn.ActualWidth +
                this.SubmissionDataModelScrollerGridViewColumn.ActualWidth;

            // This is the reverse of RecalcWorkflowGridViewColumnWidth. Here the grid column
            // follows the sum of the data columns instead of the workflow data column following
            // the grid column.
            this.JobStatusViewWorkflowsColumn.Width = new GridLength(TempColumnsWidth, GridUnitType.Pixel);
        }

        private void GridView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Eliminate the silly '!' error sound when pressing return on a new row add

            if (e.Key == Key.Return)
            {
                // Marking Return as handled stops the default beep when the key is pressed on a
                // new row. It also prevents any other Return handling inside the three grids.
                e.Handled = true;
            }
        }

        private void ShowMonitorLogMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The command takes a binding whose source is the submission
            ((JobStatusViewModel)DataContext).ShowMonitorLogWindowCommand.Command.Execute(new System.Windows.Data.Binding("MonitorLog") { Source = SubmissionDataModelGridView.SelectedItem }, this);
        }

        private void ShowTaskMessageMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The window shows what the binding gives: the selected task's message
            IcoCommands.ShowMessageWindowCommand.Execute(new System.Windows.Data.Binding("StatusMessage") { Source = TaskDataModelGridView.SelectedItem }, this);
        }

        private void MonitorStateControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // udpate the monitor engine with the new monitor state of the selected monitor

            ToggleButton targetButton = sender as ToggleButton;
            if(targetButton != null)
            {
                string monitorTag = targetButton.Tag as string;
                if (!String.IsNullOrEmpty(monitorTag))
                {
                    // Only tags starting with "WOFL" name submissions. Any other tag is ignored.
                    if (monitorTag.StartsWith("WOFL"))
                    {
                        SubmissionDataModel submission = ((JobStatusViewModel)DataContext).DataModel.LookupSubmissionDataModelInstance(monitorTag);

                        if (null != submission && submission.SubType == SubmissionDataModel.SubmissionType.MonitorSourceSubmission)
                        {
                            // The checked state is read before the toggle applies it, so an
                            // unchecked button means the user is turning the monitor on. A command
                            // is sent only if the model's running state still matches the button's
                            // state. Otherwise nothing is sent.
                            if (targetButton.IsChecked == false && submission.IsRunning == false)
                            {
                                // Proxy now uses a uuid as the sourceID, the cluster knows them as different names
                                // client proxy expects sourceID, cluster reports monitorID
                                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                                {
                                    Obratia.Outrun.Properties properties = new Outrun.Properties();
                                    properties.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                                    properties.set("id", submission.SourceID);
                                    ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.monitor.start", properties);
                                }));
                                // The command is sent after this handler returns, and the send
                                // itself is synchronous on the UI dispatcher.
                                return;
                            }
                            else if (targetButton.IsChecked == true && submission.IsRunning == true)
                            {
                                // Proxy now uses a uuid as the sourceID, the cluster knows them as different names
                                // client proxy expects sourceID, cluster reports monitorID
                                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                                {
                                    Obratia.Outrun.Properties properties = new Outrun.Properties();
                                    properties.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                                    properties.set("id", submission.SourceID);
                                    ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.monitor.stop", properties);
                                }));
                                return;
                            }
                        }
                    }
                }
            }
        }

        private void PrioritySlider_NewValueReady(object tag, long value)
        {
            // A task's slider tag is its instance number (a long), a job's or workflow's its ID
            string targetIDString = Convert.ToString(tag);

            // the tag contains a task ID, a job ID or a workflow ID

            if (!String.IsNullOrEmpty(targetIDString))
            {
                long targetID = 0;

                // A numeric tag is a task ID. Otherwise a "WOFL" tag may match a workflow, a
                // submission or both, and every match receives the value. Any other tag is
                // ignored.
                if (Int64.TryParse(targetIDString, out targetID))
                {
                    // it's a task
                    TaskDataModel task = ((JobStatusViewModel)DataContext).DataModel.LookupTaskDataModelInstance(targetID);
                    if(task != null)
                    {
                        task.SendPendingPriorityValue(value);
                    }
                }
                else if(targetIDString.StartsWith("WOFL"))
                {
                    // it's a workflow or job
                    WorkflowDataModel workflow = ((JobStatusViewModel)DataContext).DataModel.LookupWorkflowDataModelInstance(targetIDString);
                    if(workflow != null)
                    {
                        workflow.SendPendingPriorityValue(value);
                    }

                    SubmissionDataModel submission = ((JobStatusViewModel)DataContext).DataModel.LookupSubmissionDataModelInstance(targetIDString);
                    if (submission != null)
                    {
                        submission.SendPendingPriorityValue(value);
                    }
                }
            }
        }

        private void StatusAreaSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {

            _splitterDragInProgress = false;

            // Snapping already sets both widths when the column outgrows the window, so the
            // recalculation is only needed when no snap happened.
            if (!SnapJobStatusViewWorkflowsColumnWithinWindow())
            {
                RecalcWorkflowGridViewColumnWidth();
            }
        }

        private void StatusAreaSplitter_DragStarted(object sender, DragStartedEventArgs e)
        {
            _splitterDragInProgress = true;
        }

        private void StatusAreaSplitter_MouseMove(object sender, MouseEventArgs e)
        {
            // Mouse moves outside a drag are ignored, so widths follow the splitter only between
            // DragStarted and DragCompleted.
            if (_splitterDragInProgress)
            {
                RecalcWorkflowGridViewColumnWidth();
            }
        }

        private void SubmissionDataModelGridView_ColumnReordered(object sender, GridViewColumnEventArgs e)
        {
            RadGridView targetView = sender as RadGridView;

            if (null != targetView)
            {
                // if one of the tool columns has changed display index, then reorder the columns so the tool columns are the first and last

                if (targetView.Columns[0].DisplayIndex != 0)
                {
                    targetView.ReorderColumns(targetView.Columns[0].DisplayIndex, 0);
                    return;
                }

                if (targetView.Columns[6].DisplayIndex != 6)
                {
                    targetView.ReorderColumns(targetView.Columns[6].DisplayIndex, 6);
                }
            }
        }

        private void SubmissionDataModelGridView_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            // Both the changing and the changed events resize the grid column, so it follows a
            // column drag live and not only at the end.
            SnapJobsViewWorkflowsColumn();
        }

        private void SubmissionDataModelGridView_ColumnWidthChanging(object sender, Telerik.Windows.Controls.ColumnWidthChangingEventArgs e)
        {
            SnapJobsViewWorkflowsColumn();
        }

        private void SubmissionDataModelGridView_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            // Deselecting a submission also clears selection on all of its workflows and their
            // tasks. Selecting one marks only the submission itself.
            foreach (SubmissionDataModel removedSubmission in e.RemovedItems)
            {
                removedSubmission.IsSelected = false;

                foreach (WorkflowDataModel workflow in removedSubmission.Children)
                {
                    workflow.IsSelected = false;

                    foreach (TaskDataModel task in workflow.Children)
                    {
                        task.IsSelected = false;
                    }
                }
            }

            foreach (SubmissionDataModel addedSubmission in e.AddedItems)
            {
                addedSubmission.IsSelected = true;
            }

            // run this process on the dispatcher to allow a screen refresh before triggering the possibility of a larger
            // time-intensive list operation

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(() =>
            {
                JobStatusViewModel viewModel = this.DataContext as JobStatusViewModel;

                // Updates from the data source are paused while the filter is rebuilt. The cursor
                // and the pause state are restored only if SetRunningWorkflowsFilter returns
                // normally.
                viewModel.DataModel.DataSource.IsPaused = true;
                MainApplicationWindowViewModel.Instance.ShowWaitCursor();
                viewModel.SetRunningWorkflowsFilter();
                MainApplicationWindowViewModel.Instance.RestoreCursor();
                viewModel.DataModel.DataSource.IsPaused = false;
            }));
        }

        private void TaskDataModelGridView_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            foreach (TaskDataModel removedTask in e.RemovedItems)
            {
                removedTask.IsSelected = false;
            }

            foreach (TaskDataModel addedTask in e.AddedItems)
            {
                addedTask.IsSelected = true;
            }
        }

        private void WorkflowDataModelTreeListView_ColumnReordered(object sender, GridViewColumnEventArgs e)
        {
            RadTreeListView targetView = sender as RadTreeListView;
            if (null != targetView)
            {
                // if one of the important columns has changed display index, then reorder the columns so the tool column is the first

                if (targetView.Columns[0].DisplayIndex != 0)
                {
                    targetView.ReorderColumns(targetView.Columns[0].DisplayIndex, 0);
                }
            }
        }

        private void WorkflowDataModelTreeListView_DataLoaded(object sender, EventArgs e)
        {
            ((JobStatusViewModel)this.DataContext).TreeListViewLoaded = true;
        }

        private void WorkflowDataModelTreeListView_RowIsExpandedChanged(object sender, RowEventArgs e)
        {
            if (TestRowExpansion)
            {
                WorkflowDataModel changedExpansionItem = e.Row.Item as WorkflowDataModel;

                if (changedExpansionItem != null)
                {
                    // Expanding any row turns off view sorting. Sorting is turned back on only
                    // once every row in the view is collapsed.
                    if (changedExpansionItem.IsExpanded)
                    {
                        ((JobStatusViewModel)this.DataContext).SortWorkflowDataModelview = false;
                    }
                    else
                    {
                        // The wait cursor is restored on both exits from this branch. A new exit
                        // path must also restore it.
                        MainApplicationWindowViewModel.Instance.ShowWaitCursor();

                        // If there are still expanded rows, don't sort the view after changing the row expansion

                        foreach (WorkflowDataModel item in ((JobStatusViewModel)this.DataContext).WorkflowDataModelView)
                        {
                            if (item.IsExpanded)
                            {
                                ((JobStatusViewModel)this.DataContext).SortWorkflowDataModelview = false;
                                MainApplicationWindowViewModel.Instance.RestoreCursor();
                                return;
                            }
                        }

                        ((JobStatusViewModel)this.DataContext).SortWorkflowDataModelview = true;
                        MainApplicationWindowViewModel.Instance.RestoreCursor();
                    }
                }
            }
        }

        private void WorkflowDataModelTreeListView_RowIsExpandedChanging(object sender, RowCancelEventArgs e)
        {
            // If the tree is sorting the items, it causes a recursive call to [RadTreeListView SelectedRow = value]
            // which throws an Exception, causing at least two more recursive calls to RowIsExpandedChanged as the
            // row is collapsed and cancelled, and can result in a StackOverflow or InvalidOperationException.
            if (TestRowExpansion && ((JobStatusViewModel)this.DataContext).SortingWorkflowDataModelViewItem)
            {
                e.Cancel = true;
                e.Handled = true;
            }
        }

        private void WorkflowDataModelTreeListView_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            foreach (object removedObject in e.RemovedItems)
            {
                // Tree rows can hold tasks or workflows. Items of any other type are skipped.
                TaskDataModel removedItem = removedObject as TaskDataModel;
                if (removedItem != null)
                {
                    removedItem.IsSelected = false;
                }
                else
                {
                    WorkflowDataModel removedWorkflowItem = removedObject as WorkflowDataModel;
                    if (removedWorkflowItem != null)
                    {
                        removedWorkflowItem.IsSelected = false;
                    }
                }
            }

            foreach (object addedObject in e.AddedItems)
            {
                TaskDataModel addedItem = addedObject as TaskDataModel;
                if (addedItem != null)
                {
                    addedItem.IsSelected = true;
                }
                else
                {
                    WorkflowDataModel addedWorkflowItem = addedObject as WorkflowDataModel;
                    if (addedWorkflowItem != null)
                    {
                        addedWorkflowItem.IsSelected = true;
                    }
                }
            }
        }
    }
}
