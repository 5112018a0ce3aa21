/*
 * Carries the JobStatusView's column layout between the application settings and its grids, in
 * both directions. Load reads Settings.Default and applies a width to the workflows layout column.
 * For three groups of grid columns (submission, workflow and task), it applies a width, a display
 * position and, for most of them, a sort direction. Save reads the same properties back off the
 * live columns into the same settings, so the two methods must list the same columns. Sort
 * directions are kept as enum names, so strings written by Save parse back in Load. Load also
 * calls the view's SnapJobsViewWorkflowsColumn between restoring positions and restoring sorts.
 */
namespace Obratia.Ico.EnvironmentMonitor
{
    using System;
    using System.Windows;
    using System.Windows.Media.Effects;
    using System.Windows.Markup;
    using Obratia.Ico.UIState;
    using Obratia.Ico.Properties;

    /// <summary>
    /// Ties the layout persistence to JobStatusView through the generic UIState base. Apart from
    /// the constructor, the class is just the Load and Save overrides. Every control they touch is
    /// reached through Element, so the view's named columns and the settings properties must stay
    /// in step. Renaming or removing one on either side breaks compilation here rather than failing
    /// at run time.
    /// </summary>
    public class JobStatusViewState : UIState<JobStatusView>
    {
        /// <summary>
        /// Adds no state of its own. The view goes straight to the base constructor, and nothing is
        /// read or written until Load or Save is called.
        /// </summary>
        public JobStatusViewState(JobStatusView view) : base(view)
        {
        }

        /// <summary>
        /// Applies the stored layout to the live view in four passes: widths, display positions, a
        /// call to SnapJobsViewWorkflowsColumn, then sort directions. Nothing is checked or
        /// clamped, so whatever the settings hold goes straight to the controls. An exception part
        /// way through leaves the earlier assignments in place and the later ones undone. Every
        /// named column on Element must already be non-null when this runs.
        /// </summary>
        public override void Load()
        {
            // Read once into a local, and every value below comes from it. Save writes through the
            // same Settings.Default property, so the names written there must match the ones read
            // here for a value to survive a round trip.
            Settings mainViewSettings = Settings.Default;

            // Building the GridLength from a plain double makes this a fixed pixel width,
            // replacing any star or auto sizing the column had. Example: a stored 240.0 gives
            // GridLength(240), a 240-pixel column. GridLength rejects NaN and infinite values with
            // an ArgumentException, so a corrupt setting stops Load here, before any grid column
            // is touched.
            this.Element.JobStatusViewWorkflowsColumn.Width = new GridLength(mainViewSettings.JobStatusViewWorkflowsColumnWidth);

            // Submission grid widths for seven columns, assigned straight from the stored doubles
            // with no GridLength wrapper, unlike the layout column above. Save stores rendered
            // widths here, so a column the user dragged to 95 pixels comes back at 95 rather than
            // at whatever sizing it started with.
            this.Element.SubmissionDataModelTypeGridViewColumn.Width = mainViewSettings.SubmissionDataModelTypeGridViewColumnWidth;
            this.Element.SubmissionDataModelWorkflowGridViewColumn.Width = mainViewSettings.SubmissionDataModelWorkflowGridViewColumnWidth;
            this.Element.SubmissionDataModelSubmittedGridViewColumn.Width = mainViewSettings.SubmissionDataModelSubmittedGridViewColumnWidth;
            this.Element.SubmissionDataModelProgressGridViewColumn.Width = mainViewSettings.SubmissionDataModelProgressGridViewColumnWidth;
            this.Element.SubmissionDataModelPriorityGridViewColumn.Width = mainViewSettings.SubmissionDataModelPriorityGridViewColumnWidth;
            this.Element.SubmissionDataModelOnOffGridViewColumn.Width = mainViewSettings.SubmissionDataModelOnOffGridViewColumnWidth;
            this.Element.SubmissionDataModelScrollerGridViewColumn.Width = mainViewSettings.SubmissionDataModelScrollerGridViewColumnWidth;

            // Workflow grid widths for twelve columns, set the same way. Each setting pairs with
            // exactly one column by name, and that pairing is repeated in the index and sort
            // blocks below and in all three blocks of Save.
            this.Element.WorkflowDataModelJobGridViewColumn.Width = mainViewSettings.WorkflowDataModelJobGridViewColumnWidth;
            this.Element.WorkflowDataModelTaskNameGridViewColumn.Width = mainViewSettings.WorkflowDataModelTaskNameGridViewColumnWidth;
            this.Element.WorkflowDataModelProgressGridViewColumn.Width = mainViewSettings.WorkflowDataModelProgressGridViewColumnWidth;
            this.Element.WorkflowDataModelPriorityGridViewColumn.Width = mainViewSettings.WorkflowDataModelPriorityGridViewColumnWidth;
            this.Element.WorkflowDataModelCurrentTimeGridViewColumn.Width = mainViewSettings.WorkflowDataModelCurrentTimeGridViewColumnWidth;
            this.Element.WorkflowDataModelMediaDurationGridViewColumn.Width = mainViewSettings.WorkflowDataModelMediaDurationGridViewColumnWidth;
            this.Element.WorkflowDataModelPassGridViewColumn.Width = mainViewSettings.WorkflowDataModelPassGridViewColumnWidth;
            this.Element.WorkflowDataModelStartTimeGridViewColumn.Width = mainViewSettings.WorkflowDataModelStartTimeGridViewColumnWidth;
            this.Element.WorkflowDataModelEndTimeGridViewColumn.Width = mainViewSettings.WorkflowDataModelEndTimeGridViewColumnWidth;
            this.Element.WorkflowDataModelAttemptGridViewColumn.Width = mainViewSettings.WorkflowDataModelAttemptGridViewColumnWidth;
            this.Element.WorkflowDataModelMachineGridViewColumn.Width = mainViewSettings.WorkflowDataModelMachineGridViewColumnWidth;
            this.Element.WorkflowDataModelSubmitterGridViewColumn.Width = mainViewSettings.WorkflowDataModelSubmitterGridViewColumnWidth;

            // Task grid widths for fourteen columns. This grid shares many column names with the
            // workflow grid (Progress, Priority, Pass, Attempt and others) but has a separate
            // setting for each. The two grids' widths are therefore stored and restored
            // independently of each other.
            this.Element.TaskDataModelWorkflowNameGridViewColumn.Width = mainViewSettings.TaskDataModelWorkflowNameGridViewColumnWidth;
            this.Element.TaskDataModelFileNameGridViewColumn.Width = mainViewSettings.TaskDataModelFileNameGridViewColumnWidth;
            this.Element.TaskDataModelTaskTypeGridViewColumn.Width = mainViewSettings.TaskDataModelTaskTypeGridViewColumnWidth;
            this.Element.TaskDataModelTaskNameGridViewColumn.Width = mainViewSettings.TaskDataModelTaskNameGridViewColumnWidth;
            this.Element.TaskDataModelProgressGridViewColumn.Width = mainViewSettings.TaskDataModelProgressGridViewColumnWidth;
            this.Element.TaskDataModelPriorityGridViewColumn.Width = mainViewSettings.TaskDataModelPriorityGridViewColumnWidth;
            this.Element.TaskDataModelCurrentTimeGridViewColumn.Width = mainViewSettings.TaskDataModelCurrentTimeGridViewColumnWidth;
            this.Element.TaskDataModelMediaDurationGridViewColumn.Width = mainViewSettings.TaskDataModelMediaDurationGridViewColumnWidth;
            this.Element.TaskDataModelPassGridViewColumn.Width = mainViewSettings.TaskDataModelPassGridViewColumnWidth;
            this.Element.TaskDataModelStartTimeGridViewColumn.Width = mainViewSettings.TaskDataModelStartTimeGridViewColumnWidth;
            this.Element.TaskDataModelEndTimeGridViewColumn.Width = mainViewSettings.TaskDataModelEndTimeGridViewColumnWidth;
            this.Element.TaskDataModelAttemptGridViewColumn.Width = mainViewSettings.TaskDataModelAttemptGridViewColumnWidth;
            this.Element.TaskDataModelMachineGridViewColumn.Width = mainViewSettings.TaskDataModelMachineGridViewColumnWidth;
            this.Element.TaskDataModelSubmitterGridViewColumn.Width = mainViewSettings.TaskDataModelSubmitterGridViewColumnWidth;

            // Display positions are restored only after all widths, one column at a time, in this
            // fixed order. The stored integers are the DisplayIndex values Save read from the same
            // grid, so a set saved together forms one consistent ordering, for example 0 to 6
            // across the seven submission columns. A hand-edited set with repeats or gaps is
            // passed on unchanged, and the outcome is left to the grid control.
            this.Element.SubmissionDataModelTypeGridViewColumn.DisplayIndex = mainViewSettings.SubmissionDataModelTypeGridViewColumnIndex;
            this.Element.SubmissionDataModelWorkflowGridViewColumn.DisplayIndex = mainViewSettings.SubmissionDataModelWorkflowGridViewColumnIndex;
            this.Element.SubmissionDataModelSubmittedGridViewColumn.DisplayIndex = mainViewSettings.SubmissionDataModelSubmittedGridViewColumnIndex;
            this.Element.SubmissionDataModelProgressGridViewColumn.DisplayIndex = mainViewSettings.SubmissionDataModelProgressGridViewColumnIndex;
            this.Element.SubmissionDataModelPriorityGridViewColumn.DisplayIndex = mainViewSettings.SubmissionDataModelPriorityGridViewColumnIndex;
            this.Element.SubmissionDataModelOnOffGridViewColumn.DisplayIndex = mainViewSettings.SubmissionDataModelOnOffGridViewColumnIndex;
            this.Element.SubmissionDataModelScrollerGridViewColumn.DisplayIndex = mainViewSettings.SubmissionDataModelScrollerGridViewColumnIndex;

            // Workflow grid positions; a set saved from this twelve-column grid holds one distinct
            // index per column. The on-screen order matches the stored numbers only when they are
            // all distinct, because each assignment places one column among its siblings.
            this.Element.WorkflowDataModelJobGridViewColumn.DisplayIndex = mainViewSettings.WorkflowDataModelJobGridViewColumnIndex;
            this.Element.WorkflowDataModelTaskNameGridViewColumn.DisplayIndex = mainViewSettings.WorkflowDataModelTaskNameGridViewColumnIndex;
            this.Element.WorkflowDataModelProgressGridViewColumn.DisplayIndex = mainViewSettings.WorkflowDataModelProgressGridViewColumnIndex;
            this.Element.WorkflowDataModelPriorityGridViewColumn.DisplayIndex = mainViewSettings.WorkflowDataModelPriorityGridViewColumnIndex;
            this.Element.WorkflowDataModelCurrentTimeGridViewColumn.DisplayIndex = mainViewSettings.WorkflowDataModelCurrentTimeGridViewColumnIndex;
            this.Element.WorkflowDataModelMediaDurationGridViewColumn.DisplayIndex = mainViewSettings.WorkflowDataModelMediaDurationGridViewColumnIndex;
            this.Element.WorkflowDataModelPassGridViewColumn.DisplayIndex = mainViewSettings.WorkflowDataModelPassGridViewColumnIndex;
            this.Element.WorkflowDataModelStartTimeGridViewColumn.DisplayIndex = mainViewSettings.WorkflowDataModelStartTimeGridViewColumnIndex;
            this.Element.WorkflowDataModelEndTimeGridViewColumn.DisplayIndex = mainViewSettings.WorkflowDataModelEndTimeGridViewColumnIndex;
            this.Element.WorkflowDataModelAttemptGridViewColumn.DisplayIndex = mainViewSettings.WorkflowDataModelAttemptGridViewColumnIndex;
            this.Element.WorkflowDataModelMachineGridViewColumn.DisplayIndex = mainViewSettings.WorkflowDataModelMachineGridViewColumnIndex;
            this.Element.WorkflowDataModelSubmitterGridViewColumn.DisplayIndex = mainViewSettings.WorkflowDataModelSubmitterGridViewColumnIndex;

            // Task grid positions, the last of the three index blocks. As in the other grids, each
            // value is an int taken as-is, so a stored index outside the grid's column range is
            // handed to the control unchecked.
            this.Element.TaskDataModelWorkflowNameGridViewColumn.DisplayIndex = mainViewSettings.TaskDataModelWorkflowNameGridViewColumnIndex;
            this.Element.TaskDataModelFileNameGridViewColumn.DisplayIndex = mainViewSettings.TaskDataModelFileNameGridViewColumnIndex;
            this.Element.TaskDataModelTaskTypeGridViewColumn.DisplayIndex = mainViewSettings.TaskDataModelTaskTypeGridViewColumnIndex;
            this.Element.TaskDataModelTaskNameGridViewColumn.DisplayIndex = mainViewSettings.TaskDataModelTaskNameGridViewColumnIndex;
            this.Element.TaskDataModelProgressGridViewColumn.DisplayIndex = mainViewSettings.TaskDataModelProgressGridViewColumnIndex;
            this.Element.TaskDataModelPriorityGridViewColumn.DisplayIndex = mainViewSettings.TaskDataModelPriorityGridViewColumnIndex;
            this.Element.TaskDataModelCurrentTimeGridViewColumn.DisplayIndex = mainViewSettings.TaskDataModelCurrentTimeGridViewColumnIndex;
            this.Element.TaskDataModelMediaDurationGridViewColumn.DisplayIndex = mainViewSettings.TaskDataModelMediaDurationGridViewColumnIndex;
            this.Element.TaskDataModelPassGridViewColumn.DisplayIndex = mainViewSettings.TaskDataModelPassGridViewColumnIndex;
            this.Element.TaskDataModelStartTimeGridViewColumn.DisplayIndex = mainViewSettings.TaskDataModelStartTimeGridViewColumnIndex;
            this.Element.TaskDataModelEndTimeGridViewColumn.DisplayIndex = mainViewSettings.TaskDataModelEndTimeGridViewColumnIndex;
            this.Element.TaskDataModelAttemptGridViewColumn.DisplayIndex = mainViewSettings.TaskDataModelAttemptGridViewColumnIndex;
            this.Element.TaskDataModelMachineGridViewColumn.DisplayIndex = mainViewSettings.TaskDataModelMachineGridViewColumnIndex;
            this.Element.TaskDataModelSubmitterGridViewColumn.DisplayIndex = mainViewSettings.TaskDataModelSubmitterGridViewColumnIndex;

            // Called on the view once all widths and positions are restored and before any sort is
            // applied. If it reads column state, it sees the restored values; placed above the
            // width blocks, it would see the values from markup instead.
            this.Element.SnapJobsViewWorkflowsColumn();

            // Sort directions are kept as text and parsed back into Telerik's SortingState.
            // Example: Save stores "Descending" for a descending column, and
            // Enum.Parse(typeof(SortingState), "Descending") returns SortingState.Descending.
            // Parsing is case-sensitive. A null setting throws ArgumentNullException, and an empty
            // or unknown name throws ArgumentException, either of which ends Load at that column.
            // Only four submission columns restore a sort; Type, OnOff and Scroller keep whatever
            // sort state they start with.
            this.Element.SubmissionDataModelWorkflowGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.SubmissionDataModelWorkflowGridViewColumnSort);
            this.Element.SubmissionDataModelSubmittedGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.SubmissionDataModelSubmittedGridViewColumnSort);
            this.Element.SubmissionDataModelProgressGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.SubmissionDataModelProgressGridViewColumnSort);
            this.Element.SubmissionDataModelPriorityGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.SubmissionDataModelPriorityGridViewColumnSort);

            // Workflow grid sorts for all twelve columns. Each value is applied independently of
            // the others, so a stored set with several non-None entries is applied exactly as
            // stored.
            this.Element.WorkflowDataModelJobGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.WorkflowDataModelJobGridViewColumnSort);
            this.Element.WorkflowDataModelTaskNameGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.WorkflowDataModelTaskNameGridViewColumnSort);
            this.Element.WorkflowDataModelProgressGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.WorkflowDataModelProgressGridViewColumnSort);
            this.Element.WorkflowDataModelPriorityGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.WorkflowDataModelPriorityGridViewColumnSort);
            this.Element.WorkflowDataModelCurrentTimeGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.WorkflowDataModelCurrentTimeGridViewColumnSort);
            this.Element.WorkflowDataModelMediaDurationGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.WorkflowDataModelMediaDurationGridViewColumnSort);
            this.Element.WorkflowDataModelPassGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.WorkflowDataModelPassGridViewColumnSort);
            this.Element.WorkflowDataModelStartTimeGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.WorkflowDataModelStartTimeGridViewColumnSort);
            this.Element.WorkflowDataModelEndTimeGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.WorkflowDataModelEndTimeGridViewColumnSort);
            this.Element.WorkflowDataModelAttemptGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.WorkflowDataModelAttemptGridViewColumnSort);
            this.Element.WorkflowDataModelMachineGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.WorkflowDataModelMachineGridViewColumnSort);
            this.Element.WorkflowDataModelSubmitterGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.WorkflowDataModelSubmitterGridViewColumnSort);

            // Task grid sorts, one per column for all fourteen. Enum.Parse also accepts a numeric
            // string such as "1" and returns the enum value with that number, even if no member is
            // defined for it. A number written into these settings therefore does not throw.
            this.Element.TaskDataModelWorkflowNameGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.TaskDataModelWorkflowNameGridViewColumnSort);
            this.Element.TaskDataModelFileNameGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.TaskDataModelFileNameGridViewColumnSort);
            this.Element.TaskDataModelTaskTypeGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.TaskDataModelTaskTypeGridViewColumnSort);
            this.Element.TaskDataModelTaskNameGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.TaskDataModelTaskNameGridViewColumnSort);
            this.Element.TaskDataModelProgressGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.TaskDataModelProgressGridViewColumnSort);
            this.Element.TaskDataModelPriorityGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.TaskDataModelPriorityGridViewColumnSort);
            this.Element.TaskDataModelCurrentTimeGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.TaskDataModelCurrentTimeGridViewColumnSort);
            this.Element.TaskDataModelMediaDurationGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.TaskDataModelMediaDurationGridViewColumnSort);
            this.Element.TaskDataModelPassGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.TaskDataModelPassGridViewColumnSort);
            this.Element.TaskDataModelStartTimeGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.TaskDataModelStartTimeGridViewColumnSort);
            this.Element.TaskDataModelEndTimeGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.TaskDataModelEndTimeGridViewColumnSort);
            this.Element.TaskDataModelAttemptGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.TaskDataModelAttemptGridViewColumnSort);
            this.Element.TaskDataModelMachineGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.TaskDataModelMachineGridViewColumnSort);
            this.Element.TaskDataModelSubmitterGridViewColumn.SortingState = (Telerik.Windows.Controls.SortingState)System.Enum.Parse(typeof(Telerik.Windows.Controls.SortingState), mainViewSettings.TaskDataModelSubmitterGridViewColumnSort);
        }

        /// <summary>
        /// Copies the view's current layout back into the settings, mirroring Load property for
        /// property. It saves the layout column width, then the widths, display positions and sort
        /// directions of the same columns in the same groups. SnapJobsViewWorkflowsColumn has no
        /// counterpart here. Save only assigns the in-memory setting values and calls nothing to
        /// write them to storage, so writing them out is up to the caller.
        /// </summary>
        public override void Save()
        {
            // Same Settings.Default property that Load reads from; a value set here is what a
            // later Load applies, whether or not it was persisted in between.
            Settings mainViewSettings = Settings.Default;

            // Stores the rendered ActualWidth of the layout column, not its declared Width, so a
            // star or auto column is saved as the pixel width it occupied. Load turns that number
            // back into a fixed pixel GridLength. WPF reports an ActualWidth of 0 for a grid
            // column that has not been laid out yet, and that 0 would come back as a zero-width
            // column.
            mainViewSettings.JobStatusViewWorkflowsColumnWidth = this.Element.JobStatusViewWorkflowsColumn.ActualWidth;

            // Submission grid widths, again rendered widths rather than declared ones. The
            // (double) casts pin each value to the double type the settings hold, which Load later
            // hands back to the columns' Width.
            mainViewSettings.SubmissionDataModelTypeGridViewColumnWidth = (double)this.Element.SubmissionDataModelTypeGridViewColumn.ActualWidth;
            mainViewSettings.SubmissionDataModelWorkflowGridViewColumnWidth = (double)this.Element.SubmissionDataModelWorkflowGridViewColumn.ActualWidth;
            mainViewSettings.SubmissionDataModelSubmittedGridViewColumnWidth = (double)this.Element.SubmissionDataModelSubmittedGridViewColumn.ActualWidth;
            mainViewSettings.SubmissionDataModelProgressGridViewColumnWidth = (double)this.Element.SubmissionDataModelProgressGridViewColumn.ActualWidth;
            mainViewSettings.SubmissionDataModelPriorityGridViewColumnWidth = (double)this.Element.SubmissionDataModelPriorityGridViewColumn.ActualWidth;
            mainViewSettings.SubmissionDataModelOnOffGridViewColumnWidth = (double)this.Element.SubmissionDataModelOnOffGridViewColumn.ActualWidth;
            mainViewSettings.SubmissionDataModelScrollerGridViewColumnWidth = (double)this.Element.SubmissionDataModelScrollerGridViewColumn.ActualWidth;

            // Workflow grid widths for the same twelve columns that Load restores. A width saved
            // from a narrow window is restored as-is, with no rescaling to the window size on the
            // next Load.
            mainViewSettings.WorkflowDataModelJobGridViewColumnWidth = (double)this.Element.WorkflowDataModelJobGridViewColumn.ActualWidth;
            mainViewSettings.WorkflowDataModelTaskNameGridViewColumnWidth = (double)this.Element.WorkflowDataModelTaskNameGridViewColumn.ActualWidth;
            mainViewSettings.WorkflowDataModelProgressGridViewColumnWidth = (double)this.Element.WorkflowDataModelProgressGridViewColumn.ActualWidth;
            mainViewSettings.WorkflowDataModelPriorityGridViewColumnWidth = (double)this.Element.WorkflowDataModelPriorityGridViewColumn.ActualWidth;
            mainViewSettings.WorkflowDataModelCurrentTimeGridViewColumnWidth = (double)this.Element.WorkflowDataModelCurrentTimeGridViewColumn.ActualWidth;
            mainViewSettings.WorkflowDataModelMediaDurationGridViewColumnWidth = (double)this.Element.WorkflowDataModelMediaDurationGridViewColumn.ActualWidth;
            mainViewSettings.WorkflowDataModelPassGridViewColumnWidth = (double)this.Element.WorkflowDataModelPassGridViewColumn.ActualWidth;
            mainViewSettings.WorkflowDataModelStartTimeGridViewColumnWidth = (double)this.Element.WorkflowDataModelStartTimeGridViewColumn.ActualWidth;
            mainViewSettings.WorkflowDataModelEndTimeGridViewColumnWidth = (double)this.Element.WorkflowDataModelEndTimeGridViewColumn.ActualWidth;
            mainViewSettings.WorkflowDataModelAttemptGridViewColumnWidth = (double)this.Element.WorkflowDataModelAttemptGridViewColumn.ActualWidth;
            mainViewSettings.WorkflowDataModelMachineGridViewColumnWidth = (double)this.Element.WorkflowDataModelMachineGridViewColumn.ActualWidth;
            mainViewSettings.WorkflowDataModelSubmitterGridViewColumnWidth = (double)this.Element.WorkflowDataModelSubmitterGridViewColumn.ActualWidth;

            // Task grid widths for all fourteen columns. The block order matches Load's, which
            // makes a missing or extra line easy to spot when a column is added or removed.
            mainViewSettings.TaskDataModelWorkflowNameGridViewColumnWidth = (double)this.Element.TaskDataModelWorkflowNameGridViewColumn.ActualWidth;
            mainViewSettings.TaskDataModelFileNameGridViewColumnWidth = (double)this.Element.TaskDataModelFileNameGridViewColumn.ActualWidth;
            mainViewSettings.TaskDataModelTaskTypeGridViewColumnWidth = (double)this.Element.TaskDataModelTaskTypeGridViewColumn.ActualWidth;
            mainViewSettings.TaskDataModelTaskNameGridViewColumnWidth = (double)this.Element.TaskDataModelTaskNameGridViewColumn.ActualWidth;
            mainViewSettings.TaskDataModelProgressGridViewColumnWidth = (double)this.Element.TaskDataModelProgressGridViewColumn.ActualWidth;
            mainViewSettings.TaskDataModelPriorityGridViewColumnWidth = (double)this.Element.TaskDataModelPriorityGridViewColumn.ActualWidth;
            mainViewSettings.TaskDataModelCurrentTimeGridViewColumnWidth = (double)this.Element.TaskDataModelCurrentTimeGridViewColumn.ActualWidth;
            mainViewSettings.TaskDataModelMediaDurationGridViewColumnWidth = (double)this.Element.TaskDataModelMediaDurationGridViewColumn.ActualWidth;
            mainViewSettings.TaskDataModelPassGridViewColumnWidth = (double)this.Element.TaskDataModelPassGridViewColumn.ActualWidth;
            mainViewSettings.TaskDataModelStartTimeGridViewColumnWidth = (double)this.Element.TaskDataModelStartTimeGridViewColumn.ActualWidth;
            mainViewSettings.TaskDataModelEndTimeGridViewColumnWidth = (double)this.Element.TaskDataModelEndTimeGridViewColumn.ActualWidth;
            mainViewSettings.TaskDataModelAttemptGridViewColumnWidth = (double)this.Element.TaskDataModelAttemptGridViewColumn.ActualWidth;
            mainViewSettings.TaskDataModelMachineGridViewColumnWidth = (double)this.Element.TaskDataModelMachineGridViewColumn.ActualWidth;
            mainViewSettings.TaskDataModelSubmitterGridViewColumnWidth = (double)this.Element.TaskDataModelSubmitterGridViewColumn.ActualWidth;

            // Display positions as the grid reports them now, after any user drag; Load assigns
            // these integers back in the same column order. Example: dragging Priority to the
            // front of the submission grid gives it DisplayIndex 0. That 0 is saved, and the next
            // Load places Priority first again.
            mainViewSettings.SubmissionDataModelTypeGridViewColumnIndex = this.Element.SubmissionDataModelTypeGridViewColumn.DisplayIndex;
            mainViewSettings.SubmissionDataModelWorkflowGridViewColumnIndex = this.Element.SubmissionDataModelWorkflowGridViewColumn.DisplayIndex;
            mainViewSettings.SubmissionDataModelSubmittedGridViewColumnIndex = this.Element.SubmissionDataModelSubmittedGridViewColumn.DisplayIndex;
            mainViewSettings.SubmissionDataModelProgressGridViewColumnIndex = this.Element.SubmissionDataModelProgressGridViewColumn.DisplayIndex;
            mainViewSettings.SubmissionDataModelPriorityGridViewColumnIndex = this.Element.SubmissionDataModelPriorityGridViewColumn.DisplayIndex;
            mainViewSettings.SubmissionDataModelOnOffGridViewColumnIndex = this.Element.SubmissionDataModelOnOffGridViewColumn.DisplayIndex;
            mainViewSettings.SubmissionDataModelScrollerGridViewColumnIndex = this.Element.SubmissionDataModelScrollerGridViewColumn.DisplayIndex;

            // Workflow grid positions, one per column, read together so the saved set describes a
            // single ordering of the twelve columns.
            mainViewSettings.WorkflowDataModelJobGridViewColumnIndex = this.Element.WorkflowDataModelJobGridViewColumn.DisplayIndex;
            mainViewSettings.WorkflowDataModelTaskNameGridViewColumnIndex = this.Element.WorkflowDataModelTaskNameGridViewColumn.DisplayIndex;
            mainViewSettings.WorkflowDataModelProgressGridViewColumnIndex = this.Element.WorkflowDataModelProgressGridViewColumn.DisplayIndex;
            mainViewSettings.WorkflowDataModelPriorityGridViewColumnIndex = this.Element.WorkflowDataModelPriorityGridViewColumn.DisplayIndex;
            mainViewSettings.WorkflowDataModelCurrentTimeGridViewColumnIndex = this.Element.WorkflowDataModelCurrentTimeGridViewColumn.DisplayIndex;
            mainViewSettings.WorkflowDataModelMediaDurationGridViewColumnIndex = this.Element.WorkflowDataModelMediaDurationGridViewColumn.DisplayIndex;
            mainViewSettings.WorkflowDataModelPassGridViewColumnIndex = this.Element.WorkflowDataModelPassGridViewColumn.DisplayIndex;
            mainViewSettings.WorkflowDataModelStartTimeGridViewColumnIndex = this.Element.WorkflowDataModelStartTimeGridViewColumn.DisplayIndex;
            mainViewSettings.WorkflowDataModelEndTimeGridViewColumnIndex = this.Element.WorkflowDataModelEndTimeGridViewColumn.DisplayIndex;
            mainViewSettings.WorkflowDataModelAttemptGridViewColumnIndex = this.Element.WorkflowDataModelAttemptGridViewColumn.DisplayIndex;
            mainViewSettings.WorkflowDataModelMachineGridViewColumnIndex = this.Element.WorkflowDataModelMachineGridViewColumn.DisplayIndex;
            mainViewSettings.WorkflowDataModelSubmitterGridViewColumnIndex = this.Element.WorkflowDataModelSubmitterGridViewColumn.DisplayIndex;

            // Task grid positions for the fourteen task columns, read in the same sequence in
            // which Load restores them.
            mainViewSettings.TaskDataModelWorkflowNameGridViewColumnIndex = this.Element.TaskDataModelWorkflowNameGridViewColumn.DisplayIndex;
            mainViewSettings.TaskDataModelFileNameGridViewColumnIndex = this.Element.TaskDataModelFileNameGridViewColumn.DisplayIndex;
            mainViewSettings.TaskDataModelTaskTypeGridViewColumnIndex = this.Element.TaskDataModelTaskTypeGridViewColumn.DisplayIndex;
            mainViewSettings.TaskDataModelTaskNameGridViewColumnIndex = this.Element.TaskDataModelTaskNameGridViewColumn.DisplayIndex;
            mainViewSettings.TaskDataModelProgressGridViewColumnIndex = this.Element.TaskDataModelProgressGridViewColumn.DisplayIndex;
            mainViewSettings.TaskDataModelPriorityGridViewColumnIndex = this.Element.TaskDataModelPriorityGridViewColumn.DisplayIndex;
            mainViewSettings.TaskDataModelCurrentTimeGridViewColumnIndex = this.Element.TaskDataModelCurrentTimeGridViewColumn.DisplayIndex;
            mainViewSettings.TaskDataModelMediaDurationGridViewColumnIndex = this.Element.TaskDataModelMediaDurationGridViewColumn.DisplayIndex;
            mainViewSettings.TaskDataModelPassGridViewColumnIndex = this.Element.TaskDataModelPassGridViewColumn.DisplayIndex;
            mainViewSettings.TaskDataModelStartTimeGridViewColumnIndex = this.Element.TaskDataModelStartTimeGridViewColumn.DisplayIndex;
            mainViewSettings.TaskDataModelEndTimeGridViewColumnIndex = this.Element.TaskDataModelEndTimeGridViewColumn.DisplayIndex;
            mainViewSettings.TaskDataModelAttemptGridViewColumnIndex = this.Element.TaskDataModelAttemptGridViewColumn.DisplayIndex;
            mainViewSettings.TaskDataModelMachineGridViewColumnIndex = this.Element.TaskDataModelMachineGridViewColumn.DisplayIndex;
            mainViewSettings.TaskDataModelSubmitterGridViewColumnIndex = this.Element.TaskDataModelSubmitterGridViewColumn.DisplayIndex;

            // Sort directions are stored as the enum name via ToString; for example,
            // SortingState.Ascending becomes "Ascending", which Load's Enum.Parse maps back
            // exactly. As in Load, only four submission columns are covered, so the sort state of
            // Type, OnOff and Scroller is neither saved nor restored.
            mainViewSettings.SubmissionDataModelWorkflowGridViewColumnSort = this.Element.SubmissionDataModelWorkflowGridViewColumn.SortingState.ToString();
            mainViewSettings.SubmissionDataModelSubmittedGridViewColumnSort = this.Element.SubmissionDataModelSubmittedGridViewColumn.SortingState.ToString();
            mainViewSettings.SubmissionDataModelProgressGridViewColumnSort = this.Element.SubmissionDataModelProgressGridViewColumn.SortingState.ToString();
            mainViewSettings.SubmissionDataModelPriorityGridViewColumnSort = this.Element.SubmissionDataModelPriorityGridViewColumn.SortingState.ToString();

            // Workflow grid sort names for all twelve columns. A column with no sort saves the
            // name of the None member, so every setting in this block gets a parseable value on
            // each Save.
            mainViewSettings.WorkflowDataModelJobGridViewColumnSort = this.Element.WorkflowDataModelJobGridViewColumn.SortingState.ToString();
            mainViewSettings.WorkflowDataModelTaskNameGridViewColumnSort = this.Element.WorkflowDataModelTaskNameGridViewColumn.SortingState.ToString();
            mainViewSettings.WorkflowDataModelProgressGridViewColumnSort = this.Element.WorkflowDataModelProgressGridViewColumn.SortingState.ToString();
            mainViewSettings.WorkflowDataModelPriorityGridViewColumnSort = this.Element.WorkflowDataModelPriorityGridViewColumn.SortingState.ToString();
            mainViewSettings.WorkflowDataModelCurrentTimeGridViewColumnSort = this.Element.WorkflowDataModelCurrentTimeGridViewColumn.SortingState.ToString();
            mainViewSettings.WorkflowDataModelMediaDurationGridViewColumnSort = this.Element.WorkflowDataModelMediaDurationGridViewColumn.SortingState.ToString();
            mainViewSettings.WorkflowDataModelPassGridViewColumnSort = this.Element.WorkflowDataModelPassGridViewColumn.SortingState.ToString();
            mainViewSettings.WorkflowDataModelStartTimeGridViewColumnSort = this.Element.WorkflowDataModelStartTimeGridViewColumn.SortingState.ToString();
            mainViewSettings.WorkflowDataModelEndTimeGridViewColumnSort = this.Element.WorkflowDataModelEndTimeGridViewColumn.SortingState.ToString();
            mainViewSettings.WorkflowDataModelAttemptGridViewColumnSort = this.Element.WorkflowDataModelAttemptGridViewColumn.SortingState.ToString();
            mainViewSettings.WorkflowDataModelMachineGridViewColumnSort = this.Element.WorkflowDataModelMachineGridViewColumn.SortingState.ToString();
            mainViewSettings.WorkflowDataModelSubmitterGridViewColumnSort = this.Element.WorkflowDataModelSubmitterGridViewColumn.SortingState.ToString();

            // Task grid sort names for all fourteen columns, the final block. Once Save returns,
            // every setting that Load reads has been overwritten from the live view, so the next
            // Load reproduces this layout for the columns covered.
            mainViewSettings.TaskDataModelWorkflowNameGridViewColumnSort = this.Element.TaskDataModelWorkflowNameGridViewColumn.SortingState.ToString();
            mainViewSettings.TaskDataModelFileNameGridViewColumnSort = this.Element.TaskDataModelFileNameGridViewColumn.SortingState.ToString();
            mainViewSettings.TaskDataModelTaskTypeGridViewColumnSort = this.Element.TaskDataModelTaskTypeGridViewColumn.SortingState.ToString();
            mainViewSettings.TaskDataModelTaskNameGridViewColumnSort = this.Element.TaskDataModelTaskNameGridViewColumn.SortingState.ToString();
            mainViewSettings.TaskDataModelProgressGridViewColumnSort = this.Element.TaskDataModelProgressGridViewColumn.SortingState.ToString();
            mainViewSettings.TaskDataModelPriorityGridViewColumnSort = this.Element.TaskDataModelPriorityGridViewColumn.SortingState.ToString();
            mainViewSettings.TaskDataModelCurrentTimeGridViewColumnSort = this.Element.TaskDataModelCurrentTimeGridViewColumn.SortingState.ToString();
            mainViewSettings.TaskDataModelMediaDurationGridViewColumnSort = this.Element.TaskDataModelMediaDurationGridViewColumn.SortingState.ToString();
            mainViewSettings.TaskDataModelPassGridViewColumnSort = this.Element.TaskDataModelPassGridViewColumn.SortingState.ToString();
            mainViewSettings.TaskDataModelStartTimeGridViewColumnSort = this.Element.TaskDataModelStartTimeGridViewColumn.SortingState.ToString();
            mainViewSettings.TaskDataModelEndTimeGridViewColumnSort = this.Element.TaskDataModelEndTimeGridViewColumn.SortingState.ToString();
            mainViewSettings.TaskDataModelAttemptGridViewColumnSort = this.Element.TaskDataModelAttemptGridViewColumn.SortingState.ToString();
            mainViewSettings.TaskDataModelMachineGridViewColumnSort = this.Element.TaskDataModelMachineGridViewColumn.SortingState.ToString();
            mainViewSettings.TaskDataModelSubmitterGridViewColumnSort = this.Element.TaskDataModelSubmitterGridViewColumn.SortingState.ToString();
        }
     }
}
