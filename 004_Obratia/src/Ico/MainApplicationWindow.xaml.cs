/*
 * Assembles the application's main shell when constructed. It takes the root grids of a separately
 * created workflow editor window and library window and moves them into its own layout areas. It
 * also wires the routed command bindings, follows changes to the cluster model, and registers
 * UI-state objects before loading the saved state. A static instance field, set in the
 * constructor, lets static helpers such as ExpandStatusArea and ShowClusterWindow reach the
 * window, so they depend on a window having been constructed. Window_Loaded finishes startup
 * (splash, DEP warning, queued license update), and closing saves UI state through the same
 * manager the constructor loaded it from.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Obratia.Ico 
{
   /// <summary>
   /// Interaction logic for MainApplicationWindow.xaml
   /// </summary>
   public partial class MainApplicationWindow : Window
   {
      /// <summary>
      /// Assigned in the constructor and read through Instance; it stays null until the first
      /// window is built, and a later construction replaces it.
      /// </summary>
      private static MainApplicationWindow instance;

      /// <summary>
      /// Created during type initialization, before any main window exists; the constructor later
      /// fills its content and ShowClusterWindow sets its owner.
      /// </summary>
      public static Ico.ClusterAdministration.ClusterWindow clusterWindow = new ClusterAdministration.ClusterWindow();

      public static ConnectionLostWindow connectionLostWindow = new ConnectionLostWindow();

      static public TaskbarIcon.TaskbarContainer taskbarIconContainer = new Obratia.Ico.TaskbarIcon.TaskbarContainer();

      /// <summary>
      /// Assigned in the constructor, unlike the other static windows, so it is null until a main
      /// window has been constructed.
      /// </summary>
      static public Library.LibraryWindow libraryWindow;

      /// <summary>
      /// Starts true and chooses which threshold comparison the task-library splitter handler
      /// applies after a drag.
      /// </summary>
      private bool showingLibrary = true;

      /// <summary>
      /// Written together by CacheColumAndRowSizes and restored together by
      /// UncacheColumnAndRowSizes; restoring before any cache call applies default GridLength
      /// values.
      /// </summary>
      private System.Windows.GridLength lastLibraryRowHeight;
      private System.Windows.GridLength lastMediaBrowserColumnWidth;
      private System.Windows.GridLength lastWorkflowEditorColumnWidth;
      private System.Windows.GridLength lastInspectorColumnWidth;
      private System.Windows.GridLength lastEditorRowHeight;

      private Ico.Editor.WorkflowEditorWindow workflowEditorWindow;

      public Ico.Editor.WorkflowEditorWindow WorkflowEditor { get { return this.workflowEditorWindow; } }

      public MainApplicationWindow()
      {
         // Must run first, since the named elements used below (EditorArea, LibraryArea,
         // TaskLibraryArea, AddBookmarkMenuItem) are only assigned by it.
         this.InitializeComponent();

         instance = this;

         this.DataContext = MainApplicationWindowViewModel.Instance;
         // Hands the view model the dispatcher of the thread that is constructing this window.
         MainApplicationWindowViewModel.Instance.MainThreadDispatcher = this.Dispatcher;

         // Create an instance of the editor window and add the
         // main grid to our layout, but decouple the parent window..
         this.workflowEditorWindow = new Ico.Editor.WorkflowEditorWindow();
         FrameworkElement we_temp = null;
         // A WPF element can have only one logical parent, so the grid is detached from the editor
         // window's content control before it is added to EditorArea; adding it while still
         // parented throws InvalidOperationException.
         we_temp = workflowEditorWindow.mainGrid;
         (we_temp.Parent as ContentControl).Content = null;
         this.EditorArea.Children.Add(workflowEditorWindow.mainGrid);

         // ... and do the same for the library
         libraryWindow = new Library.LibraryWindow();
         FrameworkElement lib_temp = null;
         lib_temp = libraryWindow.MainGrid;
         // Same detach step for the library: clearing the window's Content frees MainGrid so
         // LibraryArea can adopt it.
         libraryWindow.Content = null;
         this.LibraryArea.Children.Add(lib_temp);

         // The library view model is taken from the adopted grid and published on LibraryManager;
         // the bookmark wiring below reads it back from there, so this must come first.
         Library.LibraryViewModel libraryView = libraryWindow.MainGrid.DataContext as Library.LibraryViewModel;
         Library.LibraryManager.Instance.LibraryViewModel = libraryView;

         Library.TaskLibrary ct = new Library.TaskLibrary();
         // The task library control gets the same view model object as the library grid, so both
         // present one shared state.
         ct.DataContext = libraryView;
         TaskLibraryArea.Children.Add(ct);

         CommandBinding showOrHideLibraryCommandBinding = new CommandBinding(
            IcoCommands.ShowOrHideLibraryCommand,
            this.OnShowOrHideLibraryCommand,
            this.OnCanShowOrHideLibraryCommand);
         // RegisterClassCommandBinding applies to the MainApplicationWindow type as a whole, while
         // the handlers are bound to this instance; each construction registers one more class
         // binding.
         CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), showOrHideLibraryCommandBinding);

         CommandBinding showOrHideMediaBrowserCommandBinding = new CommandBinding(
            IcoCommands.ShowOrHideMediaBrowserCommand,
            this.OnShowOrHideMediaBrowserCommand,
            this.OnCanShowOrHideMediaBrowserCommand);
         CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), showOrHideMediaBrowserCommandBinding);

         CommandBinding showOrHideInspectorCommandBinding = new CommandBinding(
            IcoCommands.ShowOrHideInspectorCommand,
            this.OnShowOrHideInspectorCommand,
            this.OnCanShowOrHideInspectorCommand);
         CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), showOrHideInspectorCommandBinding);

         // AddBookmark is a command defined on the library view model...
         // The big problem here is that XAML currently doesn't support commands 
         // that are outside of the bindings - so we have to wire this by hand.
         this.AddBookmarkMenuItem.Command = (Library.LibraryManager.Instance.LibraryViewModel.AddBookmarkCommandModel.Command as ICommand);
         // Setting CommandTarget to this makes the routed command start at the window, where the
         // instance binding added below is found, instead of at the focused element.
         this.AddBookmarkMenuItem.CommandTarget = this;

         // ...now explicitly expose the command binding so that the library gets routed events...
         CommandBinding addBookmarkCommandBinding = new CommandBinding(Library.LibraryManager.Instance.LibraryViewModel.AddBookmarkCommandModel.Command as ICommand, this.OnAddBookmark, this.OnCanAddBookmark);
         // This instance binding forwards execution and enablement to the library's
         // AddBookmarkCommandModel through OnAddBookmark and OnCanAddBookmark.
         this.CommandBindings.Add(addBookmarkCommandBinding);

         // Seeds the job status view with the current cluster; later cluster switches reach it
         // through Instance_PropertyChanged.
         StatusDataContext.DataModel = Ico.DataModel.ClusterManagerModel.Instance.CurrentCluster;
         Ico.DataModel.ClusterManagerModel.Instance.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Instance_PropertyChanged);

         // Add the inspector canvas to our inspector area
         this.InspectorArea.Children.Add(Inspector.InspectorManager.Instance.InspectorCanvas);

         // Update the local machine name
         Ico.DataModel.ClusterManagerModel.Instance.ThisMachineName = System.Environment.MachineName.ToLower();

         // Make sure the cluster browser is updated regardless
         // if it is initially showing
         clusterWindow.ClusterControl.Content = new EnvironmentMonitor.ClusterBrowserViewModel(Ico.DataModel.ClusterManagerModel.Instance);
         (clusterWindow.ClusterControl.Content as EnvironmentMonitor.ClusterBrowserViewModel).SelectClusterCommandModel.Execute(Ico.DataModel.ClusterManagerModel.Instance.PrivateNode);
         // The cluster window's DataContext is the same view model object placed in
         // ClusterControl, on which the select command has just run for PrivateNode.
         clusterWindow.DataContext = clusterWindow.ClusterControl.Content;

         // Any exception from the update check is swallowed, so startup continues whatever it
         // throws.
         try
         {
            AutoUpdate.CheckIfUpdateNeeded(false, true);
         }
         catch
         {
         }

         // A thread created this way is a foreground thread by default, so it keeps the process
         // alive until PerformBackgroundInitialization returns.
         System.Threading.Thread initializationThread = new System.Threading.Thread(new System.Threading.ThreadStart(PerformBackgroundInitialization));
         initializationThread.Start();

         // States are registered before LoadAll runs, because loading can only restore states the
         // manager already holds.
         this.SetupUIStates();
         this.RestoreApplicationState();
      }

      /// <summary>
      /// Null until the constructor has run.
      /// </summary>
      public static MainApplicationWindow Instance
      {
         get { return instance; }
      }

      /// <summary>
      /// Yields null when the job status view's DataContext is not a JobStatusViewModel.
      /// </summary>
      public EnvironmentMonitor.JobStatusViewModel StatusDataContext
      {
         get { return this.TheJobStatusView.DataContext as EnvironmentMonitor.JobStatusViewModel; }
      }

      public static void ExpandStatusArea()
      {
         // Goes through the static instance, so calling it before any window is constructed throws
         // NullReferenceException.
         instance.monitorExpander.IsExpanded = true;
      }

      public static void DisplayStatusAreaJobsView()
      {
      }

      public static void ShowClusterWindow()
      {
         // With an owner set, WPF keeps the cluster window above the main window and minimizes it
         // along with it; Show opens it modelessly.
         MainApplicationWindow.clusterWindow.Owner = Instance;
         if (!MainApplicationWindow.clusterWindow.ShowActivated)
         {
            MainApplicationWindow.clusterWindow.ShowActivated = true;
         }

         MainApplicationWindow.clusterWindow.Show();
      }

      static public void ShowNotifyIconMessage( string message )
      {
         taskbarIconContainer.ShowMessage( message );
      }

      /// <summary>
      /// A pane counts as shown when its actual size has reached its minimum, e.g. MinWidth 50 with
      /// ActualWidth 50 gives true, and 49 gives false.
      /// </summary>
      public void RefreshShowOrHidePaneMenuItems()
      {
         ChangeShowOrHideInspectorState(InspectorColumn.ActualWidth >= InspectorColumn.MinWidth);
         ChangeShowOrHideMediaBrowserState(MediaBrowserColumn.ActualWidth >= MediaBrowserColumn.MinWidth);
         ChangeShowOrHideLibraryState(TaskLibraryRow.ActualHeight >= TaskLibraryRow.MinHeight);
      }

      /// <summary>
      /// Caches the Height and Width properties rather than the actual sizes, so star and auto
      /// units survive a later restore.
      /// </summary>
      public void CacheColumAndRowSizes()
      {
         lastLibraryRowHeight = TaskLibraryRow.Height;
         lastEditorRowHeight = EditorRow.Height;
         lastMediaBrowserColumnWidth = MediaBrowserColumn.Width;
         lastWorkflowEditorColumnWidth = WorkflowEditorColumn.Width;
         lastInspectorColumnWidth = InspectorColumn.Width;
      }

      private void Window_Loaded( object sender, RoutedEventArgs e )
      {
         // The media browser and inspector each have two splitters, and both splitters of a pane
         // feed the same handler.
         this.TaskLibraryAreaSplitter.DragCompleted += new System.Windows.Controls.Primitives.DragCompletedEventHandler(OnTaskLibraryAreaSplitterDragCompleted);
         this.MediaBrowserAreaSplitter.DragCompleted += new System.Windows.Controls.Primitives.DragCompletedEventHandler(this.OnMediaBrowserAreaSplitterDragCompleted);
         this.MediaBrowserActualSplitter.DragCompleted += new System.Windows.Controls.Primitives.DragCompletedEventHandler(this.OnMediaBrowserAreaSplitterDragCompleted);
         this.InspectorAreaSplitter.DragCompleted += new System.Windows.Controls.Primitives.DragCompletedEventHandler(this.OnInspectorAreaSplitterDragCompleted);
         this.InspectorActualSplitter.DragCompleted += new System.Windows.Controls.Primitives.DragCompletedEventHandler(this.OnInspectorAreaSplitterDragCompleted);


         MainApplicationWindowViewModel viewModel = this.DataContext as MainApplicationWindowViewModel;

         // The HWND is created when the window is shown, which is why the handle is read here and
         // not in the constructor.
         IntPtr mainWindowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;

         App.RegisterWindowHandle(mainWindowHandle);
         // The splash screen closes only after the handle has been registered with App.
         App.splash.Close();

         // Show the DEP warning message if it's enabled and when
         // running on systems that support the machine wide policy

         if ((bool)Obratia.Ico.Properties.Settings.Default["warningWindow_DEPException"] == true)
         {
            // The dialog appears only when the settings flag is true and the policy value is 1 or
            // 3; a value of 2 skips it.
            int depSetting = App.DataExecutionPreventionSupportPolicy;
            if (depSetting == 3 || depSetting == 1)
            {
               // set warning window properties
               WarningWindow warningWindow = new Ico.WarningWindow();
               warningWindow.Owner = Ico.MainApplicationWindow.Instance;
               // Passes the dialog the same settings key that was checked above.
               warningWindow.WarningProperty = "warningWindow_DEPException";
               warningWindow.Title = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("DEPDetectedCaption");
               warningWindow.WarningMessage = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("DEPDetectedErrorMessage");

               // A false dialog result shuts the application down and returns, which skips the
               // license update and the cluster notifications below.
               if (warningWindow.ShowDialog().Value == false) 
               {
                  Application.Current.Shutdown();
                  return;
               }
            }
         }


         if (viewModel != null)
         {
            // Background priority queues the license update behind pending input and render work,
            // so Loaded returns before it runs.
            this.Dispatcher.BeginInvoke((ThreadStart) delegate()
            {
               viewModel.UpdateLicenses();
            }, DispatcherPriority.Background);
         }

         // Reached only when the DEP dialog did not shut the application down.
         Obratia.Ico.DataModel.AppHelperDataProvider.Instance.ShowClusterNotifications = true;
      }

      private static void PerformBackgroundInitialization()
      {
         // Reading InspectorFactory.Instance here touches that singleton on the worker thread
         // instead of the UI thread; the console line is the only other effect.
         System.Console.WriteLine("init inspector: "+Inspector.InspectorFactory.Instance.ToString());
      }

      private void Window_Closed( object sender, EventArgs e )
      {
         // Shutting down the application also ends its other open windows, such as the cluster
         // window.
         System.Windows.Application.Current.Shutdown();
      }

      private void Window_Closing( object sender, System.ComponentModel.CancelEventArgs e )
      {
         taskbarIconContainer.HideIcon();
         App app = Application.Current as App;
         // Casts the current application to App and disposes its LicenseUpdater while the window
         // is closing.
         app.LicenseUpdater.Dispose();
      }

      private void OnShowOrHideLibraryCommand(object sender, ExecutedRoutedEventArgs e)
      {}

      private void OnShowOrHideMediaBrowserCommand(object sender, ExecutedRoutedEventArgs e)
      {}

      private void OnShowOrHideInspectorCommand(object sender, ExecutedRoutedEventArgs e)
      {}

      private void OnTaskLibraryAreaSplitterDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
      {
         // A shown library is treated as collapsed once it is dragged to its minimum height or
         // below. A hidden one counts as reopened once its height exceeds the minimum, e.g. with
         // MinHeight 20, height 20 hides it and 21 shows it.
         if (showingLibrary)
         {
            if (TaskLibraryRow.ActualHeight <= TaskLibraryRow.MinHeight)
            {
               ChangeShowOrHideLibraryState(false);
            }
         }
         else
         {
            if (TaskLibraryRow.ActualHeight > TaskLibraryRow.MinHeight )
            {
               ChangeShowOrHideLibraryState(true);
            }
         }
      }

      private void OnInspectorAreaSplitterDragCompleted( object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e )
      {
      }

      private void OnMediaBrowserAreaSplitterDragCompleted( object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e )
      {
      }

      private void OnCanShowOrHideLibraryCommand(object sender, CanExecuteRoutedEventArgs e)
      {
         e.CanExecute = true;
         // Marking the query handled stops further routing, so these commands are always enabled
         // here.
         e.Handled = true;
      }

      private void OnCanShowOrHideMediaBrowserCommand(object sender, CanExecuteRoutedEventArgs e)
      {
         e.CanExecute = true;
         e.Handled = true;
      }

      private void OnCanShowOrHideInspectorCommand(object sender, CanExecuteRoutedEventArgs e)
      {
         e.CanExecute = true;
         e.Handled = true;
      }

      /// <summary>
      /// Reverses CacheColumAndRowSizes, writing each cached length back to the same row or column
      /// it came from.
      /// </summary>
      private void UncacheColumnAndRowSizes()
      {
         MediaBrowserColumn.Width = lastMediaBrowserColumnWidth;
         WorkflowEditorColumn.Width = lastWorkflowEditorColumnWidth;
         InspectorColumn.Width = lastInspectorColumnWidth;
         TaskLibraryRow.Height = lastLibraryRowHeight;
         EditorRow.Height = lastEditorRowHeight;

      }

      private void ChangeShowOrHideLibraryState(bool showingLibrary)
      {
        
      }

      private void ChangeShowOrHideMediaBrowserState(bool showingMediaBrowser)
      {
      }

      private void ChangeShowOrHideInspectorState(bool showingInspector)
      {
      }

      private void OnAddBookmark(object sender, ExecutedRoutedEventArgs e)
      {
         // The routed command is executed against the window, so this forwards it to the library's
         // command model that owns the action.
         Library.LibraryManager.Instance.LibraryViewModel.AddBookmarkCommandModel.OnExecute(sender, e);
      }

      private void OnCanAddBookmark(object sender, CanExecuteRoutedEventArgs e)
      {
         Library.LibraryManager.Instance.LibraryViewModel.AddBookmarkCommandModel.OnQueryEnabled(sender, e);
      }

      protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
      {
         // Saving runs before base.OnClosing raises the Closing event, so state is written even if
         // a Closing handler later cancels the close.
         this.SaveApplicationState();
         base.OnClosing(e);
      }

      private void SaveApplicationState()
      {
         App app = Application.Current as App;
         // Saves every state object that SetupUIStates registered with the application's
         // UIStateManager.
         app.UIStateManager.SaveAll();
      }

      private void RestoreApplicationState()
      {
         App app = Application.Current as App;
         app.UIStateManager.LoadAll();
      }

      private void SetupUIStates()
      {
         App app = Application.Current as App;
         app.UIStateManager.AddUIState(new Ico.UIState.MainWindowState(this));
         app.UIStateManager.AddUIState(new Ico.UIState.MainWindowSplittersState(this));
         app.UIStateManager.AddUIState(new Ico.UIState.MainWindowExpandersState(this));
         app.UIStateManager.AddUIState(new Ico.UIState.WorkflowEditorState(this.workflowEditorWindow.mainGrid));
         app.UIStateManager.AddUIState(new Ico.UIState.ClusterWindowState( MainApplicationWindow.clusterWindow));

         // Takes the first TaskLibrary among the area's children, which is the one added in the
         // constructor; with none present the state receives null.
         Library.TaskLibrary tl = (from p in this.TaskLibraryArea.Children.OfType<Library.TaskLibrary>() select p).FirstOrDefault();
         app.UIStateManager.AddUIState(new Ico.UIState.TaskLibraryState(tl));

         app.UIStateManager.AddUIState(new Ico.EnvironmentMonitor.JobStatusViewState(this.TheJobStatusView));
         app.UIStateManager.AddUIState(new Ico.UIState.StatusPaneState(this.monitorExpander));
      }

      private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
      {
         // Each resize re-fits the job view's workflows column to the new window width.
         this.TheJobStatusView.SnapJobStatusViewWorkflowsColumnWithinWindow();
      }

      private void Instance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
         // Only CurrentCluster changes are acted on; all other property names are ignored.
         if (e.PropertyName.Equals("CurrentCluster"))
         {
            this.UpdateClusterConnectionDataContexts();
         }
      }

      private void UpdateClusterConnectionDataContexts()
      {
         // A null cluster leaves the previous data model in place. Unlike StatusDataContext, the
         // direct cast throws InvalidCastException when the DataContext is some other type.
         if (Obratia.Ico.DataModel.ClusterManagerModel.Instance.CurrentCluster != null)
         {
            ((Ico.EnvironmentMonitor.JobStatusViewModel)this.TheJobStatusView.DataContext).DataModel = Obratia.Ico.DataModel.ClusterManagerModel.Instance.CurrentCluster;
         }
      }

      private void ClearHistory_Click(object sender, RoutedEventArgs e)
      {
         System.Console.WriteLine("Clear History");
         string error;
         // The local lists are cleared only when the control interface clean succeeds and a
         // cluster is selected. Each collection is cleared under the lock object
         // JobStatusViewModel exposes for it, one lock at a time.
         if (!DataModel.ControlInterfaceManager.Instance.CleanHistory(out error))
         {
            MessageBox.Show( "Error: " + error );
         }
         else if (DataModel.ClusterManagerModel.Instance.CurrentCluster != null)
         {
            lock (EnvironmentMonitor.JobStatusViewModel.SubmissionListLock)
            {
               DataModel.ClusterManagerModel.Instance.CurrentCluster.SubmissionDataModels.Clear();
            }
            lock( EnvironmentMonitor.JobStatusViewModel.WorkflowListLock )
            {
               DataModel.ClusterManagerModel.Instance.CurrentCluster.WorkflowDataModels.Clear();
            }
            lock( EnvironmentMonitor.JobStatusViewModel.TaskListLock )
            {
               DataModel.ClusterManagerModel.Instance.CurrentCluster.TaskDataModels.Clear();
            }
         }
      }

      private void NukeState_Click(object sender, RoutedEventArgs e)
      {
         System.Console.WriteLine("Nuke State");
         string error;
         // Unlike ClearHistory_Click, success here clears no local collections; only a failure is
         // reported.
         if (!DataModel.ControlInterfaceManager.Instance.NukeState(out error))
         {
            MessageBox.Show( "Error: " + error );
         }
      }

      private void Preferences_Click(object sender, RoutedEventArgs e)
      {
         PreferencesWindow win = new PreferencesWindow();
         win.Owner = this;
         // ShowDialog blocks until the preferences window is closed.
         win.ShowDialog();
      }

      private void CommandBinding_Executed( object sender, ExecutedRoutedEventArgs e )
      {
         Inspector.InspectorManager.OnExecute(sender, e);
      }

      private void CommandBinding_CanExecute( object sender, CanExecuteRoutedEventArgs e )
      {
         // The inspector manager is queried first, but CanExecute is then forced to true,
         // overriding whatever it set.
         Inspector.InspectorManager.OnQueryEnabled(sender, e);
         e.CanExecute = true;
      }
      private void CommandBindingFind_Executed( object sender, ExecutedRoutedEventArgs e )
      {
         // The dialog opens preset to Unlicensed, and a null dialog result counts the same as a
         // cancel through the ?? operator.
         ChangeLicenseWindow changeLicense = new ChangeLicenseWindow();
         changeLicense.Owner = this;
         changeLicense.License = ChangeLicenseWindow.LicenseType.Unlicensed;

         Nullable<bool> dr = changeLicense.ShowDialog();
         if (dr ?? false)
         {
            string error;

            System.Console.WriteLine("Clearing all licenses");
            // All licenses are cleared before anything is added; if the clear fails, the method
            // returns without adding any license.
            if (!DataModel.ControlInterfaceManager.Instance.ClearLicenses(out error))
            {
               System.Console.WriteLine("Error clearing licenses: " + error);
               return;
            }

            // Each paid tier adds its own code first and then PWE4. A failed tier code is only
            // logged, while a failed PWE4 is logged and ends the method. Example: choosing Pro,
            // where PWE62 fails and PWE4 succeeds, leaves only PWE4 installed.
            switch (changeLicense.License)
            {
            case ChangeLicenseWindow.LicenseType.Unlicensed:
               // Unlicensed adds nothing, so the licenses stay cleared.
               System.Console.WriteLine("We are in demo mode");
               break;
            case ChangeLicenseWindow.LicenseType.Standard:
               System.Console.WriteLine("Trying to add std license");
               if (!DataModel.ControlInterfaceManager.Instance.AddLicense("PWE61", out error))
               {
                  System.Console.WriteLine("Couldn't add PWE61 license: " + error);
               }
               if (!DataModel.ControlInterfaceManager.Instance.AddLicense("PWE4", out error))
               {
                  System.Console.WriteLine("Couldn't add PWE4 license: " + error);
                  return;
               }
               break;
            case ChangeLicenseWindow.LicenseType.Pro:
               System.Console.WriteLine("Trying to add pro license");
               if (!DataModel.ControlInterfaceManager.Instance.AddLicense("PWE62", out error))
               {
                  System.Console.WriteLine("Couldn't add PWE62 license: " + error);
               }
               if (!DataModel.ControlInterfaceManager.Instance.AddLicense("PWE4", out error))
               {
                  System.Console.WriteLine("Couldn't add PWE4 license: " + error);
                  return;
               }
               break;
            case ChangeLicenseWindow.LicenseType.Max:
               System.Console.WriteLine("Trying to add max license");
               if (!DataModel.ControlInterfaceManager.Instance.AddLicense("PWE63", out error))
               {
                  System.Console.WriteLine("Couldn't add PWE63 license: " + error);
               }
               if (!DataModel.ControlInterfaceManager.Instance.AddLicense("PWE4", out error))
               {
                  System.Console.WriteLine("Couldn't add PWE4 license: " + error);
                  return;
               }
               break;
            }
         }
      }

      private void CommandBindingFind_CanExecute( object sender, CanExecuteRoutedEventArgs e )
      {
         // Disabled by default; enabled only when the local node's "private" flag, read with false
         // as the fallback argument, is true.
         e.CanExecute = false;
         if (Obratia.Outrun.Utilities.UserDataHelper.Instance.LocalNodeInfo.getBoolean( "private", false ))
         {
            e.CanExecute = true;
         }
      }
   }
}
