/*
 * Backs the job status view. It wraps the cluster data model's submission, workflow and task
 * collections in three ListCollectionViews. It filters them from four combo-box choices and a
 * free-text box, keeps them ordered by the grid columns' sort state, and implements the routed
 * commands that send pause, resume, stop, requeue, recall, delete and monitor requests to the
 * cluster proxy. Assigning DataModel subscribes to collection and item changes, rebuilds the views
 * and their sort descriptions, marks the view busy and activates the model; the status-initialized
 * event later clears the busy flag on the dispatcher. Every filter change funnels through
 * SetFilters, which reassigns the Filter delegates on the dispatcher while the data source is
 * paused. Item property changes on the primary sort column queue a move of that item in the
 * underlying collection, guarded by one static lock per list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Obratia.Ico.DataModel;
using Obratia.Ico.Editor;
using Obratia.Ico.Inspector;
using Obratia.Ico.Properties;
using Obratia.Outrun;
using Obratia.Outrun.Utilities;
using Obratia.Outrun.Utilities.Logging;
using TranslationMarkupExtension;
using System.Text.RegularExpressions;
using System.Reflection;

namespace Obratia.Ico.EnvironmentMonitor
{
    using Properties = Obratia.Outrun.Properties;

    /// <summary>
    /// View model of the job status view.
    /// </summary>
    public class JobStatusViewModel : ViewModelBase, IDisposable
    {
        #region public vars

        /// <summary>
        /// Static, so one lock is shared by every instance. The workflow move handler takes it
        /// twice: while it scans for the new position, and again inside the queued move. Neither
        /// step can then run at the same time as any other code holding this lock.
        /// </summary>
        public static object WorkflowListLock = new object();
        /// <summary>
        /// Guards TaskDataModels both during the scan in TaskDataModels_PropertyChanged and inside
        /// the move it queues. Because the lock is public and static, code elsewhere that holds it
        /// delays those moves until it lets go.
        /// </summary>
        public static object TaskListLock = new object();
        /// <summary>
        /// Taken by SelectedSubmission and by the submission move handler, so reading the selected
        /// submission cannot overlap a scan or a queued reorder of the same collection.
        /// </summary>
        public static object SubmissionListLock = new object();
        #endregion

        #region private vars

        /// <summary>
        /// The four selected filter items. Each setter stores the item and then queues a SetFilters
        /// pass. The job and workflow filter handlers treat a null item or a null Value as no
        /// restriction for that criterion.
        /// </summary>
        private JobFilterItem          _currentClientFilter = null;
        private JobFilterItem          _currentJobStatusFilter = null;
        private JobFilterItem          _currentSubmissionTypeFilter = null;
        private JobFilterItem          _currentWorkflowStatusFilter = null;
        /// <summary>
        /// Written only through the DataModel property, whose setter attaches and detaches every
        /// model event handler this class relies on; bypassing the setter would leave those
        /// subscriptions out of step.
        /// </summary>
        private ClusterDataModel       _dataModel = null;
        /// <summary>
        /// Backs IsBusy. It is true from the moment a DataModel is assigned until the queued
        /// callback of DataSource_OnStatusInitialized resets it.
        /// </summary>
        private bool                   _isBusy = false;
        /// <summary>
        /// The view passed to the constructor. Its Dispatcher carries every piece of deferred work
        /// in this class, and its named grid columns supply the sort state copied into the
        /// collection views.
        /// </summary>
        private JobStatusView          _view = null;
        /// <summary>
        /// Volatile so that a reader on any thread sees the latest write. It is true only for the
        /// span of one queued workflow move and is exposed through
        /// SortingWorkflowDataModelViewItem.
        /// </summary>
        private volatile bool          _sortingWorkflowDataModelViewItem = false;

        /// <summary>
        /// Combo-box sources, filled once in the constructor. Index 0 of each list is the
        /// unrestricted choice, and the constructor selects it as the starting filter.
        /// </summary>
        private ObservableCollection<JobFilterItem> _byClientFilterList = new ObservableCollection<JobFilterItem>();
        private ObservableCollection<JobFilterItem> _byJobStatusFilterList = new ObservableCollection<JobFilterItem>();
        private ObservableCollection<JobFilterItem> _bySubmissionTypeFilterList = new ObservableCollection<JobFilterItem>();
        private ObservableCollection<JobFilterItem> _byWorkflowStatusFilterList = new ObservableCollection<JobFilterItem>();
        /// <summary>
        /// Free text matched case-insensitively as a substring of each task's InputFile and each
        /// workflow's TargetFile; the submission filter does not look at it.
        /// </summary>
        private string                              _filterText = string.Empty;
        /// <summary>
        /// Gate read by WorkflowDataModels_PropertyChanged. ExpandAllItems clears it, and
        /// CollapseAllItems and AddSortDescriptions set it again, so that handler moves no workflow
        /// rows while the tree is expanded.
        /// </summary>
        private bool                                _sortWorkflowDataModelView = true;
        /// <summary>
        /// Placeholder views over empty collections, so bindings and culture settings have a
        /// non-null target before any DataModel is assigned. The DataModel setter replaces all
        /// three with views over the model's own collections.
        /// </summary>
        private ListCollectionView                  _submissionDataModelView = new ListCollectionView(new ObservableCollection<SubmissionDataModel>());
        private ListCollectionView                  _taskDataModelView = new ListCollectionView(new ObservableCollection<TaskDataModel>());
        private ListCollectionView                  _workflowDataModelView = new ListCollectionView(new ObservableCollection<WorkflowDataModel>());

        /// <summary>
        /// Class constructor fills the filter lists and registers the commands of the view
        /// </summary>
        /// <param name="view">View reference</param>
        public JobStatusViewModel(JobStatusView view) : base()
        {
            // Save a copy
            _view = view;

            // Get the translation manager
            TranslationManager translationManager = TranslationManager.Instance;

            // The views use this culture for their comparisons, so sorting follows the language
            // chosen in the translation manager rather than the thread culture.
            _taskDataModelView.Culture = translationManager.CurrentLanguage;
            _workflowDataModelView.Culture = translationManager.CurrentLanguage;
            _submissionDataModelView.Culture = translationManager.CurrentLanguage;

            // Fill combo boxes and it's list
            ByClientFilterList.Add(new JobFilterItem
            {
                Title = translationManager.GetStringResource("ClientFilterList.AnyClient"),
                Value = string.Empty
            });
            // The ThisMachine entry carries this client's ID. The handlers keep only items whose
            // SubmitterClient contains that ID as a substring. The AnyClient entry above fails the
            // IsNullOrEmpty test, so it skips the client check altogether.
            ByClientFilterList.Add(new JobFilterItem
            {
                Title = translationManager.GetStringResource("ClientFilterList.ThisMachine"),
                Value = UserDataHelper.Instance.ClientID
            });

            // Default to zero element
            CurrentClientFilter = ByClientFilterList[0];

            // Fill combo boxes and it's list
            ByWorkflowStatusFilterList.Add(new JobFilterItem
            {
                Title = translationManager.GetStringResource("WorkflowStatusFilterList.AnyWorkflowStatus"),
                Value = null
            });
            // Status entries store a Type. The handlers compare it with GetType() of a progress
            // object, so only that exact class matches and a subclass of it would not.
            ByWorkflowStatusFilterList.Add(new JobFilterItem
            {
                Title = translationManager.GetStringResource("WorkflowStatusFilterList.RunningWorkflows"),
                Value = typeof(ProgressObjectRunning),
            });
            // Example: with Succeeded chosen, a task in the task view passes this criterion only
            // when its workflow's progress object is exactly a ProgressObjectSuccess.
            ByWorkflowStatusFilterList.Add(new JobFilterItem
            {
                Title = translationManager.GetStringResource("WorkflowStatusFilterList.SucceededWorkflows"),
                Value = typeof(ProgressObjectSuccess),
            });
            ByWorkflowStatusFilterList.Add(new JobFilterItem
            {
                Title = translationManager.GetStringResource("WorkflowStatusFilterList.FailedWorkflows"),
                Value = typeof(ProgressObjectFailed),
            });
            ByWorkflowStatusFilterList.Add(new JobFilterItem
            {
                Title = translationManager.GetStringResource("WorkflowStatusFilterList.PendingWorkflows"),
                Value = typeof(ProgressObjectPending),
            });

            // Default to zero element
            CurrentWorkflowStatusFilter = ByWorkflowStatusFilterList[0];

            // Fill combo boxes and it's list
            ByJobStatusFilterList.Add(new JobFilterItem
            {
                Title = translationManager.GetStringResource("JobStatusFilterList.AnyJobStatus"),
                Value = null
            });
            // Job status entries use the same progress types as the workflow ones. They are tested
            // against each task's own progress object, and in the workflow view against any one of
            // the workflow's child tasks.
            ByJobStatusFilterList.Add(new JobFilterItem
            {
                Title = translationManager.GetStringResource("JobStatusFilterList.RunningJobs"),
                Value = typeof(ProgressObjectRunning),
            });
            ByJobStatusFilterList.Add(new JobFilterItem
            {
                Title = translationManager.GetStringResource("JobStatusFilterList.SucceededJobs"),
                Value = typeof(ProgressObjectSuccess),
            });
            ByJobStatusFilterList.Add(new JobFilterItem
            {
                Title = translationManager.GetStringResource("JobStatusFilterList.FailedJobs"),
                Value = typeof(ProgressObjectFailed),
            });
            ByJobStatusFilterList.Add(new JobFilterItem
            {
                Title = translationManager.GetStringResource("JobStatusFilterList.PendingJobs"),
                Value = typeof(ProgressObjectPending),
            });

            // Default to zero element
            CurrentJobStatusFilter = ByJobStatusFilterList[0];

            // Fill combo boxes and it's list
            BySubmissionFilterList.Add(new JobFilterItem
            {
                Title = translationManager.GetStringResource("SubmissionTypeFilterList.AnyWorkflowType"),
                Value = SubmissionDataModel.SubmissionType.UnknownSourceSubmission
            });
            // Submission type entries hold a SubmissionType value. UnknownSourceSubmission stands
            // for any type, and every handler checks for it before comparing the choice with an
            // item's SubType.
            BySubmissionFilterList.Add(new JobFilterItem
            {
                Title = translationManager.GetStringResource("SubmissionTypeFilterList.MonitorWorkflows"),
                Value = SubmissionDataModel.SubmissionType.MonitorSourceSubmission
            });
            // Example: Manual selected keeps only FileSourceSubmission items; a monitor submission
            // and everything beneath it are then filtered out of all three views.
            BySubmissionFilterList.Add(new JobFilterItem
            {
                Title = translationManager.GetStringResource("SubmissionTypeFilterList.ManualWorkflows"),
                Value = SubmissionDataModel.SubmissionType.FileSourceSubmission
            });

            // Default to zero element
            CurrentSubmissionFilter = BySubmissionFilterList[0];

            // Each command object is built around this view model and reads its state through
            // ViewModel. Its Register call, given the JobStatusView type, returns a command
            // binding, which is also kept in this view model's CommandBindings.
            ContentChooserCommand = new ContentChooserCommandImpl(this);
            CommandBindings.Add(ContentChooserCommand.Register(typeof(JobStatusView)));

            // Opens a submission's monitor log from a Binding parameter. Unlike the
            // ShowMessageWindow handler below, it has no fallback when the submission has no log.
            ShowMonitorLogWindowCommand = new ShowMonitorLogWindowCommandImpl(this);
            CommandBindings.Add(ShowMonitorLogWindowCommand.Register(typeof(JobStatusView)));

            // Recall reloads the first selected submission into the workflow designer, after an
            // optional confirmation.
            RecallSubmissionCommand = new RecallSubmissionCommandImpl(this);
            CommandBindings.Add(RecallSubmissionCommand.Register(typeof(JobStatusView)));

            // Delete confirms with the user, cancels and removes the work on the server, then
            // removes the accepted submissions locally.
            DeleteSubmissionCommand = new DeleteSubmissionCommandImpl(this);
            CommandBindings.Add(DeleteSubmissionCommand.Register(typeof(JobStatusView)));

            // The submission-level pause, resume, stop and requeue commands address the server by
            // the submission ID sent as parent-id.
            ResumeSubmissionCommand = new ResumeSubmissionCommandImpl(this);
            CommandBindings.Add(ResumeSubmissionCommand.Register(typeof(JobStatusView)));

            PauseSubmissionCommand = new PauseSubmissionCommandImpl(this);
            CommandBindings.Add(PauseSubmissionCommand.Register(typeof(JobStatusView)));

            StopSubmissionCommand = new StopSubmissionCommandImpl(this);
            CommandBindings.Add(StopSubmissionCommand.Register(typeof(JobStatusView)));

            RequeueSubmissionCommand = new RequeueSubmissionCommandImpl(this);
            CommandBindings.Add(RequeueSubmissionCommand.Register(typeof(JobStatusView)));

            // The monitor commands address the server by the submission's SourceID and act only on
            // monitor-type submissions.
            ResumeMonitorCommand = new ResumeMonitorCommandImpl(this);
            CommandBindings.Add(ResumeMonitorCommand.Register(typeof(JobStatusView)));

            StopMonitorCommand = new StopMonitorCommandImpl(this);
            CommandBindings.Add(StopMonitorCommand.Register(typeof(JobStatusView)));

            // Expand and collapse work on the workflow tree and switch workflow re-sorting off and
            // on.
            ExpandAllItemsCommand = new ExpandAllItemsCommandImpl(this);
            CommandBindings.Add(ExpandAllItemsCommand.Register(typeof(JobStatusView)));

            CollapseAllItemsCommand = new CollapseAllItemsCommandImpl(this);
            CommandBindings.Add(CollapseAllItemsCommand.Register(typeof(JobStatusView)));

            // The job commands walk the workflow view and can act on whole workflows as well as on
            // selected child tasks.
            ResumeJobCommand = new ResumeJobCommandImpl(this);
            CommandBindings.Add(ResumeJobCommand.Register(typeof(JobStatusView)));

            PauseJobCommand = new PauseJobCommandImpl(this);
            CommandBindings.Add(PauseJobCommand.Register(typeof(JobStatusView)));

            StopJobCommand = new StopJobCommandImpl(this);
            CommandBindings.Add(StopJobCommand.Register(typeof(JobStatusView)));

            RequeueJobCommand = new RequeueJobCommandImpl(this);
            CommandBindings.Add(RequeueJobCommand.Register(typeof(JobStatusView)));

            // The task commands walk the filtered task view and address each task by its workflow
            // ID and job ID.
            ResumeTaskCommand = new ResumeTaskCommandImpl(this);
            CommandBindings.Add(ResumeTaskCommand.Register(typeof(JobStatusView)));

            PauseTaskCommand = new PauseTaskCommandImpl(this);
            CommandBindings.Add(PauseTaskCommand.Register(typeof(JobStatusView)));

            StopTaskCommand = new StopTaskCommandImpl(this);
            CommandBindings.Add(StopTaskCommand.Register(typeof(JobStatusView)));

            RequeueTaskCommand = new RequeueTaskCommandImpl(this);
            CommandBindings.Add(RequeueTaskCommand.Register(typeof(JobStatusView)));

            // Register the show message window command for this view

            CommandBinding showMessageWindowCommandBinding = new CommandBinding(IcoCommands.ShowMessageWindowCommand, ShowMessageWindowOnExecute, ShowMessageWindowOnQueryEnabled);
            // Registered as a class binding, so ShowMessageWindowCommand raised inside any
            // JobStatusView routes to these handlers. It is also added to this view model's
            // CommandBindings like the other commands.
            CommandManager.RegisterClassCommandBinding(typeof(JobStatusView), showMessageWindowCommandBinding);
            CommandBindings.Add(showMessageWindowCommandBinding);
        }

        /// <summary>
        /// Runs Dispose when the object is collected. Dispose clears DataModel, which deactivates
        /// the model and detaches the collection and status-initialized handlers.
        /// </summary>
        ~JobStatusViewModel()
        {
            Dispose();
        }

        #endregion

        #region public properties

        /// <summary>
        /// Collection of filter entries for client.
        /// </summary>
        public ObservableCollection<JobFilterItem> ByClientFilterList
        {
            get { return _byClientFilterList; }
            set
            {
                // Notifies only when a different collection instance is assigned; adding or
                // removing items inside a list raises that collection's own change events instead.
                if (_byClientFilterList != value)
                {
                    _byClientFilterList = value;
                    SendPropertyChanged("ByClientFilterList");
                }
            }
        }

        /// <summary>
        /// Collection of filter entries for job status.
        /// </summary>
        public ObservableCollection<JobFilterItem> ByJobStatusFilterList
        {
            get { return _byJobStatusFilterList; }
            set
            {
                if (_byJobStatusFilterList != value)
                {
                    _byJobStatusFilterList = value;
                    SendPropertyChanged("ByJobStatusFilterList");
                }
            }
        }

        /// <summary>
        /// Collection of filter entries for submission type.
        /// </summary>
        public ObservableCollection<JobFilterItem> BySubmissionFilterList
        {
            get { return _bySubmissionTypeFilterList; }
            set
            {
                if (_bySubmissionTypeFilterList != value)
                {
                    _bySubmissionTypeFilterList = value;
                    SendPropertyChanged("BySubmissionFilterList");
                }
            }
        }

        /// <summary>
        /// Collection of filter entries for workflow status.
        /// </summary>
        public ObservableCollection<JobFilterItem> ByWorkflowStatusFilterList
        {
            get { return _byWorkflowStatusFilterList; }
            set
            {
                if (_byWorkflowStatusFilterList != value)
                {
                    _byWorkflowStatusFilterList = value;
                    SendPropertyChanged("ByWorkflowStatusFilterList");
                }
            }
        }

        /// <summary>
        /// When true, the expand and collpase items commands can be used
        /// </summary>
        public bool CanExpandAndCollpaseItems
        {
            get
            {
                // Both conditions are required: TreeListViewLoaded, set from outside this class,
                // must be true, and the tree must show at least one row. The expand and collapse
                // commands test this in OnQueryEnabled and again inside their queued work.
                return TreeListViewLoaded && _view.WorkflowDataModelTreeListView.Items.Count > 0;
            }
        }

        /// <summary>
        /// CollapseAllItems command.
        /// </summary>
        public CollapseAllItemsCommandImpl CollapseAllItemsCommand { get; set; }

        /// <summary>
        /// ContentChooser command.
        /// </summary>
        public ContentChooserCommandImpl ContentChooserCommand { get; set; }

        /// <summary>
        /// Currently selected client filter item model.
        /// </summary>
        public JobFilterItem CurrentClientFilter
        {
            get { return _currentClientFilter; }
            set
            {
                // The reference check stops a re-selection of the same item from queueing another
                // filter pass.
                if (_currentClientFilter != value)
                {
                    _currentClientFilter = value;
                    SendPropertyChanged("CurrentClientFilter");
                    // A new client choice reruns all three filters rather than only one view,
                    // because the client test appears in the task, workflow and submission
                    // handlers alike.
                    SetFilters();
                }
            }
        }

        /// <summary>
        /// Currently selected job status filter item model.
        /// </summary>
        public JobFilterItem CurrentJobStatusFilter
        {
            get { return _currentJobStatusFilter; }
            set
            {
                if (_currentJobStatusFilter != value)
                {
                    _currentJobStatusFilter = value;
                    SendPropertyChanged("CurrentJobStatusFilter");
                    // Job status reaches the task filter directly and the workflow filter through
                    // child tasks. The submission filter ignores it, but SetFilters refreshes that
                    // view as well.
                    SetFilters();
                }
            }
        }

        /// <summary>
        /// Currently selected submission type filter item model.
        /// </summary>
        public JobFilterItem CurrentSubmissionFilter
        {
            get { return _currentSubmissionTypeFilter; }
            set
            {
                if (_currentSubmissionTypeFilter != value)
                {
                    _currentSubmissionTypeFilter = value;
                    SendPropertyChanged("CurrentSubmissionFilter");
                    // The submission type is tested by all three handlers, so all three views can
                    // change.
                    SetFilters();
                }
            }
        }

        /// <summary>
        /// Currently selected workflow status filter item model.
        /// </summary>
        public JobFilterItem CurrentWorkflowStatusFilter
        {
            get { return _currentWorkflowStatusFilter; }
            set
            {
                if (_currentWorkflowStatusFilter != value)
                {
                    _currentWorkflowStatusFilter = value;
                    SendPropertyChanged("CurrentWorkflowStatusFilter");
                    // Workflow status is tested by all three handlers, each on a different object.
                    // The task filter uses the owning workflow's progress, the workflow filter
                    // uses the parent submission's progress, and the submission filter adds a
                    // running-children exception.
                    SetFilters();
                }
            }
        }

        /// <summary>
        /// Gets/sets the cluster data model shown by the view.
        /// Subscribes to the collection changes of its submissions, workflows and tasks and sets IsBusy until the status is initialized.
        /// </summary>
        public ClusterDataModel DataModel
        {
            get { return _dataModel; }
            set
            {
                if (_dataModel != value)
                {
                    // Tear-down of the previous model mirrors the set-up further down, so no
                    // handler stays attached to a model that is no longer shown.
                    if (_dataModel != null)
                    {
                        // Deactivate runs before the handlers are removed, so any event the old
                        // model raises while deactivating still reaches this view model.
                        _dataModel.Deactivate();

                        _dataModel.SubmissionDataModels.CollectionChanged -= SubmissionDataModels_CollectionChanged;
                        _dataModel.WorkflowDataModels.CollectionChanged -= WorkflowDataModels_CollectionChanged;
                        _dataModel.TaskDataModels.CollectionChanged -= TaskDataModels_CollectionChanged;

                        _dataModel.DataSource.OnStatusInitialized -= DataSource_OnStatusInitialized;
                    }

                    _dataModel = value;
                    // Bindings are told about the new model before the views are rebuilt from it.
                    SendPropertyChanged("DataModel");

                    if (_dataModel != null)
                    {
                        // Only items added from now on get PropertyChanged handlers, through these
                        // collection handlers. Items already in the collections are not subscribed
                        // here.
                        _dataModel.SubmissionDataModels.CollectionChanged += SubmissionDataModels_CollectionChanged;
                        _dataModel.WorkflowDataModels.CollectionChanged += WorkflowDataModels_CollectionChanged;
                        _dataModel.TaskDataModels.CollectionChanged += TaskDataModels_CollectionChanged;

                        // The status-initialized event is what later ends the busy state set
                        // below.
                        _dataModel.DataSource.OnStatusInitialized += DataSource_OnStatusInitialized;

                        // Each assignment goes through its property setter. The submission and
                        // workflow setters queue SetFilters, and the task setter queues its own
                        // filter, all on the dispatcher, so the filtering runs after this setter
                        // has returned.
                        SubmissionDataModelView = new System.Windows.Data.ListCollectionView(_dataModel.SubmissionDataModels);
                        WorkflowDataModelView = new System.Windows.Data.ListCollectionView(_dataModel.WorkflowDataModels);
                        TaskDataModelView = new System.Windows.Data.ListCollectionView(_dataModel.TaskDataModels);

                        // This must follow the three view assignments, because AddSortDescriptions
                        // writes into the view fields that those setters have just replaced. It
                        // copies the grid columns' current sort state into the new views.
                        AddSortDescriptions();

                        // Stays true until the queued callback of DataSource_OnStatusInitialized
                        // sets it back to false.
                        IsBusy = true;

                        // Activation comes last, once the handlers, views and sort descriptions
                        // are in place for the data it delivers.
                        _dataModel.Activate();
                    }
                }
            }
        }

        /// <summary>
        /// DeleteSubmission command.
        /// </summary>
        public DeleteSubmissionCommandImpl DeleteSubmissionCommand { get; set; }

        /// <summary>
        /// ExpandAllItems command.
        /// </summary>
        public ExpandAllItemsCommandImpl ExpandAllItemsCommand { get; set; }

        /// <summary>
        /// Gets/sets the filter text.
        /// </summary>
        public string FilterText
        {
            get { return _filterText; }
            set
            {
                // Every change to the text queues a full SetFilters pass. The handlers lower-case
                // both sides, so "ABC" and "abc" select the same items.
                if (_filterText != value)
                {
                    _filterText = value;
                    SendPropertyChanged("FilterText");
                    // The task and workflow views use the text; the submission view is refreshed
                    // as well but keeps its rows regardless of the text.
                    SetFilters();
                }
            }
        }

        /// <summary>
        /// Gets/sets whether the view is busy waiting for the status to be initialized.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // Only a real change raises the notification, so repeated assignments of the same
                // value do not redraw the busy indicator.
                if (value != _isBusy)
                {
                    _isBusy = value;
                    SendPropertyChanged("IsBusy");
                }
            }
        }

        /// <summary>
        /// PauseJob command.
        /// </summary>
        public PauseJobCommandImpl PauseJobCommand { get; set; }

        /// <summary>
        /// PauseSubmission command.
        /// </summary>
        public PauseSubmissionCommandImpl PauseSubmissionCommand { get; set; }

        /// <summary>
        /// PauseTask command.
        /// </summary>
        public PauseTaskCommandImpl PauseTaskCommand { get; set; }

        /// <summary>
        /// RecallSubmission command.
        /// </summary>
        public RecallSubmissionCommandImpl RecallSubmissionCommand { get; set; }

        /// <summary>
        /// RequeueJob command.
        /// </summary>
        public RequeueJobCommandImpl RequeueJobCommand { get; set; }

        /// <summary>
        /// RequeueSubmission command.
        /// </summary>
        public RequeueSubmissionCommandImpl RequeueSubmissionCommand { get; set; }

        /// <summary>
        /// RequeueTask command.
        /// </summary>
        public RequeueTaskCommandImpl RequeueTaskCommand { get; set; }

        /// <summary>
        /// ResumeJob command.
        /// </summary>
        public ResumeJobCommandImpl ResumeJobCommand { get; set; }

        /// <summary>
        /// ResumeMonitor command.
        /// </summary>
        public ResumeMonitorCommandImpl ResumeMonitorCommand { get; set; }

        /// <summary>
        /// ResumeSubmission command.
        /// </summary>
        public ResumeSubmissionCommandImpl ResumeSubmissionCommand { get; set; }

        /// <summary>
        /// ResumeTask command.
        /// </summary>
        public ResumeTaskCommandImpl ResumeTaskCommand { get; set; }

        /// <summary>
        /// Gets the selected submission.
        /// </summary>
        public Obratia.Ico.DataModel.SubmissionDataModel SelectedSubmission
        {
            get
            {
                // Without a model there is nothing to select. The recall and requeue-submission
                // queries then get null and stay disabled.
                if (DataModel == null)
                {
                    return null;
                }

                Obratia.Ico.DataModel.SubmissionDataModel selectedSubmission = null;
                lock (SubmissionListLock)
                {
                    // Searches the underlying collection in its current order, not the filtered
                    // view, and returns the first flagged item. With several selections, only the
                    // one nearest the top of the collection is reported.
                    selectedSubmission = DataModel.SubmissionDataModels.Where((submission) => submission.IsSelected).FirstOrDefault();
                }
                return selectedSubmission;
            }
        }

        /// <summary>
        /// ShowMonitorLogWindow command.
        /// </summary>
        public ShowMonitorLogWindowCommandImpl ShowMonitorLogWindowCommand { get; set; }

        /// <summary>
        /// Gets whether a workflow item is currently being moved to keep the sorting up to date.
        /// </summary>
        public bool SortingWorkflowDataModelViewItem
        {
            // True only while a queued workflow move holds WorkflowListLock, so code reacting
            // synchronously to that Move notification sees it set.
            get { return _sortingWorkflowDataModelViewItem; }
        }

        /// <summary>
        /// Gets/sets whether the workflow view is kept sorted when workflow properties change.
        /// </summary>
        public bool SortWorkflowDataModelview
        {
            get { return _sortWorkflowDataModelView; }
            set
            {
                // Changing it does not reorder anything by itself; it only decides whether later
                // workflow property changes queue moves.
                if (_sortWorkflowDataModelView != value)
                {
                    _sortWorkflowDataModelView = value;
                    SendPropertyChanged("SortWorkflowDataModelview");
                }
            }
        }

        /// <summary>
        /// StopJob command.
        /// </summary>
        public StopJobCommandImpl StopJobCommand { get; set; }

        /// <summary>
        /// StopMonitor command.
        /// </summary>
        public StopMonitorCommandImpl StopMonitorCommand { get; set; }

        /// <summary>
        /// StopSubmission command.
        /// </summary>
        public StopSubmissionCommandImpl StopSubmissionCommand { get; set; }

        /// <summary>
        /// StopTask command.
        /// </summary>
        public StopTaskCommandImpl StopTaskCommand { get; set; }

        /// <summary>
        /// Gets/sets the collection view of the submissions.
        /// </summary>
        public ListCollectionView SubmissionDataModelView
        {
            get { return _submissionDataModelView; }
            set
            {
                if (_submissionDataModelView != value)
                {
                    _submissionDataModelView = value;
                    SendPropertyChanged("SubmissionDataModelView");
                    // A new ListCollectionView starts without a filter, so SetFilters has to
                    // attach the submission handler to it again.
                    SetFilters();
                }
            }
        }

        /// <summary>
        /// Gets/sets the collection view of the tasks.
        /// </summary>
        public ListCollectionView TaskDataModelView
        {
            get { return _taskDataModelView; }
            set
            {
                if (_taskDataModelView != value)
                {
                    _taskDataModelView = value;
                    SendPropertyChanged("TaskDataModelView");

                    // Only the task filter is reapplied here. It is queued at Background priority,
                    // with the data source's IsPaused flag held true around the reassignment, as
                    // SetFilters does.
                    _view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(
                        () =>
                        {
                            DataModel.DataSource.IsPaused = true;
                            SetTaskDataModelFilter();
                            DataModel.DataSource.IsPaused = false;
                        }
                        ));
                }
            }
        }

        /// <summary>
        /// Set from outside this class once the tree list has loaded. CanExpandAndCollpaseItems
        /// reads it before it touches the tree's Items.
        /// </summary>
        public bool TreeListViewLoaded { get; set; }

        /// <summary>
        /// Gets/sets the collection view of the workflows.
        /// </summary>
        public ListCollectionView WorkflowDataModelView
        {
            get { return _workflowDataModelView; }
            set
            {
                if (_workflowDataModelView != value)
                {
                    _workflowDataModelView = value;
                    SendPropertyChanged("WorkflowDataModelView");
                    // Like the submission view, a replaced workflow view needs the workflow filter
                    // attached again before it hides anything.
                    SetFilters();
                }
            }
        }

        #endregion

        #region public functions

        /// <summary>
        /// Explicit object destruction.
        /// </summary>
        public void Dispose()
        {
            // Clearing DataModel runs the setter's tear-down: the model is deactivated, and the
            // three collection subscriptions and the status-initialized subscription are removed.
            // The collection views keep their last contents.
            DataModel = null;
        }

        /// <summary>
        /// Job filter item in form of: TaskDataModel.
        /// Returns true if item passes filter.
        /// </summary>
        /// <param name="item">Job filter item. Must be TaskDataModel.</param>
        /// <returns>Boolean result. True if object passes filter, otherwise - false.</returns>
        public bool JobFilterHandler(object item)
        {
            // The checks run in a fixed order, and the first one that fails rejects the task. A
            // task passes only when all five criteria hold.
            var job = item as TaskDataModel;

            try
            {
                // Submission type: Unknown means any type; otherwise the submission above the
                // task's workflow must have the chosen SubType. Example: Monitor chosen and a task
                // under a File submission gives false.
                if (CurrentSubmissionFilter != null &&
                    CurrentSubmissionFilter.Value != null &&
                    ((SubmissionDataModel.SubmissionType)CurrentSubmissionFilter.Value) != SubmissionDataModel.SubmissionType.UnknownSourceSubmission &&
                    ((SubmissionDataModel.SubmissionType)CurrentSubmissionFilter.Value) != job.WorkflowDataModel.Submission.SubType)
                {
                    return false;
                }

                // Example: Running chosen and the owning workflow's progress object is a
                // ProgressObjectPending: the task is hidden even if the task itself is running.
                if (CurrentWorkflowStatusFilter != null &&
                    CurrentWorkflowStatusFilter.Value != null &&
                    job.WorkflowDataModel.ProgressObject.GetType() != CurrentWorkflowStatusFilter.Value)
                {
                    return false;
                }

                // Job status compares the task's own progress object type with the chosen type.
                if (CurrentJobStatusFilter != null && 
                    CurrentJobStatusFilter.Value != null && 
                    job.ProgressObject.GetType() != CurrentJobStatusFilter.Value)
                {
                    return false;
                }

                // The client test is a substring match on SubmitterClient. A Value that is empty
                // or not a string turns into no restriction through the as-cast and the
                // IsNullOrEmpty check.
                if (CurrentClientFilter != null && 
                    !string.IsNullOrEmpty(CurrentClientFilter.Value as string) && 
                    !job.SubmitterClient.Contains(CurrentClientFilter.Value as string))
                {
                    return false;
                }

                // Both sides are lower-cased with the current culture before the substring test on
                // the task's InputFile. Example: text "Clip" matches an input file named
                // "MyClip.mov".
                if (!string.IsNullOrEmpty(FilterText) && !job.InputFile.ToLower().Contains(FilterText.ToLower()))
                {
                    return false;
                }
            }
            catch
            {
                // Any exception while reading the task or its parents, for instance a null
                // WorkflowDataModel, rejects the item rather than aborting the view refresh.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Workflow filter item in form of: WorkflowDataModel.
        /// Returns true if item passes filter.
        /// </summary>
        /// <param name="item">Workflow filter item. Must be WorkflowDataModel.</param>
        /// <returns>Boolean result. True if object passes filter, otherwise - false.</returns>
        public bool RunningWorkflowFilterHandler(object item)
        {
            var workflow = item as WorkflowDataModel;

            try
            {
                // Only workflows under a selected submission pass. The workflow view therefore
                // shows the children of the submissions picked in the submission grid.
                if (!workflow.Submission.IsSelected)
                {
                    return false;
                }

                // Same submission type rule as for tasks, read from the workflow's own Submission.
                if (CurrentSubmissionFilter != null &&
                    CurrentSubmissionFilter.Value != null &&
                    ((SubmissionDataModel.SubmissionType)CurrentSubmissionFilter.Value) != SubmissionDataModel.SubmissionType.UnknownSourceSubmission &&
                    ((SubmissionDataModel.SubmissionType)CurrentSubmissionFilter.Value) != workflow.Submission.SubType)
                {
                    return false;
                }

                // For workflows, the status choice is matched against the parent submission's
                // progress object, not the workflow's own.
                if (CurrentWorkflowStatusFilter != null &&
                    CurrentWorkflowStatusFilter.Value != null &&
                    workflow.Submission.ProgressObject.GetType() != CurrentWorkflowStatusFilter.Value)
                {
                    return false;
                }

                // Same substring client test as the task filter, on the workflow's
                // SubmitterClient.
                if (CurrentClientFilter != null && 
                    !string.IsNullOrEmpty(CurrentClientFilter.Value as string) && 
                    !workflow.SubmitterClient.Contains(CurrentClientFilter.Value as string))
                {
                    return false;
                }

                // The free text is matched against the workflow's TargetFile, lower-cased on both
                // sides.
                if (!string.IsNullOrEmpty(FilterText) && 
                    !workflow.TargetFile.ToLower().Contains(FilterText.ToLower()))
                {
                    return false;
                }

                // The job status choice keeps a workflow when at least one child task has exactly
                // that progress type. Example: Failed chosen with children Running and Failed sets
                // found; children Running and Succeeded reject the workflow.
                if (CurrentJobStatusFilter != null && 
                    CurrentJobStatusFilter.Value != null)
                {
                    bool found = false;
                    foreach (TaskDataModel task in workflow.Children)
                    {
                        if (task.ProgressObject.GetType() == CurrentJobStatusFilter.Value)
                        {
                            found = true;
                            break;
                        }
                    }

                    if( !found )
                    {
                        return false;
                    }
                }

            }
            catch
            {
                // Exceptions raised while reading the workflow, its submission or its children
                // reject the workflow instead of breaking the refresh.
                return false;
            }

            return true;            
        }

        /// <summary>
        /// Sets the filters
        /// </summary>
        public void SetFilters()
        {
            // Queued at Background priority, so the work runs on the UI thread after
            // higher-priority dispatcher work. Callers on any thread may use it, and several calls
            // in a row simply queue several passes.
            _view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(
                () =>
                {
                    // The data source is paused and the wait cursor is shown around the three
                    // reassignments. The order is tasks, workflows, then submissions, so
                    // deselections made by the submission filter in this pass reach the workflow
                    // filter only on its next run.
                    DataModel.DataSource.IsPaused = true;
                    MainApplicationWindowViewModel.Instance.ShowWaitCursor();
                    SetTaskDataModelFilter();
                    SetRunningWorkflowsFilter();
                    SetSubmissionTypeFilter();
                    MainApplicationWindowViewModel.Instance.RestoreCursor();
                    DataModel.DataSource.IsPaused = false;
                }
                ));
        }

        /// <summary>
        /// Sets the running workflows filter
        /// </summary>
        public void SetRunningWorkflowsFilter()
        {
            // Assigning Filter refreshes the view, so this line both installs the handler and
            // tests every workflow against it again.
            WorkflowDataModelView.Filter = RunningWorkflowFilterHandler;
        }

        /// <summary>
        /// Sets the submission type filter
        /// </summary>
        public void SetSubmissionTypeFilter()
        {
            // The submission handler can also deselect rows during this refresh, as a side effect
            // of hiding them.
            SubmissionDataModelView.Filter = SubmissionTypeFilterHandler;
        }

        /// <summary>
        /// Sets the task data model filter
        /// </summary>
        public void SetTaskDataModelFilter()
        {
            // Refreshes the task view against JobFilterHandler.
            TaskDataModelView.Filter = JobFilterHandler;
        }

        /// <summary>
        /// Show Message window.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Routed event arguments.</param>
        public void ShowMessageWindowOnExecute(Object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter is expected to be a Binding; any other kind of parameter does nothing.
            Binding binding = e.Parameter as Binding;
            if (binding != null)
            {                
                var dataModel = binding.Source as SubmissionDataModel;
                // A submission with a monitor log opens that log. Anything else, including a
                // submission without a log, goes to the shared generic text window, which receives
                // the binding itself.
                if( dataModel != null && dataModel.MonitorLog != null )
                {
                    dataModel.ShowMonitorLog();
                }
                else
                {
                    GenericTextWindow.Instance.ShowWindow(string.Empty, binding);
                }
            }
        }

        /// <summary>
        /// Show Message window always enabled.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Routed event arguments.</param>
        public void ShowMessageWindowOnQueryEnabled(Object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled, and marked handled so the query goes no further along the route.
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Submission filter item in form of: SubmissionDataModel.
        /// Returns true if item passes filter.
        /// </summary>
        /// <param name="item">Submission filter item. Must be SubmissionDataModel.</param>
        /// <returns>Boolean result. True if object passes filter, otherwise - false.</returns>
        public bool SubmissionTypeFilterHandler(object item)
        {
            SubmissionDataModel submission = item as SubmissionDataModel;

            // Items that are not submissions are rejected before any filter is consulted.
            if (submission == null)
            {
                return false;
            }

            // The type test decides the starting value; Unknown keeps every type. Each later check
            // starts with keepSubmission, so once it is false the remaining tests are skipped.
            // Example: Manual chosen and a Monitor submission gives false immediately.
            bool keepSubmission = (((SubmissionDataModel.SubmissionType)CurrentSubmissionFilter.Value) == SubmissionDataModel.SubmissionType.UnknownSourceSubmission || 
                (((SubmissionDataModel.SubmissionType)CurrentSubmissionFilter.Value) == submission.SubType));

            if (keepSubmission && 
                CurrentWorkflowStatusFilter != null && 
                CurrentWorkflowStatusFilter.Value != null && 
                submission.ProgressObject.GetType() != CurrentWorkflowStatusFilter.Value)
            {
                // A status mismatch normally hides the submission, with one exception. When
                // Running is chosen, a submission whose own progress is not running but which
                // HasRunningChildren stays visible. Example: progress Pending with one running
                // workflow and the Running filter chosen: kept.
                if (CurrentWorkflowStatusFilter.Value == typeof(ProgressObjectRunning) &&
                    submission.HasRunningChildren)
                {
                    keepSubmission = true;
                }
                else
                {
                    keepSubmission = false;
                }
            }

            // Same substring client test as the other handlers, applied to the submission's
            // SubmitterClient.
            if (keepSubmission &&
                CurrentClientFilter != null &&
                !string.IsNullOrEmpty(CurrentClientFilter.Value as string) &&
                !submission.SubmitterClient.Contains(CurrentClientFilter.Value as string))
            {
                keepSubmission = false;
            }

            // Hidden submissions are also deselected and taken out of the grid's selection.
            // SelectedSubmission, the submission commands and the workflow filter then no longer
            // act on rows the user cannot see.
            if (!keepSubmission && submission.IsSelected)
            {
                submission.IsSelected = false;
                _view.SubmissionDataModelGridView.SelectedItems.Remove(submission);
            }

            return keepSubmission;
        }

        #endregion

        #region private functions

        /// <summary>
        /// Translates one grid column's sort state into a SortDescription on the column's
        /// SortMemberPath. An unsorted column adds nothing, so the order of the calls fixes which
        /// sorted column ends up first.
        /// </summary>
        private void AddSortDescription(System.Windows.Data.ListCollectionView view, Telerik.Windows.Controls.GridViewColumn column)
        {
            // Example: Submitted ascending and Priority descending give two descriptions in that
            // order. The property-changed move handlers follow only the first of them.
            switch (column.SortingState)
            {
                case Telerik.Windows.Controls.SortingState.None:
                    break;

                case Telerik.Windows.Controls.SortingState.Ascending:
                    view.SortDescriptions.Add(new SortDescription(column.SortMemberPath, ListSortDirection.Ascending));
                    break;

                case Telerik.Windows.Controls.SortingState.Descending:
                    view.SortDescriptions.Add(new SortDescription(column.SortMemberPath, ListSortDirection.Descending));
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the sort descriptions of all three views from the grid columns. It writes the
        /// fields directly, so no view setter runs and no SetFilters pass is queued.
        /// </summary>
        private void AddSortDescriptions()
        {
            // Add sort description for each grid view column
            _submissionDataModelView.SortDescriptions.Clear();
            // The order of these calls decides which sorted column becomes SortDescriptions[0],
            // the only one the submission move handler follows.
            AddSortDescription(_submissionDataModelView, _view.SubmissionDataModelWorkflowGridViewColumn);
            AddSortDescription(_submissionDataModelView, _view.SubmissionDataModelSubmittedGridViewColumn);
            AddSortDescription(_submissionDataModelView, _view.SubmissionDataModelProgressGridViewColumn);
            AddSortDescription(_submissionDataModelView, _view.SubmissionDataModelPriorityGridViewColumn);

            // TestRowExpansion is switched off around the collapse and restored afterwards. The
            // tree is collapsed every time the sort descriptions are rebuilt.
            _view.TestRowExpansion = false;
            _view.WorkflowDataModelTreeListView.CollapseAllHierarchyItems();
            _view.TestRowExpansion = true;

            // With the tree collapsed, workflow rows may be moved again, so the gate that
            // ExpandAllItems cleared is reopened.
            _sortWorkflowDataModelView = true;
            _workflowDataModelView.SortDescriptions.Clear();
            AddSortDescription(_workflowDataModelView, _view.WorkflowDataModelJobGridViewColumn);
            AddSortDescription(_workflowDataModelView, _view.WorkflowDataModelTaskNameGridViewColumn);
            AddSortDescription(_workflowDataModelView, _view.WorkflowDataModelProgressGridViewColumn);
            AddSortDescription(_workflowDataModelView, _view.WorkflowDataModelCurrentTimeGridViewColumn);
            AddSortDescription(_workflowDataModelView, _view.WorkflowDataModelMediaDurationGridViewColumn);
            AddSortDescription(_workflowDataModelView, _view.WorkflowDataModelPassGridViewColumn);
            AddSortDescription(_workflowDataModelView, _view.WorkflowDataModelStartTimeGridViewColumn);
            AddSortDescription(_workflowDataModelView, _view.WorkflowDataModelEndTimeGridViewColumn);
            AddSortDescription(_workflowDataModelView, _view.WorkflowDataModelAttemptGridViewColumn);
            AddSortDescription(_workflowDataModelView, _view.WorkflowDataModelMachineGridViewColumn);
            AddSortDescription(_workflowDataModelView, _view.WorkflowDataModelSubmitterGridViewColumn);
            AddSortDescription(_workflowDataModelView, _view.WorkflowDataModelPriorityGridViewColumn);

            // The task view follows the task grid's columns in the same way; its first sorted
            // column drives TaskDataModels_PropertyChanged.
            _taskDataModelView.SortDescriptions.Clear();
            AddSortDescription(_taskDataModelView, _view.TaskDataModelWorkflowNameGridViewColumn);
            AddSortDescription(_taskDataModelView, _view.TaskDataModelFileNameGridViewColumn);
            AddSortDescription(_taskDataModelView, _view.TaskDataModelTaskTypeGridViewColumn);
            AddSortDescription(_taskDataModelView, _view.TaskDataModelTaskNameGridViewColumn);
            AddSortDescription(_taskDataModelView, _view.TaskDataModelProgressGridViewColumn);
            AddSortDescription(_taskDataModelView, _view.TaskDataModelCurrentTimeGridViewColumn);
            AddSortDescription(_taskDataModelView, _view.TaskDataModelMediaDurationGridViewColumn);
            AddSortDescription(_taskDataModelView, _view.TaskDataModelPassGridViewColumn);
            AddSortDescription(_taskDataModelView, _view.TaskDataModelStartTimeGridViewColumn);
            AddSortDescription(_taskDataModelView, _view.TaskDataModelEndTimeGridViewColumn);
            AddSortDescription(_taskDataModelView, _view.TaskDataModelAttemptGridViewColumn);
            AddSortDescription(_taskDataModelView, _view.TaskDataModelMachineGridViewColumn);
            AddSortDescription(_taskDataModelView, _view.TaskDataModelSubmitterGridViewColumn);
            AddSortDescription(_taskDataModelView, _view.TaskDataModelPriorityGridViewColumn);
        }

        private void DataSource_OnStatusInitialized()
        {
            // Queued at ApplicationIdle, which is below Background, so filter passes and item
            // moves already queued run first. The busy flag is then cleared and sorting is rebuilt
            // from the columns.
            _view.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(
                () =>
                {
                    IsBusy = false;

                    AddSortDescriptions();

                    // Enumerates the filtered view, not the collection, so submissions hidden by
                    // the current filters do not get UpdateAfterInitialization here.
                    foreach (SubmissionDataModel submissionDataModel in SubmissionDataModelView)
                    {
                        submissionDataModel.UpdateAfterInitialization();
                    }
                }
                ));
        }

        /// <summary>
        /// True as soon as one child task is not completed. A workflow without tasks gives false,
        /// which leaves the stop actions disabled for it.
        /// </summary>
        private static bool IsAnyTaskNotCompleted(WorkflowDataModel wdm)
        {
            foreach (TaskDataModel tdm in wdm.Children)
            {
                if (!tdm.IsCompleted)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when any child task passes IsTaskRequeueable; a workflow without tasks gives false.
        /// </summary>
        private static bool IsWorkflowRequeable(WorkflowDataModel wdm)
        {
            foreach (TaskDataModel tdm in wdm.Children)
            {
                if (IsTaskRequeueable(tdm))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsTaskRequeueable(TaskDataModel tdm)
        {
            // Requeueable statuses are Cancelled, Running, Failed and InvalidPreReqs, and the fail
            // reason must differ from the exact text used for removed workflows. Example: Failed
            // with any other reason qualifies, while any other status does not.
            return (((tdm.JobStatus == TaskStatus.Cancelled) ||
                (tdm.JobStatus == TaskStatus.Running) ||
                (tdm.JobStatus == TaskStatus.Failed) ||
                (tdm.JobStatus == TaskStatus.InvalidPreReqs))
                && (!tdm.FailReason.Equals("Workflow was removed")));
        }

        /// <summary>
        /// Also put back the corresponding transfer back to work
        /// </summary>
        /// <param name="tdm"></param>
        private static void RequeueTransfer(TaskDataModel tdm)
        {
            // Pairs an encode task with its transfer through the suffix of their job IDs that
            // starts at the first "#", then requeues that transfer on the same workflow. The
            // captured value keeps the "#" itself.
            WorkflowDataModel wdm = tdm.WorkflowDataModel;

            // Workflow id prepended with X
            // Encode id prepened with E
            // Transfer id prepened with T
            Regex reg = new Regex(@"#(.*)$");

            // Get the unique id for this workflow segment
            string xfrId = reg.Match(tdm.JobID).Value;

            // Only the first Transfer sibling whose job ID contains the captured suffix is
            // requeued, then the loop stops. Example: encode "w1#seg2" with transfers "w1#seg1"
            // and "w1#seg2" yields the second one.
            foreach (TaskDataModel e in wdm.Children)
            {
                if (e.TaskType.Equals("Transfer"))
                {
                    // Is this the corresponding transfer for this encode?
                    if (e.JobID.Contains(xfrId))
                    {
                        Properties trans = new Properties();
                        trans.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                        trans.set("workflow-id", wdm.ID);
                        trans.set("wtid", e.JobID);
                        // Sent synchronously with the cluster's target node info and no extra
                        // timeout, so the caller waits for the reply; the reply is not examined.
                        ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.requeue", trans);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps a PropertyChanged subscription on each submission added to the collection and
        /// drops it on removal. Only Add and Remove are handled; other actions change no
        /// subscriptions.
        /// </summary>
        private void SubmissionDataModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var collection = sender as ObservableCollection<SubmissionDataModel>;

            // A sender of another type is ignored.
            if (collection != null)
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (SubmissionDataModel submissionDataModel in e.NewItems)
                    {
                        submissionDataModel.PropertyChanged += SubmissionDataModels_PropertyChanged;
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (SubmissionDataModel submissionDataModel in e.OldItems)
                    {
                        submissionDataModel.PropertyChanged -= SubmissionDataModels_PropertyChanged;
                    }
                }
            }
        }
        
        /// <summary>
        /// Occurs when a submission data model has a property changed.
        /// This method will move the submission data model up an down the collection of submissions to keep the sorting up to date.
        /// </summary>
        private void SubmissionDataModels_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to the property named by the first sort description matters. Changes
            // to other properties, or a view without sort descriptions, leave the order alone.
            if (_submissionDataModelView != null && _submissionDataModelView.SortDescriptions.Count > 0)
            {
                SortDescription sortDescription = _submissionDataModelView.SortDescriptions[0];
                if (sortDescription.PropertyName == e.PropertyName)
                {
                    // The scan runs under the static list lock, but the move is queued to the
                    // dispatcher with the item and the neighbour it goes next to. The queued
                    // lambda takes the same lock again and finds both where they stand then, so
                    // inserts, removals or moves in between do not misplace it.
                    lock (SubmissionListLock)
                    {
                        SubmissionDataModel submissionDataModel = sender as SubmissionDataModel;
                        if (submissionDataModel != null)
                        {
                            // The property is read by reflection on the item's runtime type, and
                            // its value is cast to IComparable for the comparisons below.
                            PropertyInfo propertyInfo = submissionDataModel.GetType().GetProperty(e.PropertyName);

                            // An item that is no longer in the collection is ignored.
                            int srcIndex = _dataModel.SubmissionDataModels.IndexOf(submissionDataModel);
                            if (srcIndex >= 0)
                            {
                                IComparable value = propertyInfo.GetValue(submissionDataModel, null) as IComparable;

                                // Descending order: first scan from the top down to the item for
                                // the first entry with a smaller value and queue a move just
                                // before it. If none is found, scan downward from the next entry.
                                // Example: values 9,7,5,3 with the 3 becoming 8 stops at 7 and
                                // gives 9,8,7,5.
                                if (sortDescription.Direction == ListSortDirection.Descending)
                                {
                                    for (int destIndex = 0; destIndex < srcIndex; destIndex++)
                                    {
                                        if (value.CompareTo(propertyInfo.GetValue(_dataModel.SubmissionDataModels[destIndex], null)) > 0)
                                        {
                                            var neighbour = _dataModel.SubmissionDataModels[destIndex];
                                            _view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(
                                                () =>
                                                {
                                                    lock (SubmissionListLock)
                                                    {
                                                        MoveNextTo(_dataModel.SubmissionDataModels, submissionDataModel, neighbour, false);
                                                    }
                                                }
                                                ));
                                            // Each branch queues at most one move and returns,
                                            // which also releases the lock.
                                            return;
                                        }
                                    }

                                    // When the item is already in the right place, the first
                                    // smaller entry below it is its direct neighbour, and the
                                    // queued move puts it back at the same index.
                                    for (int destIndex = srcIndex + 1; destIndex < _dataModel.SubmissionDataModels.Count; destIndex++)
                                    {
                                        if (value.CompareTo(propertyInfo.GetValue(_dataModel.SubmissionDataModels[destIndex], null)) > 0)
                                        {
                                            var neighbour = _dataModel.SubmissionDataModels[destIndex];
                                            _view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(
                                                () =>
                                                {
                                                    lock (SubmissionListLock)
                                                    {
                                                        MoveNextTo(_dataModel.SubmissionDataModels, submissionDataModel, neighbour, false);
                                                    }
                                                }
                                                ));
                                            return;
                                        }
                                    }
                                }
                                else if (sortDescription.Direction == ListSortDirection.Ascending)
                                {
                                    // Ascending order: scan from the bottom up to the item for the
                                    // last entry with a smaller value and queue a move just after
                                    // it; if none is found, scan upward from the item. Example:
                                    // 1,3,5,7 with the 1 becoming 6 stops at 5 and gives 3,5,6,7.
                                    for (int destIndex = _dataModel.SubmissionDataModels.Count - 1; destIndex > srcIndex; destIndex--)
                                    {
                                        if (value.CompareTo(propertyInfo.GetValue(_dataModel.SubmissionDataModels[destIndex], null)) > 0)
                                        {
                                            var neighbour = _dataModel.SubmissionDataModels[destIndex];
                                            _view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(
                                                () =>
                                                {
                                                    lock (SubmissionListLock)
                                                    {
                                                        MoveNextTo(_dataModel.SubmissionDataModels, submissionDataModel, neighbour, true);
                                                    }
                                                }
                                                ));
                                            return;
                                        }
                                    }

                                    // Example for this upward scan: 2,4,6,8 with the 8 becoming 5
                                    // finds nothing below, skips 6 and stops at 4, so the list
                                    // becomes 2,4,5,6.
                                    for (int destIndex = srcIndex - 1; destIndex >= 0; destIndex--)
                                    {
                                        if (value.CompareTo(propertyInfo.GetValue(_dataModel.SubmissionDataModels[destIndex], null)) > 0)
                                        {
                                            var neighbour = _dataModel.SubmissionDataModels[destIndex];
                                            _view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(
                                                () =>
                                                {
                                                    lock (SubmissionListLock)
                                                    {
                                                        MoveNextTo(_dataModel.SubmissionDataModels, submissionDataModel, neighbour, true);
                                                    }
                                                }
                                                ));
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves item just before or just after neighbour, both found where they stand when the
        /// queued move runs. Nothing moves when either has left the list by then.
        /// </summary>
        private static void MoveNextTo<T>(ObservableCollection<T> list, T item, T neighbour, bool after)
        {
            int srcIndex = list.IndexOf(item);
            int destIndex = list.IndexOf(neighbour);
            if (srcIndex < 0 || destIndex < 0)
            {
                return;
            }
            // Once the item is taken out, a neighbour below it stands one place higher.
            if (destIndex > srcIndex)
            {
                destIndex--;
            }
            // Example: in A,B,C,D, moving A next to C gives destIndex 1 after the adjustment.
            // Placing it before C yields B,A,C,D, and placing it after C yields B,C,A,D.
            list.Move(srcIndex, after ? destIndex + 1 : destIndex);
        }

        /// <summary>
        /// Same subscription bookkeeping as for submissions. Here the sender is taken as
        /// Collection&lt;TaskDataModel&gt;, which an ObservableCollection of tasks also satisfies.
        /// </summary>
        private void TaskDataModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var collection = sender as Collection<TaskDataModel>;

            if (collection != null)
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (TaskDataModel taskDataModel in e.NewItems)
                    {
                        taskDataModel.PropertyChanged += TaskDataModels_PropertyChanged;
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (TaskDataModel taskDataModel in e.OldItems)
                    {
                        taskDataModel.PropertyChanged -= TaskDataModels_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when a task data model has a property changed.
        /// This method will move the task data model up an down the collection of tasks to keep the sorting up to date.
        /// </summary>
        private void TaskDataModels_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Same placement rules as the submission handler, applied under TaskListLock to the
            // task collection and the task view's first sort description.
            if (_taskDataModelView != null && _taskDataModelView.SortDescriptions.Count > 0)
            {
                SortDescription sortDescription = _taskDataModelView.SortDescriptions[0];
                if (sortDescription.PropertyName == e.PropertyName)
                {
                    lock (TaskListLock)
                    {
                        TaskDataModel taskDataModel = sender as TaskDataModel;
                        if (taskDataModel != null)
                        {
                            PropertyInfo propertyInfo = taskDataModel.GetType().GetProperty(e.PropertyName);

                            // A task removed before this handler ran has index -1 and queues
                            // nothing.
                            int srcIndex = _dataModel.TaskDataModels.IndexOf(taskDataModel);
                            if (srcIndex >= 0)
                            {
                                IComparable value = propertyInfo.GetValue(taskDataModel, null) as IComparable;

                                // Example, descending: values 4,3,2 with the 2 becoming 5: the
                                // scan from the top stops at 4, and the queued move makes the list
                                // 5,4,3.
                                if (sortDescription.Direction == ListSortDirection.Descending)
                                {
                                    for (int destIndex = 0; destIndex < srcIndex; destIndex++)
                                    {
                                        if (value.CompareTo(propertyInfo.GetValue(_dataModel.TaskDataModels[destIndex], null)) > 0)
                                        {
                                            var neighbour = _dataModel.TaskDataModels[destIndex];
                                            _view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(
                                                () =>
                                                {
                                                    lock (TaskListLock)
                                                    {
                                                        MoveNextTo(_dataModel.TaskDataModels, taskDataModel, neighbour, false);
                                                    }
                                                }
                                                ));
                                            return;
                                        }
                                    }

                                    for (int destIndex = srcIndex + 1; destIndex < _dataModel.TaskDataModels.Count; destIndex++)
                                    {
                                        if (value.CompareTo(propertyInfo.GetValue(_dataModel.TaskDataModels[destIndex], null)) > 0)
                                        {
                                            var neighbour = _dataModel.TaskDataModels[destIndex];
                                            _view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(
                                                () =>
                                                {
                                                    lock (TaskListLock)
                                                    {
                                                        MoveNextTo(_dataModel.TaskDataModels, taskDataModel, neighbour, false);
                                                    }
                                                }
                                                ));
                                            return;
                                        }
                                    }
                                }
                                else if (sortDescription.Direction == ListSortDirection.Ascending)
                                {
                                    // Example, ascending: values 1,2,3 with the 1 becoming 4: the
                                    // scan from the bottom finds nothing smaller than 3 first? No,
                                    // 4 exceeds 3 at once, so the item goes after 3, giving 2,3,4.
                                    for (int destIndex = _dataModel.TaskDataModels.Count - 1; destIndex > srcIndex; destIndex--)
                                    {
                                        if (value.CompareTo(propertyInfo.GetValue(_dataModel.TaskDataModels[destIndex], null)) > 0)
                                        {
                                            var neighbour = _dataModel.TaskDataModels[destIndex];
                                            _view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(
                                                () =>
                                                {
                                                    lock (TaskListLock)
                                                    {
                                                        MoveNextTo(_dataModel.TaskDataModels, taskDataModel, neighbour, true);
                                                    }
                                                }
                                                ));
                                            return;
                                        }
                                    }

                                    for (int destIndex = srcIndex - 1; destIndex >= 0; destIndex--)
                                    {
                                        if (value.CompareTo(propertyInfo.GetValue(_dataModel.TaskDataModels[destIndex], null)) > 0)
                                        {
                                            var neighbour = _dataModel.TaskDataModels[destIndex];
                                            _view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(
                                                () =>
                                                {
                                                    lock (TaskListLock)
                                                    {
                                                        MoveNextTo(_dataModel.TaskDataModels, taskDataModel, neighbour, true);
                                                    }
                                                }
                                                ));
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes workflows as they are added and unsubscribes them as they are removed, just
        /// as the submission and task handlers do.
        /// </summary>
        private void WorkflowDataModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var collection = sender as ObservableCollection<WorkflowDataModel>;

            if (collection != null)
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (WorkflowDataModel workflowDataModel in e.NewItems)
                    {
                        workflowDataModel.PropertyChanged += WorkflowDataModels_PropertyChanged;
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (WorkflowDataModel workflowDataModel in e.OldItems)
                    {
                        workflowDataModel.PropertyChanged -= WorkflowDataModels_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when a workflow data model has a property changed.
        /// This method will move the workflow data model up an down the collection of workflows to keep the sorting up to date.
        /// </summary>
        private void WorkflowDataModels_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Three gates apply: moving must be enabled (it is off while the tree is expanded),
            // the view must exist, and it must have a first sort description.
            if ((_sortWorkflowDataModelView) && 
                (_workflowDataModelView != null) &&
                _workflowDataModelView.SortDescriptions.Count > 0)
            {
                SortDescription sortDescription = _workflowDataModelView.SortDescriptions[0];
                if (sortDescription.PropertyName == e.PropertyName)
                {
                    lock (WorkflowListLock)
                    {
                        WorkflowDataModel workflowDataModel = sender as WorkflowDataModel;
                        if (workflowDataModel != null)
                        {
                            // The same reflection read as for submissions, on the workflow's
                            // runtime type.
                            PropertyInfo propertyInfo = workflowDataModel.GetType().GetProperty(e.PropertyName);

                            int srcIndex = _dataModel.WorkflowDataModels.IndexOf(workflowDataModel);
                            if (srcIndex >= 0)
                            {
                                IComparable value = propertyInfo.GetValue(workflowDataModel, null) as IComparable;

                                if (sortDescription.Direction == ListSortDirection.Descending)
                                {
                                    for (int destIndex = 0; destIndex < srcIndex; destIndex++)
                                    {
                                        if (value.CompareTo(propertyInfo.GetValue(_dataModel.WorkflowDataModels[destIndex], null)) > 0)
                                        {
                                            var neighbour = _dataModel.WorkflowDataModels[destIndex];
                                            _view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(
                                                () =>
                                                {
                                                    // The flag is raised only for the duration of the
                                                    // locked move, so anything reacting synchronously to
                                                    // the resulting Move notification sees it set.
                                                    _sortingWorkflowDataModelViewItem = true;
                                                    lock (WorkflowListLock)
                                                    {
                                                        MoveNextTo(_dataModel.WorkflowDataModels, workflowDataModel, neighbour, false);
                                                    }
                                                    _sortingWorkflowDataModelViewItem = false;
                                                }
                                                ));
                                            return;
                                        }
                                    }

                                    for (int destIndex = srcIndex + 1; destIndex < _dataModel.WorkflowDataModels.Count; destIndex++)
                                    {
                                        if (value.CompareTo(propertyInfo.GetValue(_dataModel.WorkflowDataModels[destIndex], null)) > 0)
                                        {
                                            var neighbour = _dataModel.WorkflowDataModels[destIndex];
                                            _view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(
                                                () =>
                                                {
                                                    _sortingWorkflowDataModelViewItem = true;
                                                    lock (WorkflowListLock)
                                                    {
                                                        MoveNextTo(_dataModel.WorkflowDataModels, workflowDataModel, neighbour, false);
                                                    }
                                                    _sortingWorkflowDataModelViewItem = false;
                                                }
                                                ));
                                            return;
                                        }
                                    }
                                }
                                else if (sortDescription.Direction == ListSortDirection.Ascending)
                                {
                                    // Ascending placement for workflows follows the submission
                                    // handler: the last smaller entry below, otherwise the nearest
                                    // smaller one above.
                                    for (int destIndex = _dataModel.WorkflowDataModels.Count - 1; destIndex > srcIndex; destIndex--)
                                    {
                                        if (value.CompareTo(propertyInfo.GetValue(_dataModel.WorkflowDataModels[destIndex], null)) > 0)
                                        {
                                            var neighbour = _dataModel.WorkflowDataModels[destIndex];
                                            _view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(
                                                () =>
                                                {
                                                    _sortingWorkflowDataModelViewItem = true;
                                                    lock (WorkflowListLock)
                                                    {
                                                        MoveNextTo(_dataModel.WorkflowDataModels, workflowDataModel, neighbour, true);
                                                    }
                                                    _sortingWorkflowDataModelViewItem = false;
                                                }
                                                ));
                                            return;
                                        }
                                    }

                                    for (int destIndex = srcIndex - 1; destIndex >= 0; destIndex--)
                                    {
                                        if (value.CompareTo(propertyInfo.GetValue(_dataModel.WorkflowDataModels[destIndex], null)) > 0)
                                        {
                                            var neighbour = _dataModel.WorkflowDataModels[destIndex];
                                            _view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(
                                                () =>
                                                {
                                                    _sortingWorkflowDataModelViewItem = true;
                                                    lock (WorkflowListLock)
                                                    {
                                                        MoveNextTo(_dataModel.WorkflowDataModels, workflowDataModel, neighbour, true);
                                                    }
                                                    _sortingWorkflowDataModelViewItem = false;
                                                }
                                                ));
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Job status view model command.
        /// </summary>
        public abstract class JobStatusViewModelCommand : CommandModelBase
        {
            #region public vars

            /// <summary>
            /// Typed access to the view model handed to the base constructor. Being nested, the
            /// commands can reach the view model's private fields, such as _view, through this
            /// property.
            /// </summary>
            public JobStatusViewModel ViewModel
            {
                get
                {
                    return (JobStatusViewModel)_viewModel;
                }
            }

            #endregion

            #region public functions

            /// <summary>
            /// ViewModel later casts the base class's _viewModel back to this type.
            /// </summary>
            public JobStatusViewModelCommand(JobStatusViewModel newJobStatusViewModel)
                : base(newJobStatusViewModel)
            {
            }

            #endregion
        }


        /// <summary>
        /// CollapseAllItemsCommand implementation class.
        /// </summary>
        public class CollapseAllItemsCommandImpl : JobStatusViewModelCommand
        {
            #region public functions

            /// <summary>
            /// CollapseAllItemsCommand implementation constructor.
            /// </summary>
            /// <param name="newJobStatusViewModel">Parent ViewModel.</param>
            public CollapseAllItemsCommandImpl( JobStatusViewModel newJobStatusViewModel )
                : base(newJobStatusViewModel)
            {
            }

            /// Collapse All Items.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnExecute(Object sender, ExecutedRoutedEventArgs e)
            {
                // Queued at Normal priority. The enable test is repeated when the work runs,
                // because the tree may have changed since the query.
                ViewModel._view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                    () =>
                    {
                        if( ViewModel.CanExpandAndCollpaseItems )
                        {
                            // TestRowExpansion is off and the data source is paused for the bulk
                            // collapse, with the wait cursor shown. Afterwards workflow re-sorting
                            // is enabled again and TestRowExpansion is restored.
                            ViewModel._view.TestRowExpansion = false;
                            ViewModel.DataModel.DataSource.IsPaused = true;
                            MainApplicationWindowViewModel.Instance.ShowWaitCursor();
                            ViewModel._view.WorkflowDataModelTreeListView.CollapseAllHierarchyItems();
                            MainApplicationWindowViewModel.Instance.RestoreCursor();
                            ViewModel.DataModel.DataSource.IsPaused = false;
                            ViewModel._sortWorkflowDataModelView = true;
                            ViewModel._view.TestRowExpansion = true;
                        }
                    }
                    ));
            }

            /// <summary>
            /// Collapse All Children Items Command is enabled if the items can be collapsed.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnQueryEnabled(Object sender, CanExecuteRoutedEventArgs e)
            {
                // This handler only ever enables. When the tree cannot be collapsed, the event is
                // left unhandled, so other bindings on the route can still answer.
                if (ViewModel.CanExpandAndCollpaseItems)
                {
                    e.CanExecute = true;
                    e.Handled = true;
                }
            }

            #endregion
        }

        /// <summary>
        /// ContentChooserCommand implementation class.
        /// </summary>
        public class ContentChooserCommandImpl : JobStatusViewModelCommand
        {
            #region public functions

            /// <summary>
            /// ContentChooserCommand implementation constructor.
            /// </summary>
            /// <param name="newJobStatusViewModel">Parent ViewModel.</param>
            public ContentChooserCommandImpl(JobStatusViewModel newJobStatusViewModel)
                : base(newJobStatusViewModel)
            {
            }

            /// <summary>
            /// Nagivation to another page.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnExecute(Object sender, ExecutedRoutedEventArgs e)
            {
                // Navigation replaces the view's Fader content with the parameter; a parameter
                // that is not a UIElement sets null.
                ViewModel._view.Fader.CurrentContent = e.Parameter as UIElement;
            }

            /// <summary>
            /// Nagivation to another page always enabled.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnQueryEnabled(Object sender, CanExecuteRoutedEventArgs e)
            {
                // Always enabled and handled.
                e.CanExecute = true;
                e.Handled = true;
            }

            #endregion
        }

        /// <summary>
        /// DeleteSubmissionCommand implementation class.
        /// </summary>
        public class DeleteSubmissionCommandImpl : JobStatusViewModelCommand
        {
            #region public functions

            /// <summary>
            /// DeleteSubmissionCommand implementation constructor.
            /// </summary>
            /// <param name="newJobStatusViewModel">Parent ViewModel.</param>
            public DeleteSubmissionCommandImpl( JobStatusViewModel newJobStatusViewModel )
                : base(newJobStatusViewModel)
            {
            }

            /// <summary>
            /// Delete the selected submissions.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnExecute(Object sender, ExecutedRoutedEventArgs e)
            {
                // Collects the selected submissions from the filtered view and notes whether any
                // of them is a monitor. Hidden submissions were deselected by the filter, so they
                // cannot be included.
                bool monitorSelected = false;

                List<SubmissionDataModel> submissions = new List<SubmissionDataModel>();
                foreach (Obratia.Ico.DataModel.SubmissionDataModel submission in ViewModel.SubmissionDataModelView)
                {
                    if (submission.IsSelected)
                    {
                        submissions.Add(submission);

                        if (submission.SubType == SubmissionDataModel.SubmissionType.MonitorSourceSubmission)
                        {
                            monitorSelected = true;
                        }
                    }
                }
                                
                // A single monitor in the selection makes the monitor warning the one shown, even
                // for mixed selections. Each warning is skipped when its setting is off, and
                // declining the dialog ends the command before anything is sent.
                bool continueWithAction = true;
                if (monitorSelected)
                {
                    if (Settings.Default.warningWindow_DeleteMonitors == true)
                    {
                        WarningWindow warningWindow = new WarningWindow();
                        warningWindow.Owner = MainApplicationWindow.Instance;
                        warningWindow.WarningProperty = "warningWindow_DeleteMonitors";
                        warningWindow.WarningMessage = TranslationManager.Instance.GetStringResource("ReallyDeleteMonitors");
                        continueWithAction = warningWindow.ShowDialog().Value;
                    }
                }
                else
                {
                    if (Settings.Default.warningWindow_DeleteWorkflows == true)
                    {
                        WarningWindow warningWindow = new WarningWindow();
                        warningWindow.Owner = MainApplicationWindow.Instance;
                        warningWindow.WarningProperty = "warningWindow_DeleteWorkflows";
                        warningWindow.WarningMessage = TranslationManager.Instance.GetStringResource("ReallyDeleteWorkflows");
                        continueWithAction = warningWindow.ShowDialog().Value;
                    }
                }

                if (!continueWithAction)
                {
                    return;
                }

                // Change to a wait cursor.
                Cursor orgOverrideCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    // Only submissions the server accepted go into this list, and only those are
                    // removed from the UI below.
                    List<SubmissionDataModel> submissionsActuallyRemoved = new List<SubmissionDataModel>();

                    // when deleting monitors, the specific order here is important for several reasons:
                    //
                    //   cancel the jobs in progress, status update are sent from the monitor
                    //   if we stop the monitor first, the main queue will still contain the active jobs from the monitor
                    //   which will become stale and never removed from the system.
                    //
                    //   remove the workflows BEFORE we stop the monitor because in the case the jobs take a while to cancel
                    //   and the monitor happens to try to submit a new job the submission will fail because the monitor
                    //   cannot find the previous workflow.
                    //
                    //   stop the monitor when it is no longer submitting new jobs.
                    foreach (SubmissionDataModel dm in submissions)
                    {
                        // Step one, for a submission with running children and progress below 100:
                        // cancel all of its jobs by parent ID while the shared node timeout is
                        // raised.
                        if (dm.HasRunningChildren && dm.Progress < 100)
                        {
                            // The shared TargetNodeInfo timeout is saved, set to 600 * 1000 =
                            // 600000 ms for this call, and restored afterwards; if no timeout was
                            // present, the key is removed again. The same value is passed to the
                            // call itself.
                            long originalTimeout = 0;
                            if (ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.hasProperty("timeout"))
                            {
                                originalTimeout = ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.getInt("timeout", 15000);
                            }
                            ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.set("timeout", 600 * 1000); // 10 minutes
                            Properties reqcancel = new Properties();
                            reqcancel.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                            reqcancel.set("parent-id", dm.ID);
                            ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.cancel", reqcancel, 600 * 1000);
                            if (originalTimeout != 0)
                            {
                                ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.set("timeout", originalTimeout);
                            }
                            else
                            {
                                ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.remove("timeout");
                            }
                        }

                        // A monitor is removed on the server by its SourceID, again with the
                        // raised timeout.
                        if (dm.SubType == SubmissionDataModel.SubmissionType.MonitorSourceSubmission)
                        {
                            long originalTimeout = 0;
                            if (ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.hasProperty("timeout"))
                            {
                                originalTimeout = ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.getInt("timeout", 15000);
                            }
                            ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.set("timeout", 600 * 1000); // 10 minutes
                            Properties monitorremove = new Properties();
                            monitorremove.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                            monitorremove.set("id", dm.SourceID);
                            Properties reply = ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.monitor.remove", monitorremove, 600 * 1000);
                            if (originalTimeout != 0)
                            {
                                ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.set("timeout", originalTimeout);
                            }
                            else
                            {
                                ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.remove("timeout");
                            }

                            // if there was a problem removing the monitor we shouldn't remove things from the UI
                            // by faking their removal and having the server remove them, and we shouldn't remove
                            // them or their history which could result in the monitor and it's workflows coming
                            // back the next time we refresh the status
                            if (!reply.hasProperty("error"))
                            {
                                // Accepted by the server: its workflows, listed by ID, are
                                // cancelled and then removed from history.
                                submissionsActuallyRemoved.Add(dm);
                                // only clear the workflows that belong to the monitor
                                List<IProperty> workflows = new List<IProperty>();
                                foreach (WorkflowDataModel wfdm in dm.Children)
                                {
                                    workflows.Add(new PropertyString(wfdm.ID));
                                }
                                // With no workflows, neither request is sent; the submission is
                                // still removed from the UI below.
                                if (workflows.Count > 0)
                                {
                                    originalTimeout = 0;
                                    if (ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.hasProperty("timeout"))
                                    {
                                        originalTimeout = ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.getInt("timeout", 15000);
                                    }

                                    ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.set("timeout", 600 * 1000); // 10 minutes
                                    Properties reqcancel = new Properties();
                                    reqcancel.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                                    reqcancel.set("workflow-ids", new PropertyList(workflows));
                                    reply = ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.cancel", reqcancel, 600 * 1000);
                                    if (originalTimeout != 0)
                                    {
                                        ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.set("timeout", originalTimeout);
                                    }
                                    else
                                    {
                                        ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.remove("timeout");
                                    }
                                    // The same request object, with workflow-ids still set, is
                                    // reused to remove the workflows from history once the timeout
                                    // key has been restored.
                                    reqcancel.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                                    reply = ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.history.remove-workflow", reqcancel);
                                }                                                              
                            }
                        }
                        else if (dm.SubType == SubmissionDataModel.SubmissionType.FileSourceSubmission)
                        {
                            // Manual submissions only need their workflows removed from history. A
                            // null reply counts as success here, the same as a reply without an
                            // error.
                            List<IProperty> workflows = new List<IProperty>();
                            foreach (WorkflowDataModel wfdm in dm.Children)
                            {
                                workflows.Add(new PropertyString(wfdm.ID));
                            }
                            Properties request = new Properties();
                            request.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                            request.set("workflow-ids", new PropertyList(workflows));
                            Properties reply = ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.history.remove-workflow", request);

                            // if the workflows can be successfully removed, we can fake the status update below
                            if ((reply == null) ||
                                (!reply.hasProperty("error")))
                            {
                                submissionsActuallyRemoved.Add(dm);
                                continue;
                            }
                        }
                    }

                    // for each selected submission that can actually be removed fake a status update to have it removed from the UI 
                    foreach (SubmissionDataModel dm in submissionsActuallyRemoved)
                    {
                        // The fake update carries clear-workflows and the submission's workflow
                        // IDs. It is enqueued on the data source next to real status updates.
                        Properties request = new Properties();
                        request.set("clear-workflows", true);

                        List<IProperty> workflows = new List<IProperty>();
                        foreach (WorkflowDataModel wfdm in dm.Children)
                        {
                            workflows.Add(new PropertyString(wfdm.ID));
                        }
                        request.set("workflow-ids", new PropertyList(workflows));
                        ViewModel.DataModel.DataSource.EnqueueStatusUpdate(request);

                        // deref the monitor log so the file will be deleted
                        dm.DestroyMonitorLog();

                        // Last, the submission leaves the cluster's collection, after its status
                        // update has been queued and its monitor log released.
                        ClusterManagerModel.Instance.CurrentCluster.SubmissionDataModels.Remove(dm);
                    }

                    submissionsActuallyRemoved.Clear();
                }
                catch
                {
                }
                finally
                {
                    // Change cursor back.
                    Mouse.OverrideCursor = orgOverrideCursor;
                }
            }

            /// <summary>
            /// Delete submission always enabled.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnQueryEnabled(Object sender, CanExecuteRoutedEventArgs e)
            {
                e.CanExecute = true;
                e.Handled = true;
            }

            #endregion
        }

        /// <summary>
        /// ExpandAllItemsCommand implementation class.
        /// </summary>
        public class ExpandAllItemsCommandImpl : JobStatusViewModelCommand
        {
            #region public functions

            /// <summary>
            /// ExpandAllItemsCommand implementation constructor.
            /// </summary>
            /// <param name="newJobStatusViewModel">Parent ViewModel.</param>
            public ExpandAllItemsCommandImpl(JobStatusViewModel newJobStatusViewModel)
                : base(newJobStatusViewModel)
            {
            }

            /// Expand All Items.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnExecute(Object sender, ExecutedRoutedEventArgs e)
            {
                // Queued at Normal priority like CollapseAllItems. Workflow re-sorting is switched
                // off before expanding and stays off until a collapse or a sort rebuild turns it
                // back on.
                ViewModel._view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                    () =>
                    {
                        if (ViewModel.CanExpandAndCollpaseItems)
                        {
                            ViewModel._view.TestRowExpansion = false;
                            ViewModel._sortWorkflowDataModelView = false;
                            ViewModel.DataModel.DataSource.IsPaused = true;
                            MainApplicationWindowViewModel.Instance.ShowWaitCursor();
                            ViewModel._view.WorkflowDataModelTreeListView.ExpandAllHierarchyItems();
                            MainApplicationWindowViewModel.Instance.RestoreCursor();
                            ViewModel.DataModel.DataSource.IsPaused = false;
                            ViewModel._view.TestRowExpansion = true;
                        }
                    }
                    ));
            }

            /// <summary>
            /// Expand All Children Items Command is enabled if the items can be expanded.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnQueryEnabled(Object sender, CanExecuteRoutedEventArgs e)
            {
                // Enables only when expansion is possible; otherwise the query is left unhandled.
                if (ViewModel.CanExpandAndCollpaseItems)
                {
                    e.CanExecute = true;
                    e.Handled = true;
                }
            }

            #endregion
        }

        /// <summary>
        /// PauseJobCommand implementation class.
        /// </summary>
        public class PauseJobCommandImpl : JobStatusViewModelCommand
        {
            #region public functions
            /// <summary>
            /// PauseJobCommand implementation constructor.
            /// </summary>
            /// <param name="newJobStatusViewModel">Parent ViewModel.</param>
            public PauseJobCommandImpl(JobStatusViewModel newJobStatusViewModel)
                : base(newJobStatusViewModel)
            {
            }

            /// <summary>
            /// Pause the job.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnExecute(Object sender, ExecutedRoutedEventArgs e)
            {
                // Change to a wait cursor.
                Cursor orgOverrideCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    // Walks the visible workflows. A selected, pausable workflow gets a
                    // workflow-wide pause, and each selected, pausable task inside a pausable
                    // workflow gets its own pause by wtid. A workflow and one of its tasks both
                    // selected therefore produce two requests.
                    foreach (Obratia.Ico.DataModel.WorkflowDataModel workflowDataModel in ViewModel.WorkflowDataModelView)
                    {
                        bool pauseWorkflow = workflowDataModel.CanBePaused;

                        if (workflowDataModel.IsSelected)
                        {
                            if (pauseWorkflow)
                            {
                                Properties request = new Properties();
                                request.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                                request.set("workflow-id", workflowDataModel.ID);
                                ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.pause", request);
                            }
                        }

                        // Task pauses are only considered inside workflows that can be paused
                        // themselves.
                        if (pauseWorkflow)
                        {
                            foreach (Obratia.Ico.DataModel.TaskDataModel taskDataModel in workflowDataModel.Children)
                            {
                                if (taskDataModel.IsSelected && taskDataModel.CanBePaused)
                                {
                                    Properties request = new Properties();
                                    request.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                                    request.set("workflow-id", workflowDataModel.ID);
                                    request.set("wtid", taskDataModel.JobID);
                                    ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.pause", request);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Change cursor back.
                    Mouse.OverrideCursor = orgOverrideCursor;
                }
            }

            /// <summary>
            /// Pause job is enabled if at least one job can be paused.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnQueryEnabled(Object sender, CanExecuteRoutedEventArgs e)
            {
                // Enablement mirrors OnExecute exactly and ends with an explicit, handled false
                // when nothing qualifies.
                foreach (Obratia.Ico.DataModel.WorkflowDataModel workflowDataModel in ViewModel.WorkflowDataModelView)
                {
                    bool pauseWorkflow = workflowDataModel.CanBePaused;

                    if (workflowDataModel.IsSelected)
                    {
                        if (pauseWorkflow)
                        {
                            e.CanExecute = true;
                            e.Handled = true;
                            return;
                        }
                    }

                    if (pauseWorkflow)
                    {
                        foreach (Obratia.Ico.DataModel.TaskDataModel taskDataModel in workflowDataModel.Children)
                        {
                            if (taskDataModel.IsSelected && taskDataModel.CanBePaused)
                            {
                                e.CanExecute = true;
                                e.Handled = true;
                                return;
                            }
                        }
                    }
                }

                e.CanExecute = false;
                e.Handled = true;
            }

            #endregion
        }

        /// <summary>
        /// PauseSubmissionCommand implementation class.
        /// </summary>
        public class PauseSubmissionCommandImpl : JobStatusViewModelCommand
        {
            #region public functions

            /// <summary>
            /// PauseSubmissionCommand implementation constructor.
            /// </summary>
            /// <param name="newJobStatusViewModel">Parent ViewModel.</param>
            public PauseSubmissionCommandImpl( JobStatusViewModel newJobStatusViewModel )
                : base(newJobStatusViewModel)
            {
            }

            /// <summary>
            /// Pause the workflow.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnExecute(Object sender, ExecutedRoutedEventArgs e)
            {
                // Change to a wait cursor.
                Cursor orgOverrideCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    // Pauses every selected, pausable submission in the filtered view by its
                    // parent ID.
                    foreach (Obratia.Ico.DataModel.SubmissionDataModel submissionDataModel in ViewModel.SubmissionDataModelView)
                    {
                        if (submissionDataModel.IsSelected && submissionDataModel.CanBePaused)
                        {
                            Properties request = new Properties();
                            request.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                            request.set("parent-id", submissionDataModel.ID);
                            ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.pause", request);
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Change cursor back.
                    Mouse.OverrideCursor = orgOverrideCursor;
                }
            }

            /// <summary>
            /// Pause workflow is enabled if at least one workflow can be paused.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnQueryEnabled(Object sender, CanExecuteRoutedEventArgs e)
            {
                // Enabled as soon as one selected submission can be paused; otherwise false and
                // handled.
                foreach (Obratia.Ico.DataModel.SubmissionDataModel submissionDataModel in ViewModel.SubmissionDataModelView)
                {
                    if (submissionDataModel.IsSelected && submissionDataModel.CanBePaused)
                    {
                        e.CanExecute = true;
                        e.Handled = true;
                        return;
                    }
                }

                e.CanExecute = false;
                e.Handled = true;
            }

            #endregion
        }

        /// <summary>
        /// PauseTaskCommand implementation class.
        /// </summary>
        public class PauseTaskCommandImpl : JobStatusViewModelCommand
        {
            #region public functions
            /// <summary>
            /// PauseTaskCommand implementation constructor.
            /// </summary>
            /// <param name="newJobStatusViewModel">Parent ViewModel.</param>
            public PauseTaskCommandImpl(JobStatusViewModel newJobStatusViewModel)
                : base(newJobStatusViewModel)
            {
            }

            /// <summary>
            /// Pause the job.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnExecute(Object sender, ExecutedRoutedEventArgs e)
            {
                // Change to a wait cursor.
                Cursor orgOverrideCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    // Works on the filtered task view and addresses each task by its workflow ID
                    // and job ID.
                    foreach (Obratia.Ico.DataModel.TaskDataModel taskDataModel in ViewModel.TaskDataModelView)
                    {
                        if (taskDataModel.IsSelected && taskDataModel.CanBePaused)
                        {
                            Properties request = new Properties();
                            request.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                            request.set("workflow-id", taskDataModel.WorkflowDataModel.ID);
                            request.set("wtid", taskDataModel.JobID);
                            ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.pause", request);
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Change cursor back.
                    Mouse.OverrideCursor = orgOverrideCursor;
                }
            }

            /// <summary>
            /// Pause task is enabled if at least one task can be paused.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnQueryEnabled(Object sender, CanExecuteRoutedEventArgs e)
            {
                // Enables on the first selected, pausable task; otherwise the event is left
                // unhandled.
                foreach (Obratia.Ico.DataModel.TaskDataModel taskDataModel in ViewModel.TaskDataModelView)
                {
                    if (taskDataModel.IsSelected && taskDataModel.CanBePaused)
                    {
                        e.CanExecute = true;
                        e.Handled = true;
                        return;
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// RecallSubmissionCommand implementation class.
        /// </summary>
        public class RecallSubmissionCommandImpl : JobStatusViewModelCommand
        {
            #region public functions

            /// <summary>
            /// RecallSubmissionCommand implementation constructor.
            /// </summary>
            /// <param name="newJobStatusViewModel">Parent ViewModel.</param>
            public RecallSubmissionCommandImpl( JobStatusViewModel newJobStatusViewModel )
                : base(newJobStatusViewModel)
            {
            }

            /// <summary>
            /// Recall the workflow.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnExecute(Object sender, ExecutedRoutedEventArgs e)
            {
                // Remember the current cursor.
                Cursor orgOverrideCursor = Mouse.OverrideCursor;

                // The wait cursor is set only after the user confirms, but the saved cursor is
                // restored on every path.
                try
                {
                    // Only the first selected submission, as SelectedSubmission reports it, is
                    // recalled.
                    Obratia.Ico.DataModel.SubmissionDataModel submissionDataModel = ViewModel.SelectedSubmission;
                    if (submissionDataModel != null)
                    {
                        bool recallWorkflow = true;
                        if (Settings.Default.warningWindow_RecallWorkflow == true)
                        {
                            WarningWindow warningWindow = new WarningWindow();
                            warningWindow.Owner = MainApplicationWindow.Instance;
                            warningWindow.WarningProperty = "warningWindow_RecallWorkflow";
                            warningWindow.WarningMessage = TranslationManager.Instance.GetStringResource("RecallWorkflowWarning");
                            recallWorkflow = warningWindow.ShowDialog().Value;
                        }

                        if (recallWorkflow)
                        {
                            Mouse.OverrideCursor = Cursors.Wait;

                            Properties request = new Properties();
                            request.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                            request.set("format", "xml");
                            request.set("parent-id", submissionDataModel.ID);
                            // The recall request asks for the xml format and addresses the
                            // submission by parent ID.
                            Properties reply = ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.submission.recall", request);

                            if (reply.hasProperty("error"))
                            {
                                // An error reply becomes an exception whose message joins the
                                // error text and code, so the catch below logs it and shows it.
                                // Example: text E and code 5 give "E (5)".
                                throw new Exception(reply.getString("error",string.Empty) + " (" + reply.getInt("error-code",0) + ")");
                            }
                            else
                            {
                                // The returned file content is parsed into properties and drawn on
                                // the designer canvas before the title and priority are read.
                                PropertyBinary fileContent = reply.getProperty("file-content") as PropertyBinary;

                                Properties loadedSubmission = new Properties();
                                AppHelperDataProvider.Instance.LoadSubmission(fileContent, out loadedSubmission);

                                NodeHelper.BuildGraphFromSubmission(InspectorManager.Instance.DesignerCanvas, loadedSubmission);

                                // Set the submission title and priority, default to zero
                                long priority = 0;
                                string title = string.Empty;
                                // Title and priority come from submission.name and
                                // submission.workflow.configuration.priority. A missing level
                                // leaves the empty title or priority 0.
                                Properties submissionProperties = loadedSubmission.getProperties("submission");
                                if (submissionProperties != null)
                                {
                                    title = submissionProperties.getString("name", string.Empty);
                                    Properties workflowProperty = submissionProperties.getProperties("workflow");
                                    if (workflowProperty != null)
                                    {
                                        Properties configurationProperty = workflowProperty.getProperties("configuration");
                                        if (configurationProperty != null)
                                        {
                                            priority = configurationProperty.getInt("priority", 0);
                                        }
                                    }
                                }

                                // Now update the properties model
                                WorkflowEditorViewModel wem = InspectorManager.Instance.DesignerCanvas.DataContext as WorkflowEditorViewModel;
                                // The editor is updated only when the canvas's DataContext is a
                                // WorkflowEditorViewModel; the long priority is narrowed to int.
                                if (wem != null)
                                {
                                    wem.SubmissionName = title;
                                    wem.Priority = (int) priority;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Change cursor back.
                    Mouse.OverrideCursor = orgOverrideCursor;
                    // Any failure, including the error reply above, is logged as a warning and
                    // shown in a message box.
                    Logger.Log(Logger.LogLevel.Warning, this, "Failed to open Workflow: " + ex);
                    MessageBox.Show("Failed to open Workflow: " + ex.Message);
                }
                finally
                {
                    // Change cursor back.
                    Mouse.OverrideCursor = orgOverrideCursor;
                }
            }

            /// <summary>
            /// Recall workflow is enabled if a submission is selected.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnQueryEnabled(Object sender, CanExecuteRoutedEventArgs e)
            {
                // Enabled whenever a submission is selected; otherwise the query is left
                // unhandled.
                Obratia.Ico.DataModel.SubmissionDataModel submissionDataModel = ViewModel.SelectedSubmission;
                if (submissionDataModel != null)
                {
                    e.CanExecute = true;
                    e.Handled = true;
                }
            }

            #endregion
        }

        /// <summary>
        /// RequeueJobCommand implementation class.
        /// </summary>
        public class RequeueJobCommandImpl : JobStatusViewModelCommand
        {

            #region public functions

            /// <summary>
            /// RequeueJobCommand implementation constructor.
            /// </summary>
            /// <param name="newJobStatusViewModel">Parent ViewModel.</param>
            public RequeueJobCommandImpl( JobStatusViewModel newJobStatusViewModel )
                : base(newJobStatusViewModel)
            {
            }

            /// <summary>
            /// Requeue the job.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnExecute(Object sender, ExecutedRoutedEventArgs e)
            {
                // Change to a wait cursor.
                Cursor orgOverrideCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    // Same structure as PauseJob, with requeue rules in place of CanBePaused. A
                    // selected workflow with any requeueable task is requeued as a whole, and
                    // selected requeueable tasks are requeued one by one.
                    foreach (Obratia.Ico.DataModel.WorkflowDataModel workflowDataModel in ViewModel.WorkflowDataModelView)
                    {
                        bool requeueWorkflow = IsAnyTaskNotCompleted(workflowDataModel);

                        if (workflowDataModel.IsSelected && IsWorkflowRequeable(workflowDataModel))
                        {
                            Properties request = new Properties();
                            request.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                            request.set("workflow-id", workflowDataModel.ID);
                            ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.requeue", request);
                        }

                        if (IsWorkflowRequeable(workflowDataModel))
                        {
                            foreach (Obratia.Ico.DataModel.TaskDataModel taskDataModel in workflowDataModel.Children)
                            {
                                if (taskDataModel.IsSelected && IsTaskRequeueable(taskDataModel))
                                {
                                    Properties request = new Properties();
                                    request.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                                    request.set("workflow-id", workflowDataModel.ID);
                                    request.set("wtid", taskDataModel.JobID);
                                    ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.requeue", request);
                                    // An encode task also gets its paired transfer requeued
                                    // through RequeueTransfer.
                                    if (taskDataModel.TaskType.Equals("Encode"))
                                    {
                                        // Also requeue the transfer in the workflow
                                        RequeueTransfer(taskDataModel);
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Change cursor back.
                    Mouse.OverrideCursor = orgOverrideCursor;
                }
            }

            /// <summary>
            /// Requeue workflow is enabled if at least one workflow can be requeued.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnQueryEnabled(Object sender, CanExecuteRoutedEventArgs e)
            {
                // Enables on the first match; when nothing qualifies, the event stays unhandled.
                foreach (Obratia.Ico.DataModel.WorkflowDataModel workflowDataModel in ViewModel.WorkflowDataModelView)
                {
                    bool requeueWorkflow = IsAnyTaskNotCompleted(workflowDataModel);

                    if (workflowDataModel.IsSelected && IsWorkflowRequeable(workflowDataModel))
                    {
                        e.CanExecute = true;
                        e.Handled = true;
                        return;
                    }

                    if (IsWorkflowRequeable(workflowDataModel))
                    {
                        foreach (Obratia.Ico.DataModel.TaskDataModel taskDataModel in workflowDataModel.Children)
                        {
                            if (taskDataModel.IsSelected && IsTaskRequeueable(taskDataModel))
                            {
                                e.CanExecute = true;
                                e.Handled = true;
                                return;
                            }
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// RequeueSubmissionCommand implementation class.
        /// </summary>
        public class RequeueSubmissionCommandImpl : JobStatusViewModelCommand
        {
            #region public functions

            /// <summary>
            /// RequeueSubmissionCommand implementation constructor.
            /// </summary>
            /// <param name="newJobStatusViewModel">Parent ViewModel.</param>
            public RequeueSubmissionCommandImpl( JobStatusViewModel newJobStatusViewModel )
                : base(newJobStatusViewModel)
            {
            }

            /// <summary>
            /// Requeue the workflow.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnExecute(Object sender, ExecutedRoutedEventArgs e)
            {
                // Change to a wait cursor.
                Cursor orgOverrideCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    // Each selected submission in the filtered view is requeued by parent ID,
                    // without the requeue rules used for jobs and tasks.
                    foreach (Obratia.Ico.DataModel.SubmissionDataModel submissionDataModel in ViewModel.SubmissionDataModelView)
                    {
                        if (submissionDataModel.IsSelected)
                        {
                            Properties request = new Properties();
                            request.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                            request.set("parent-id", submissionDataModel.ID);
                            Properties reply = ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.requeue", request);

                            // An error reply is logged and the loop goes on. On success, a
                            // submission with a monitor log gets a Requeued entry.
                            if (reply.hasProperty("error"))
                            {
                                Logger.Log(Logger.LogLevel.Error, "Error requeueing submission: " + reply.getString("error", "unknown error"));
                            }
                            else if (submissionDataModel.MonitorLog != null)
                            {
                                // update the log
                                submissionDataModel.MonitorLog.AddLogEntry(
                                    new MonitorLogEntry(
                                        0, 7, "Requeued"
                                        ));

                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Change cursor back.
                    Mouse.OverrideCursor = orgOverrideCursor;
                }
            }

            /// <summary>
            /// Requeue workflow is enabled if at least one workflow can be requeued.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnQueryEnabled(Object sender, CanExecuteRoutedEventArgs e)
            {
                // Enablement looks only at the first selected submission. A monitor qualifies when
                // its source is not historized and it is running; any other submission qualifies
                // when its progress object is a ProgressObjectRunning.
                Obratia.Ico.DataModel.SubmissionDataModel submissionDataModel = ViewModel.SelectedSubmission;
                if (submissionDataModel != null)
                {
                    if (submissionDataModel.SubType == SubmissionDataModel.SubmissionType.MonitorSourceSubmission)
                    {
                        if ((!submissionDataModel.SourceIsHistorized) &&
                            (submissionDataModel.IsRunning))
                        {
                            e.CanExecute = true;
                            e.Handled = true;
                        }
                    }
                    else if (submissionDataModel.ProgressObject is ProgressObjectRunning)
                    {
                        e.CanExecute = true;
                        e.Handled = true;
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// RequeueTaskCommand implementation class.
        /// </summary>
        public class RequeueTaskCommandImpl : JobStatusViewModelCommand
        {
            #region public functions

            /// <summary>
            /// RequeueTaskCommand implementation constructor.
            /// </summary>
            /// <param name="newJobStatusViewModel">Parent ViewModel.</param>
            public RequeueTaskCommandImpl(JobStatusViewModel newJobStatusViewModel)
                : base(newJobStatusViewModel)
            {
            }

            /// <summary>
            /// Requeue the job.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnExecute(Object sender, ExecutedRoutedEventArgs e)
            {
                // Change to a wait cursor.
                Cursor orgOverrideCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    // Same checks as the task part of RequeueJob, over the filtered task view;
                    // encode tasks again bring their transfer along.
                    foreach (Obratia.Ico.DataModel.TaskDataModel taskDataModel in ViewModel.TaskDataModelView)
                    {
                        if (taskDataModel.IsSelected && IsTaskRequeueable(taskDataModel))
                        {
                            Properties request = new Properties();
                            request.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                            request.set("workflow-id", taskDataModel.WorkflowDataModel.ID);
                            request.set("wtid", taskDataModel.JobID);
                            ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.requeue", request);
                            if (taskDataModel.TaskType.Equals("Encode"))
                            {
                                // Also requeue the transfer in the workflow
                                RequeueTransfer(taskDataModel);
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Change cursor back.
                    Mouse.OverrideCursor = orgOverrideCursor;
                }
            }

            /// <summary>
            /// Requeue task is enabled if at least one task can be requeued.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnQueryEnabled(Object sender, CanExecuteRoutedEventArgs e)
            {
                // Enables on the first selected, requeueable task; otherwise the event stays
                // unhandled.
                foreach (Obratia.Ico.DataModel.TaskDataModel taskDataModel in ViewModel.TaskDataModelView)
                {
                    if (taskDataModel.IsSelected && IsTaskRequeueable(taskDataModel))
                    {
                        e.CanExecute = true;
                        e.Handled = true;
                        return;
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// ResumeJob implementation class.
        /// </summary>
        public class ResumeJobCommandImpl : JobStatusViewModelCommand
        {
            #region public functions

            /// <summary>
            /// ResumeJobCommand implementation constructor.
            /// </summary>
            /// <param name="newJobStatusViewModel">Parent ViewModel.</param>
            public ResumeJobCommandImpl(JobStatusViewModel newJobStatusViewModel)
                : base(newJobStatusViewModel)
            {
            }

            /// <summary>
            /// Resume the job.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnExecute(Object sender, ExecutedRoutedEventArgs e)
            {
                // Change to a wait cursor.
                Cursor orgOverrideCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    // Mirrors PauseJob with CanBeResumed: a workflow-wide resume for selected,
                    // resumable workflows, and a per-task resume for selected, resumable tasks
                    // inside resumable workflows.
                    foreach (Obratia.Ico.DataModel.WorkflowDataModel workflowDataModel in ViewModel.WorkflowDataModelView)
                    {
                        bool resumeWorkflow = workflowDataModel.CanBeResumed;

                        if (workflowDataModel.IsSelected && workflowDataModel.CanBeResumed)
                        {
                            Properties request = new Properties();
                            request.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                            request.set("workflow-id", workflowDataModel.ID);
                            ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.resume", request);
                        }

                        if (resumeWorkflow)
                        {
                            foreach (Obratia.Ico.DataModel.TaskDataModel taskDataModel in workflowDataModel.Children)
                            {
                                if (taskDataModel.IsSelected && taskDataModel.CanBeResumed)
                                {
                                    Properties request = new Properties();
                                    request.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                                    request.set("workflow-id", workflowDataModel.ID);
                                    request.set("wtid", taskDataModel.JobID);
                                    ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.resume", request);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Change cursor back.
                    Mouse.OverrideCursor = orgOverrideCursor;
                }
            }

            /// <summary>
            /// Resume job is enabled if at least one job can be resumed.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnQueryEnabled(Object sender, CanExecuteRoutedEventArgs e)
            {
                // Same tests as OnExecute, ending in an explicit, handled false.
                foreach (Obratia.Ico.DataModel.WorkflowDataModel workflowDataModel in ViewModel.WorkflowDataModelView)
                {
                    bool resumeWorkflow = workflowDataModel.CanBeResumed;

                    if (workflowDataModel.IsSelected && workflowDataModel.CanBeResumed)
                    {
                        e.CanExecute = true;
                        e.Handled = true;
                        return;
                    }

                    if (resumeWorkflow)
                    {
                        foreach (Obratia.Ico.DataModel.TaskDataModel taskDataModel in workflowDataModel.Children)
                        {
                            if (taskDataModel.IsSelected && taskDataModel.CanBeResumed)
                            {
                                e.CanExecute = true;
                                e.Handled = true;
                                return;
                            }
                        }
                    }
                }

                e.CanExecute = false;
                e.Handled = true;
            }

            #endregion
        }

        /// <summary>
        /// ResumeMonitorCommand implementation class.
        /// </summary>
        public class ResumeMonitorCommandImpl : JobStatusViewModelCommand
        {
            #region public functions

            /// <summary>
            /// ResumeMonitorCommand implementation constructor.
            /// </summary>
            /// <param name="newJobStatusViewModel">Parent ViewModel.</param>
            public ResumeMonitorCommandImpl( JobStatusViewModel newJobStatusViewModel )
                : base(newJobStatusViewModel)
            {
            }

            /// <summary>
            /// Resume the monitor.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnExecute(Object sender, ExecutedRoutedEventArgs e)
            {
                // Change to a wait cursor.
                Cursor orgOverrideCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    // Starts each selected monitor submission that is not running, addressing the
                    // monitor by SourceID rather than by the submission ID.
                    foreach (Obratia.Ico.DataModel.SubmissionDataModel submissionDataModel in ViewModel.SubmissionDataModelView)
                    {
                        if (submissionDataModel.IsSelected && 
                            submissionDataModel.SubType == SubmissionDataModel.SubmissionType.MonitorSourceSubmission &&
                            !submissionDataModel.IsRunning)
                        {
                            Properties request = new Properties();
                            request.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                            request.set("id", submissionDataModel.SourceID);
                            ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.monitor.start", request);
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Change cursor back.
                    Mouse.OverrideCursor = orgOverrideCursor;
                }
            }

            /// <summary>
            /// ResumeMonitor is only enabled if at least one Monitor can be resumed.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnQueryEnabled(Object sender, CanExecuteRoutedEventArgs e)
            {
                // Enabled as soon as one selected monitor is stopped.
                foreach (Obratia.Ico.DataModel.SubmissionDataModel submissionDataModel in ViewModel.SubmissionDataModelView)
                {
                    if (submissionDataModel.IsSelected &&
                        submissionDataModel.SubType == SubmissionDataModel.SubmissionType.MonitorSourceSubmission &&
                        !submissionDataModel.IsRunning)
                    {
                        e.CanExecute = true;
                        e.Handled = true;
                        return;
                    }
                }

                // If we get here there a no monitors to resume
                e.CanExecute = false;
                e.Handled = true;
            }

            #endregion
        }

        /// <summary>
        /// ResumSubmissionCommand implementation class.
        /// </summary>
        public class ResumeSubmissionCommandImpl : JobStatusViewModelCommand
        {
            #region public functions

            /// <summary>
            /// ResumeSubmissionCommand implementation constructor.
            /// </summary>
            /// <param name="newJobStatusViewModel">Parent ViewModel.</param>
            public ResumeSubmissionCommandImpl(JobStatusViewModel newJobStatusViewModel)
                : base(newJobStatusViewModel)
            {
            }

            /// <summary>
            /// Resume the workflow.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnExecute(Object sender, ExecutedRoutedEventArgs e)
            {
                // Change to a wait cursor.
                Cursor orgOverrideCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    // Resumes each selected, resumable submission by parent ID.
                    foreach (Obratia.Ico.DataModel.SubmissionDataModel submissionDataModel in ViewModel.SubmissionDataModelView)
                    {
                        if (submissionDataModel.IsSelected && submissionDataModel.CanBeResumed)
                        {
                            Properties request = new Properties();
                            request.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                            request.set("parent-id", submissionDataModel.ID);
                            ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.resume", request);
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Change cursor back.
                    Mouse.OverrideCursor = orgOverrideCursor;
                }
            }

            /// <summary>
            /// Resume workflow is enabled if at least one workflow can be resumed.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnQueryEnabled(Object sender, CanExecuteRoutedEventArgs e)
            {
                // Enabled on the first selected, resumable submission; otherwise false and
                // handled.
                foreach (Obratia.Ico.DataModel.SubmissionDataModel submissionDataModel in ViewModel.SubmissionDataModelView)
                {
                    if (submissionDataModel.IsSelected && submissionDataModel.CanBeResumed)
                    {
                        e.CanExecute = true;
                        e.Handled = true;
                        return;
                    }
                }

                e.CanExecute = false;
                e.Handled = true;
            }

            #endregion
        }

        /// <summary>
        /// ResumeTaskCommand implementation class.
        /// </summary>
        public class ResumeTaskCommandImpl : JobStatusViewModelCommand
        {
            #region public functions

            /// <summary>
            /// ResumeTaskCommand implementation constructor.
            /// </summary>
            /// <param name="newJobStatusViewModel">Parent ViewModel.</param>
            public ResumeTaskCommandImpl(JobStatusViewModel newJobStatusViewModel)
                : base(newJobStatusViewModel)
            {
            }

            /// <summary>
            /// Resume the task.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnExecute(Object sender, ExecutedRoutedEventArgs e)
            {
                // Change to a wait cursor.
                Cursor orgOverrideCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    // Resumes selected, resumable tasks from the filtered task view by workflow ID
                    // and job ID.
                    foreach (Obratia.Ico.DataModel.TaskDataModel taskDataModel in ViewModel.TaskDataModelView)
                    {
                        if (taskDataModel.IsSelected && taskDataModel.CanBeResumed)
                        {
                            Properties request = new Properties();
                            request.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                            request.set("workflow-id", taskDataModel.WorkflowDataModel.ID);
                            request.set("wtid", taskDataModel.JobID);
                            ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.resume", request);
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Change cursor back.
                    Mouse.OverrideCursor = orgOverrideCursor;
                }
            }

            /// <summary>
            /// Resume task is enabled if at least one task can be resumed.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnQueryEnabled(Object sender, CanExecuteRoutedEventArgs e)
            {
                // Enables on the first match; otherwise the event is left unhandled.
                foreach (Obratia.Ico.DataModel.TaskDataModel taskDataModel in ViewModel.TaskDataModelView)
                {
                    if (taskDataModel.IsSelected && taskDataModel.CanBeResumed)
                    {
                        e.CanExecute = true;
                        e.Handled = true;
                        return;
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// ShowMonitorLogWindowCommand implementation class.
        /// </summary>
        public class ShowMonitorLogWindowCommandImpl : JobStatusViewModelCommand
        {
            #region public functions

            /// <summary>
            /// ShowMonitorLogWindowCommand implementation constructor.
            /// </summary>
            /// <param name="newJobStatusViewModel">Parent ViewModel.</param>
            public ShowMonitorLogWindowCommandImpl( JobStatusViewModel newJobStatusViewModel )
                : base(newJobStatusViewModel)
            {
            }

            /// <summary>
            /// Show Monitor Log Message window if the monitor log variables are found
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnExecute(Object sender, ExecutedRoutedEventArgs e)
            {
                // Needs a Binding whose source is a submission with a monitor log; any other
                // parameter does nothing.
                Binding binding = e.Parameter as Binding;
                if (binding != null)
                {                    
                    var dataModel = binding.Source as SubmissionDataModel;                    
                    if (dataModel != null && dataModel.MonitorLog != null)
                    {
                        dataModel.ShowMonitorLog();
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// StopJobCommand implementation class.
        /// </summary>
        public class StopJobCommandImpl : JobStatusViewModelCommand
        {
            #region public functions

            /// <summary>
            /// StopJobCommand implementation constructor.
            /// </summary>
            /// <param name="newJobStatusViewModel">Parent ViewModel.</param>
            public StopJobCommandImpl(JobStatusViewModel newJobStatusViewModel)
                : base(newJobStatusViewModel)
            {
            }

            /// <summary>
            /// Stop the job.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnExecute(Object sender, ExecutedRoutedEventArgs e)
            {
                // Change to a wait cursor.
                Cursor orgOverrideCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    // A workflow counts as stoppable while any child task is incomplete. Selected
                    // stoppable workflows are cancelled by workflow ID, and selected incomplete
                    // tasks inside them by wtid, each call with the raised ten-minute timeout.
                    foreach (Obratia.Ico.DataModel.WorkflowDataModel workflowDataModel in ViewModel.WorkflowDataModelView)
                    {
                        bool stopWorkflow = IsAnyTaskNotCompleted(workflowDataModel);

                        if (workflowDataModel.IsSelected)
                        {
                            if (stopWorkflow)
                            {
                                // Same save, raise and restore sequence on the shared node timeout
                                // as in DeleteSubmission.
                                long originalTimeout = 0;
                                if (ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.hasProperty("timeout"))
                                {
                                    originalTimeout = ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.getInt("timeout", 15000);
                                }
                                ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.set("timeout", 600 * 1000); // 10 minutes
                                Properties request = new Properties();
                                request.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                                request.set("workflow-id", workflowDataModel.ID);
                                ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.cancel", request, 600 * 1000);
                                if (originalTimeout != 0)
                                {
                                    ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.set("timeout", originalTimeout);
                                }
                                else
                                {
                                    ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.remove("timeout");
                                }
                            }
                        }

                        if (stopWorkflow)
                        {
                            foreach (Obratia.Ico.DataModel.TaskDataModel taskDataModel in workflowDataModel.Children)
                            {
                                if (taskDataModel.IsSelected && !taskDataModel.IsCompleted)
                                {
                                    long originalTimeout = 0;
                                    if (ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.hasProperty("timeout"))
                                    {
                                        originalTimeout = ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.getInt("timeout", 15000);
                                    }
                                    ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.set("timeout", 600 * 1000); // 10 minutes
                                    Properties request = new Properties();
                                    request.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                                    request.set("workflow-id", workflowDataModel.ID);
                                    request.set("wtid", taskDataModel.JobID);
                                    ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.cancel", request, 600 * 1000);
                                    if (originalTimeout != 0)
                                    {
                                        ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.set("timeout", originalTimeout);
                                    }
                                    else
                                    {
                                        ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.remove("timeout");
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Change cursor back.
                    Mouse.OverrideCursor = orgOverrideCursor;
                }
            }

            /// <summary>
            /// Stop workflow is enabled if at least one job is not completed.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnQueryEnabled(Object sender, CanExecuteRoutedEventArgs e)
            {
                // Same tests as OnExecute, ending in an explicit, handled false.
                foreach (Obratia.Ico.DataModel.WorkflowDataModel workflowDataModel in ViewModel.WorkflowDataModelView)
                {
                    bool stopWorkflow = IsAnyTaskNotCompleted(workflowDataModel);

                    if (workflowDataModel.IsSelected)
                    {
                        if (stopWorkflow)
                        {
                            e.CanExecute = true;
                            e.Handled = true;
                            return;
                        }
                    }

                    if (stopWorkflow)
                    {
                        foreach (Obratia.Ico.DataModel.TaskDataModel taskDataModel in workflowDataModel.Children)
                        {
                            if (taskDataModel.IsSelected && !taskDataModel.IsCompleted)
                            {
                                e.CanExecute = true;
                                e.Handled = true;
                                return;
                            }
                        }
                    }
                }

                e.CanExecute = false;
                e.Handled = true;
            }

            #endregion
        }

        /// <summary>
        /// StopMonitorCommand implementation class.
        /// </summary>
        public class StopMonitorCommandImpl : JobStatusViewModelCommand
        {
            #region public functions

            /// <summary>
            /// StopMonitorCommand implementation constructor.
            /// </summary>
            /// <param name="newJobStatusViewModel">Parent ViewModel.</param>
            public StopMonitorCommandImpl( JobStatusViewModel newJobStatusViewModel )
                : base(newJobStatusViewModel)
            {
            }

            /// <summary>
            /// Stop the monitor.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnExecute(Object sender, ExecutedRoutedEventArgs e)
            {
                // Change to a wait cursor.
                Cursor orgOverrideCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    // Stops each selected, running monitor by SourceID. The jobs it has already
                    // submitted are not cancelled by this command.
                    foreach (Obratia.Ico.DataModel.SubmissionDataModel submissionDataModel in ViewModel.SubmissionDataModelView)
                    {
                        if (submissionDataModel.IsSelected &&
                            submissionDataModel.SubType == SubmissionDataModel.SubmissionType.MonitorSourceSubmission &&
                            submissionDataModel.IsRunning)
                        {
                            Properties request = new Properties();
                            request.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                            request.set("id", submissionDataModel.SourceID);
                            ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.monitor.stop", request);
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Change cursor back.
                    Mouse.OverrideCursor = orgOverrideCursor;
                }
            }

            /// <summary>
            /// Stop Monitor is only enabled if at least one Monitor can be stopped.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnQueryEnabled(Object sender, CanExecuteRoutedEventArgs e)
            {
                // Enabled as soon as one selected monitor is running.
                foreach (Obratia.Ico.DataModel.SubmissionDataModel submissionDataModel in ViewModel.SubmissionDataModelView)
                {
                    if (submissionDataModel.IsSelected &&
                        submissionDataModel.SubType == SubmissionDataModel.SubmissionType.MonitorSourceSubmission &&
                        submissionDataModel.IsRunning)
                    {
                        e.CanExecute = true;
                        e.Handled = true;
                        return;
                    }
                }

                e.CanExecute = false;
                e.Handled = true;
            }

            #endregion
        }

        /// <summary>
        /// StopSubmissionCommand implementation class.
        /// </summary>
        public class StopSubmissionCommandImpl : JobStatusViewModelCommand
        {
            #region public functions

            /// <summary>
            /// StopSubmissionCommand implementation constructor.
            /// </summary>
            /// <param name="newJobStatusViewModel">Parent ViewModel.</param>
            public StopSubmissionCommandImpl( JobStatusViewModel newJobStatusViewModel )
                : base(newJobStatusViewModel)
            {
            }

            /// <summary>
            /// Stop the workflow.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnExecute(Object sender, ExecutedRoutedEventArgs e)
            {
                // Change to a wait cursor.
                Cursor orgOverrideCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    // Cancels all jobs of each selected submission with running children by parent
                    // ID, using the raised timeout.
                    foreach (Obratia.Ico.DataModel.SubmissionDataModel submissionDataModel in ViewModel.SubmissionDataModelView)
                    {
                        if (submissionDataModel.IsSelected &&
                            submissionDataModel.HasRunningChildren)
                        {
                            long originalTimeout = 0;
                            if (ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.hasProperty("timeout"))
                            {
                                originalTimeout = ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.getInt("timeout", 15000);
                            }
                            ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.set("timeout", 600 * 1000); // 10 minutes
                            Properties request = new Properties();
                            request.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                            request.set("parent-id", submissionDataModel.ID);
                            ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.cancel", request, 600 * 1000);
                            if (originalTimeout != 0)
                            {
                                ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.set("timeout", originalTimeout);
                            }
                            else
                            {
                                ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.remove("timeout");
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Change cursor back.
                    Mouse.OverrideCursor = orgOverrideCursor;
                }
            }

            /// <summary>
            /// Stop submission is only enabled if at least one Submission has running children.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnQueryEnabled(Object sender, CanExecuteRoutedEventArgs e)
            {
                // Enabled on the first selected submission with running children; otherwise false
                // and handled.
                foreach (Obratia.Ico.DataModel.SubmissionDataModel submissionDataModel in ViewModel.SubmissionDataModelView)
                {
                    if (submissionDataModel.IsSelected &&
                        submissionDataModel.HasRunningChildren)
                    {
                        e.CanExecute = true;
                        e.Handled = true;
                        return;
                    }
                }

                e.CanExecute = false;
                e.Handled = true;
            }

            #endregion
        }

        /// <summary>
        /// StopTaskCommand implementation class.
        /// </summary>
        public class StopTaskCommandImpl : JobStatusViewModelCommand
        {
            #region public functions
            /// <summary>
            /// StopTaskCommand implementation constructor.
            /// </summary>
            /// <param name="newJobStatusViewModel">Parent ViewModel.</param>
            public StopTaskCommandImpl(JobStatusViewModel newJobStatusViewModel)
                : base(newJobStatusViewModel)
            {
            }

            /// <summary>
            /// Stop the task.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnExecute(Object sender, ExecutedRoutedEventArgs e)
            {
                // Change to a wait cursor.
                Cursor orgOverrideCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    // Cancels each selected, incomplete task in the filtered task view by workflow
                    // ID and job ID, with the raised timeout.
                    foreach (Obratia.Ico.DataModel.TaskDataModel taskDataModel in ViewModel.TaskDataModelView)
                    {
                        if (taskDataModel.IsSelected && !taskDataModel.IsCompleted)
                        {
                            long originalTimeout = 0;
                            if (ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.hasProperty("timeout"))
                            {
                                originalTimeout = ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.getInt("timeout", 15000);
                            }
                            ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.set("timeout", 600 * 1000); // 10 minutes
                            Properties request = new Properties();
                            request.set("target-node-info", ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo);
                            request.set("workflow-id", taskDataModel.WorkflowDataModel.ID);
                            request.set("wtid", taskDataModel.JobID);
                            ClientProxyDataProvider.Instance.SendCommandSync("proxy.node.job.cancel", request, 600 * 1000);
                            if (originalTimeout != 0)
                            {
                                ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.set("timeout", originalTimeout);
                            }
                            else
                            {
                                ClusterManagerModel.Instance.CurrentCluster.TargetNodeInfo.remove("timeout");
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Change cursor back.
                    Mouse.OverrideCursor = orgOverrideCursor;
                }
            }

            /// <summary>
            /// Stop task is enabled if at least one task is not completed.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Routed event arguments.</param>
            public override void OnQueryEnabled(Object sender, CanExecuteRoutedEventArgs e)
            {
                // Enables on the first selected, incomplete task; otherwise the event is left
                // unhandled.
                foreach (Obratia.Ico.DataModel.TaskDataModel taskDataModel in ViewModel.TaskDataModelView)
                {
                    if (taskDataModel.IsSelected && !taskDataModel.IsCompleted)
                    {
                        e.CanExecute = true;
                        e.Handled = true;
                        return;
                    }
                }
            }

            #endregion
        }

        #endregion
    }
}
