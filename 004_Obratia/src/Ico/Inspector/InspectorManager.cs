/*
 * Holds the single inspector state that the commands and the inspector canvas share. OnExecute,
 * run as a routed command handler, walks up from the keyboard-focused element to the first
 * DataContext that is an IInspectable. It then shows a wait animation and queues Inspect on the
 * thread pool. Inspect runs under a lock and offers to save edits left on the previous
 * file-browser item. It records the new inspectable, its data and a view model built by
 * InspectorFactory, then dispatches to the canvas thread to show that view model and refill the
 * command list. OutrunConfigurationManager_OptionChanged marks edits, handles write-protected
 * templates and rebuilds monitor configurations when a URL's scheme changes. It is detached while
 * new content loads and reattached at Loaded priority.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Input;
using System.Windows;
using Obratia.Ico.DataModel;
using Obratia.Outrun.Ico.ConfigurationLibrary;
using Obratia.Ico.Library;
using Obratia.Outrun.Utilities.Logging;
using Obratia.Ico.FileBrowsing.ViewModel;


namespace Obratia.Ico.Inspector
{
    /// <summary>
    /// The InspectorManager is a shared instance of data that all
    /// inspectors have access to for modifying and setting information.
    /// </summary>
    public sealed class InspectorManager : ViewModelBase
    {
        #region InspectorType enum
        public enum InspectorType
        {
            Standard, 
            Media
        }
        #endregion
		
		private Editor.EditorCanvas designerCanvas;
        /// <summary>
        /// Set to true when Inspect's dispatched callback assigns new content, and back to false by
        /// a Loaded-priority callback queued right after.
        /// </summary>
        private bool isRendering = false;
        /// <summary>
        /// Set by the option-change handler when an inspected plugin configuration changes; cleared
        /// by Save, Revert and at the start of every Inspect call that gets an inspectable.
        /// </summary>
        private bool userHasEdited;
	
        /// <summary>
        /// The item under inspection, the object it returned for inspection, and the view model
        /// built for that object. Inspect writes them, on a thread-pool thread when started from
        /// OnExecute, and the commands read them on the UI thread.
        /// </summary>
        IInspectable currentInspectable;
        object currentDataObject;
        InspectorViewModelBase currentViewModelBase;
        /// <summary>
        /// Static so that every Inspect call, whether from the thread pool or the dispatcher, runs
        /// one at a time, and the Current* properties are never updated by two inspections at once.
        /// </summary>
        private static object lockObject = new object();

        /// <summary>
        /// Gets the inspector canvas.
        /// </summary>
        /// <value>The inspector canvas.</value>
        public InspectorCanvas InspectorCanvas
        {
            get { return inspectorCanvas; }
        }
		
        private InspectorCanvas inspectorCanvas = new InspectorCanvas();
        /// <summary>
        /// Bound list of the current item's commands; it is only cleared and refilled inside
        /// Inspect's dispatched callback, on the canvas's thread.
        /// </summary>
        private ObservableCollection<InspectorCommandViewModel> inspectorCommands = new ObservableCollection<InspectorCommandViewModel>();
        
        #region    --  Singleton  --
        /// <summary>
        /// Constructor
        /// </summary>
        private InspectorManager()
        {
            // Binding the canvas to the manager lets its bindings, such as the command list,
            // resolve against this instance.
            InspectorCanvas.DataContext = this;
            // Until something is inspected, the canvas shows the translated "NothingToInspect"
            // text; Inspect reuses the same placeholder when it has no view model.
            InspectorCanvas.ContentHolder.Content = new TextOnlyInspectorViewModel() { Text = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("NothingToInspect") };
            
        }

        /// <summary>
        /// Created once by the type initializer, which also runs the private constructor above that
        /// sets up the canvas.
        /// </summary>
        static readonly InspectorManager instance = new InspectorManager();

        /// <summary>
        /// Get the singleton instance
        /// </summary>
        /// <value>The instance.</value>
        public static InspectorManager Instance
        {
            get
            {
                return instance;
            }
        }	

        /// <summary>
        /// Gets or sets the designer canvas.
        /// </summary>
        /// <value>The designer canvas.</value>
        public Editor.EditorCanvas DesignerCanvas
        {
            get { return designerCanvas; }
            set
            {
                this.designerCanvas = value;
            }
        }
		
        /// <summary>
        /// Gets or sets a value indicating whether this instance is rendering.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is rendering; otherwise, <c>false</c>.
        /// </value>
        public bool IsRendering
        {
            get { return isRendering; }
            set { isRendering = value; }
        }
        #endregion


        #region    --  Methods --
        /// <summary>
        /// Called when [execute].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        public static void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // If nothing has focus, or the focused element is not a FrameworkElement, the cast
            // gives null and the method returns without inspecting.
            FrameworkElement element =  Keyboard.FocusedElement as FrameworkElement;
            IInspectable inspectable = null;
			

            if (element != null)
            {
                // Follows the logical Parent chain, so the nearest ancestor whose DataContext is
                // an IInspectable wins, and the walk stops at an element with no FrameworkElement
                // parent.
                while (element != null)
                {
                    if (element.DataContext is IInspectable)
                    {
                        inspectable = element.DataContext as IInspectable;
                        break;
                    }

                    element = element.Parent as FrameworkElement;
                }
            }

            if (inspectable == null)
            {
                //No inspectable data
                return;
            }

            object data = inspectable.GetDataForInspection();
            // The comparison is by reference, so a new object with the same content is still
            // inspected. GetDataForInspection is called here on the UI thread and again inside
            // Inspect.
            if (Instance.CurrentDataObject == data)
            {
                //Already inspecting that data
                return;
            }

            // The wait animation stays until Inspect's dispatched callback replaces it with the
            // new view model or the placeholder.
            Instance.InspectorCanvas.ContentHolder.Content =  new WaitAnimation();
            // The focused inspectable is passed as the work item's state; Inspect casts it back
            // and treats anything else as null.
            ThreadPool.QueueUserWorkItem(new WaitCallback(Inspect), inspectable);
        }

        public bool UserHasEdited
        {
            get { return userHasEdited; }
            set { userHasEdited = value; }
        }

        
        internal IInspectable CurrentInspectable
        {
            get { return currentInspectable; }
            set { currentInspectable = value; }
        }

        public object CurrentDataObject
        {
            get { return currentDataObject; }
            set { currentDataObject = value; }
        }

        public InspectorViewModelBase CurrentViewModelBase
        {
            get { return currentViewModelBase; }
            set { currentViewModelBase = value; }
        }

        /// <summary>
        /// Update the inspectorCanvas with data from the specified inspectable object
        /// </summary>
        /// <param name="state"></param>
        private static void Inspect(object state)
        {
            lock (lockObject)
            {
                IInspectable inspectable = state as IInspectable;
                object contentObject = null;

                //Update Inspectable
                if (inspectable != null)
                {
                    //Check if last inspected item needs to be saved...

                    if (Instance.CurrentInspectable is FileBrowserFileViewModel &&
                        Instance.CurrentInspectable != inspectable &&
                        Instance.UserHasEdited)
                    {
                        // Reached only when moving away from a different file-browser item with
                        // edits. No puts the saved copy back into that item's data, and Yes saves
                        // the edited object to the item's local path.
                        MessageBoxResult result = MessageBox.Show("You have unsaved changes, would you like to Save?", "Save Changes", MessageBoxButton.YesNo);
                        if (result == MessageBoxResult.No)
                        {
                            (Instance.CurrentInspectable as FileBrowserFileViewModel).FileBrowserFileModel.Data.Data = Instance.CurrentViewModelBase.DataObjectCopy as PluginConfigurationModel;
                        }
                        else
                        {
                            LibraryManager.Instance.SavePluginConfiguration(Instance.CurrentDataObject as PluginConfigurationModel, (Instance.CurrentInspectable as FileBrowserFileViewModel).Url.LocalPath);
                        }
                    }

                    // Cleared for every new inspection, whatever was answered above.
                    Instance.UserHasEdited = false;

                    try
                    {
                        // Assigned before the data is fetched, so if GetDataForInspection throws,
                        // CurrentInspectable already refers to the new item while
                        // CurrentViewModelBase keeps the previous view model.
                        Instance.CurrentInspectable = inspectable;

                        object inspectionData = inspectable.GetDataForInspection();

                        Instance.CurrentDataObject = inspectionData;

                        // InspectorFactory chooses the view model from the data object; that view
                        // model becomes both the shared CurrentViewModelBase and the content to
                        // display.
                        InspectorViewModelBase inspectorViewModel = InspectorFactory.Instance.CreateInspectorViewModel(inspectionData);
                        Instance.CurrentViewModelBase = inspectorViewModel;
                        contentObject = inspectorViewModel;

                        if (inspectionData is SourcePluginConfigurationModel && (inspectionData as SourcePluginConfigurationModel).FileList.Count > 0)
                        {
                            // The first file's URL, with "%3a" turned into ":", must parse as an
                            // absolute Uri. If it does not, the catch below clears
                            // CurrentDataObject, although the view model already held in
                            // contentObject is still shown.
                            Uri test = new Uri(((inspectionData as SourcePluginConfigurationModel).FileList[0].UrlModel.Url).Replace("%3a",":"), UriKind.Absolute);
                            
                        }
                    }
                    catch (Exception e)
                    {
                        // contentObject remains null when the failure comes before the view model
                        // is built, so the placeholder text is shown instead.
                        Instance.CurrentDataObject = null;
                        Logger.Log(Logger.LogLevel.Error, "Failed to get datamodel from inspectable: " + e);
                    }
                }

                //This is a closure
                IInspectable inspectableInstance = Instance.CurrentInspectable;
                

                //Dispatch Canvas Contents
                Instance.InspectorCanvas.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new ThreadStart(() =>
                    {
                        // This lambda runs later on the canvas's dispatcher, capturing
                        // contentObject and inspectableInstance as they were when Inspect queued
                        // it.
                        if (contentObject == null)
                        {
                            contentObject = new TextOnlyInspectorViewModel() { Text = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("NothingToInspect") };
                        }

                        // The bound collection is cleared and refilled here, on the canvas's
                        // thread, rather than in the locked part above.
                        Instance.InspectorCommands.Clear();

                        try
                        {
                            // If Inspect was called with null before anything had been inspected,
                            // inspectableInstance is null; the resulting exception is logged as a
                            // warning and the list stays empty.
                            List<InspectorCommandViewModel> inspectorCommands = inspectableInstance.GetInspectorCommands();
                            if (inspectorCommands != null && inspectorCommands.Count > 0)
                            {
                                foreach (InspectorCommandViewModel command in inspectorCommands)
                                {
                                    Instance.InspectorCommands.Add(command);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Log(Logger.LogLevel.Warning, "Failed to get inspector commands: " + e);
                        }

                        Instance.IsRendering = true;

                        // Replaces the wait animation, or the previous content, with the new view
                        // model or the placeholder.
                        Instance.InspectorCanvas.ContentHolder.Content = contentObject;

                        //Remove ourselves for event during reload...
                        InspectorFactory.Instance.OutrunConfigurationManager.OptionChanged -= new OptionChanged(Instance.OutrunConfigurationManager_OptionChanged);
							
                        // The handler was detached just before this, so option changes raised
                        // while the new content is bound do not count as edits. Loaded priority is
                        // lower than Normal, so reattaching waits until the new content has been
                        // laid out. Each detach builds a new delegate for the same target and
                        // method, so it removes the one attached earlier.
                        Instance.InspectorCanvas.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded,
                            new ThreadStart(() =>
                            {
                                Instance.IsRendering = false;

                                //Register back in...
                                InspectorFactory.Instance.OutrunConfigurationManager.OptionChanged += new OptionChanged(Instance.OutrunConfigurationManager_OptionChanged);
                            }));
                    }));
            }
        }

        /// <summary>
        /// Queues Inspect on the calling thread's dispatcher instead of the thread pool;
        /// CurrentInspectable is read when the callback runs, not when it is queued.
        /// </summary>
        public void ReloadCurrentInspectabel()
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded,
                new ThreadStart(() =>
                {
                    Inspect(CurrentInspectable);
                }));
        }

        void OutrunConfigurationManager_OptionChanged(object sender, ConfigurationEventArgs e)
        {
            // For a file-browser item, an edit to a write-protected template is undone and the
            // user is asked about a copy; any other edit only sets UserHasEdited.
            if (CurrentDataObject is PluginConfigurationModel &&
                CurrentInspectable is FileBrowserFileViewModel)
            {
                PluginConfigurationModel dataObject = CurrentDataObject as PluginConfigurationModel;
                FileBrowserFileViewModel fileBrowserViewModel = CurrentInspectable as FileBrowserFileViewModel;

                // The handler is detached first so that restoring the copy does not raise further
                // option changes. It is attached again either by the re-inspection below, through
                // Inspect's Loaded callback, or directly when the dialog save succeeds.
                if (dataObject.IsWriteProtected)
                {
                    ////Remove ourselves for event during reload...
                    InspectorFactory.Instance.OutrunConfigurationManager.OptionChanged -= new OptionChanged(Instance.OutrunConfigurationManager_OptionChanged);

                    CurrentViewModelBase.UpdateDataObjectCopy();

                    // From here on, dataObject is the copy, and that copy is what the prompt below
                    // saves or restores.
                    dataObject = CurrentViewModelBase.DataObjectCopy as PluginConfigurationModel;

                    // The prompt is deferred to Loaded priority, so it appears after the current
                    // option change has finished being handled.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded,
                        new ThreadStart(delegate()
                        {
                            MessageBoxResult result = MessageBox.Show("This template is write protected. Would you like to save an editable copy?", "System Template", MessageBoxButton.YesNo);
                            if (result == MessageBoxResult.Yes)
                            {
                                // When the save dialog reports success, only the handler is
                                // reattached and the item is not re-inspected. Otherwise the copy
                                // is put back into the item and the item is inspected again.
                                if (!LibraryManager.Instance.SavePluginConfigurationWithDialog(dataObject, true))
                                {
                                    fileBrowserViewModel.FileBrowserFileModel.Data.Data = dataObject;
                                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded,
                                        new ThreadStart(() =>
                                        {
                                            Inspect(fileBrowserViewModel);
                                        }));
                                }
                                else
                                {
                                    InspectorFactory.Instance.OutrunConfigurationManager.OptionChanged += new OptionChanged(Instance.OutrunConfigurationManager_OptionChanged);
                                }
                            }
                            else
                            {
                                fileBrowserViewModel.FileBrowserFileModel.Data.Data = dataObject;
                                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded,
                                    new ThreadStart(() =>
                                    {
                                        Inspect(fileBrowserViewModel);
                                    }));
                            }
                        }));
                    // Returning here skips marking the item as edited and skips the monitor
                    // handling below.
                    return;
                }

                UserHasEdited = true;
            }
            else if (CurrentDataObject is PluginConfigurationModel && CurrentInspectable is Editor.WorkflowEditorViewModel)
            {
                // A plugin configuration in the workflow editor has no write-protection check; any
                // change marks it edited.
                UserHasEdited = true;
            }

            if (CurrentDataObject is MonitorPluginConfigurationModel)
            {
                try
                {
                    Option option = sender as Option;
                    // Only the option with this id triggers a rebuild, and only when the handler's
                    // sender is that Option.
                    if (option.Id == "manager-configuration{url}")
                    {
                        string newPath = option.Value.StringValue.Substring(0, option.Value.StringValue.IndexOf(':'));
                        string oldPath = (e.OldValue as string).Substring(0, (e.OldValue as string).IndexOf(':'));


                        if (newPath != oldPath)
                        {
                            // A new configuration is built only when the scheme changes to ftp,
                            // smb or file; for example, file to ftp rebuilds it, while ftp to
                            // another scheme does not.
                            if (newPath == "ftp" || newPath == "smb" || newPath == "file")
                            {
                                //Cant change this while manager is saving itself...
                                MonitorPluginConfigurationModel monitorConfigModel = AppHelperDataProvider.Instance.GetMonitorFromUrl(option.Value.StringValue);
                                // The rebuilt configuration keeps the display name of the one it
                                // replaces.
                                monitorConfigModel.Name = (CurrentDataObject as MonitorPluginConfigurationModel).Name;
                                CurrentInspectable.SetInspectableData(monitorConfigModel);

                                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded,
                                    new ThreadStart(() =>
                                    {
                                        Inspect(CurrentInspectable);
                                        // Inspect clears UserHasEdited, so the flag is set again
                                        // after the re-inspection to keep Save and Revert enabled.
                                        UserHasEdited = true;
                                    }));
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }
        #endregion
       
        /// <summary>
        /// Called when [query enabled].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        public static void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // The inspect command is always enabled; OnExecute itself returns early when there is
            // nothing new to inspect.
            e.CanExecute = true;
            e.Handled = true;
        }
		
        /// <summary>
        /// Gets the inspector commands.
        /// </summary>
        /// <value>The inspector commands.</value>
        public ObservableCollection<InspectorCommandViewModel> InspectorCommands
        {
            get { return inspectorCommands; }
        }
    }
}
