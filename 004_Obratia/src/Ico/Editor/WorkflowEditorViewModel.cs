/*
 * Acts as the view model behind the workflow designer canvas. The constructor builds WPF command
 * bindings for editing, file, submission and node-creation commands, registers them as class
 * bindings on host element types and adds all but select-all to its own CommandBindings. Query
 * handlers derive CanExecute from the canvas contents, the selection or the cluster connection.
 * Execute handlers add template nodes, delete, undo, export, save or submit through NodeHelper and
 * ClusterManagerModel. Editor state round-trips through a submission file in the roaming
 * application data folder. As IInspectable it hands the inspector the selected node's data and
 * Revert/Save As commands.
 */
namespace Obratia.Ico.Editor
{
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Obratia.Ico.CustomControls;
    using Obratia.Ico.DataModel;
    using Obratia.Ico.EnvironmentMonitor;
    using Obratia.Ico.FileBrowsing;
    using Obratia.Ico.Inspector;
    using Obratia.Ico.Preview;
    using Obratia.Ico.Properties;
    using Obratia.Outrun;
    using Obratia.Outrun.Utilities.Logging;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The ViewModel for the Workflow Editor (aka DesignerCanvas).
    /// </summary>
    public class WorkflowEditorViewModel : ViewModelBase, IInspectable
    {
        /// <summary>
        /// A command to handle selections from the Content Chooser dialog.
        /// </summary>
        public class ContentChooserCommand : CommandModelBase
        {
            /// <summary>
            /// Passes the owning view model to CommandModelBase, which exposes it to these nested
            /// commands through _viewModel.
            /// </summary>
            public ContentChooserCommand(WorkflowEditorViewModel workflowEditorViewModel)
                : base(workflowEditorViewModel)
            {
            }

            public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
            {            
            }

            /// <summary>
            /// Always enabled, and marks the query handled so the routed CanExecute search stops at
            /// this handler.
            /// </summary>
            public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clears the workflow editor.
        /// </summary>
        public class ClearCommand : CommandModelBase
        {
            /// <summary>
            /// Passes the owning view model to CommandModelBase; OnExecute and OnQueryEnabled read
            /// it back through _viewModel and cast it to this class.
            /// </summary>
            public ClearCommand(WorkflowEditorViewModel workflowEditorViewModel)
                : base(workflowEditorViewModel)
            {
            }

            /// <summary>
            /// Asks for confirmation with localized text and clears the canvas only on Yes. Unlike
            /// OnClearEditor, it leaves SubmissionName and Priority as they are.
            /// </summary>
            public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
            {
                // MessageBox.Show blocks until the user answers. Both strings come from the
                // translation manager, so the dialog follows the current UI language.
                MessageBoxResult result = MessageBox.Show(Obratia.Ico.TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("ClearWorkflowEditorMessage"),
                                                          Obratia.Ico.TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("ClearWorkflowEditorHeader"),
                                                          MessageBoxButton.YesNo,
                                                          MessageBoxImage.Exclamation);

                // Closing the dialog without choosing Yes returns No, so nothing is removed.
                if (result == MessageBoxResult.Yes)
                {
                    // The constructor only accepts a WorkflowEditorViewModel, so this cast
                    // recovers that owner from the base class field.
                    var viewModel = _viewModel as WorkflowEditorViewModel;
                    viewModel.EditorCanvas.RemoveAll();
                }

                // registered with the commands end up getting picked up and called multiple times.
                e.Handled = true;
            }

            /// <summary>
            /// Enabled only while the canvas holds at least one GraphNode that is not a
            /// PlaceholderNode. A canvas holding nothing but placeholders counts as empty.
            /// </summary>
            public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
            {
                var viewModel = _viewModel as WorkflowEditorViewModel;
                // OfType skips canvas children that are not graph nodes, such as other UI
                // elements, before placeholders are filtered out.
                var nodes = viewModel.EditorCanvas.Children.OfType<GraphNode>().Where(node => !(node is PlaceholderNode)).ToList();
                e.CanExecute = (nodes.Count > 0);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Starts as the localized DefaultWorkflowName resource. This name goes into submission
        /// packets, export dialogs and the saved state file.
        /// </summary>
        private string submissionName = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource(@"DefaultWorkflowName");
        /// <summary>
        /// Created once in the constructor and exposed read-only through
        /// ContentChooserCommandModel.
        /// </summary>
        private CommandModelBase contentChooserCommandModel;
        private UIElement currentContent;
        /// <summary>
        /// Backing store for EditorCanvas. The handlers use this field and the property
        /// interchangeably, so both always refer to the same canvas.
        /// </summary>
        private EditorCanvas editorCanvas;
        /// <summary>
        /// Created once in the constructor and exposed read-only through ClearCommandModel.
        /// </summary>
        private CommandModelBase clearCommandModel;
        /// <summary>
        /// Starts at 0. The Priority setter only stores a value after
        /// PrioritySlider.ValidatePriorityRange has clamped it.
        /// </summary>
        private int priority;

        /// <summary>
        /// The canvas must be assigned first because every handler bound below reads it. Each
        /// binding is registered twice: once as a class binding, so routed commands raised anywhere
        /// inside an instance of the host type reach these handlers, and once in this object's
        /// CommandBindings. Class bindings are static and accumulate, so every extra instance of
        /// this view model adds another set of handlers.
        /// </summary>
        public WorkflowEditorViewModel(EditorCanvas editorCanvas)
        {
            EditorCanvas = editorCanvas;

            contentChooserCommandModel = new ContentChooserCommand(this);
            clearCommandModel = new ClearCommand(this);

            // DELETE COMMAND
            CommandBinding deleteCommandBinding = new CommandBinding(
                                                    ApplicationCommands.Delete,
                                                    DeleteOnExecute,
                                                    DeleteOnQueryEnabled);
            // Delete is bound on SourceNodeViewModel, so it only fires when the Delete command is
            // routed through one of those node elements.
            CommandManager.RegisterClassCommandBinding(typeof(SourceNodeViewModel), deleteCommandBinding);
            // The instance collection keeps a reference to the same binding that was registered at
            // class level.
            this.CommandBindings.Add(deleteCommandBinding);

            // CLEAR EDITOR
            CommandBinding clearEditorBinding = new CommandBinding(
                                                ApplicationCommands.New,
                                                new ExecutedRoutedEventHandler(OnClearEditor),
                                                new CanExecuteRoutedEventHandler(OnCanClearEditor));
            // ApplicationCommands.New is mapped to clearing the editor rather than opening a new
            // window.
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), clearEditorBinding);
            this.CommandBindings.Add(clearEditorBinding);

            // SAVE AS WORKFLOW
            CommandBinding saveWorkflowBinding = new CommandBinding(IcoCommands.SaveAsWorkflowCommand,
                                                                    SaveAsWorkflowOnExecute,
                                                                    SaveAsWorkflowOnQueryEnabled);
            // Save As Workflow is enabled only while the canvas holds a real node; see
            // SaveAsWorkflowOnQueryEnabled.
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), saveWorkflowBinding);
            this.CommandBindings.Add(saveWorkflowBinding);

            // SAVE AS TASK
            CommandBinding saveTaskBinding = new CommandBinding(IcoCommands.SaveAsTaskCommand,
                                                                SaveAsTaskOnExecute,
                                                                SaveAsTaskOnQueryEnabled);
            // Save As Task depends on there being exactly one selected node; see
            // SaveAsTaskOnQueryEnabled.
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), saveTaskBinding);
            this.CommandBindings.Add(saveTaskBinding);

            // OPEN
            CommandBinding openBinding = new CommandBinding(
                                                ApplicationCommands.Open,
                                                new ExecutedRoutedEventHandler(OpenOnExecute),
                                                new CanExecuteRoutedEventHandler(OpenOnQueryEnabled));
            // Open imports either a full submission or a single task or source file into the
            // canvas.
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), openBinding);
            this.CommandBindings.Add(openBinding);

            // EXPORT WORKFLOW
            CommandBinding exportWorkflowBinding = new CommandBinding(
                                                IcoCommands.ExportWorkspaceCommand,
                                                ExportWorkspaceOnExecute,
                                                ExportWorkspaceOnQueryEnabled);
            // Exports the whole graph as a workflow file, with no library entry involved.
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), exportWorkflowBinding);
            this.CommandBindings.Add(exportWorkflowBinding);

            // Export Task
            CommandBinding exportTaskBinding = new CommandBinding(
                                                IcoCommands.ExportTaskCommand,
                                                ExportTaskOnExecute,
                                                ExportTaskOnQueryEnabled);
            // Exports only the single selected node's configuration.
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), exportTaskBinding);
            this.CommandBindings.Add(exportTaskBinding);

            // UNDO
            CommandBinding undoCommandBinding = new CommandBinding(
                                                    ApplicationCommands.Undo,
                                                    UndoOnExecute,
                                                    UndoOnQueryEnabled);
            // Undo and Redo are bound on DragDropScrollViewer, so they apply when the command
            // routes through that scroll viewer rather than through the main window.
            CommandManager.RegisterClassCommandBinding(typeof(DragDropScrollViewer), undoCommandBinding);
            this.CommandBindings.Add(undoCommandBinding);

            // REDO
            CommandBinding redoCommandBinding = new CommandBinding(
                                                    ApplicationCommands.Redo,
                                                    RedoOnExecute,
                                                    RedoOnQueryEnabled);
            CommandManager.RegisterClassCommandBinding(typeof(DragDropScrollViewer), redoCommandBinding);
            this.CommandBindings.Add(redoCommandBinding);

            // NEW ENCODER 
            CommandBinding newEncoderCommandBinding = new CommandBinding(
                                                    IcoCommands.NewEncoderCommand,
                                                    NewEncoderOnExecute,
                                                    NewEncoderOnQueryEnabled);
            // New Encoder drops a template encoder onto the first placeholder slot under the
            // source node.
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), newEncoderCommandBinding);
            this.CommandBindings.Add(newEncoderCommandBinding);

            // SUBMIT COMMAND
            CommandBinding submitCommandBinding = new CommandBinding(
                                                    IcoCommands.SubmitCommand,
                                                    SubmitOnExecute,
                                                    SubmitOnQueryEnabled);
            // Submit is enabled only when a connected cluster exists and NodeHelper.CanSubmit
            // accepts the graph.
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), submitCommandBinding);
            this.CommandBindings.Add(submitCommandBinding);

            // SUBMIT MBR COMMAND
            CommandBinding submitMBRCommandBinding = new CommandBinding(
                                                    IcoCommands.SubmitMBRCommand,
                                                    SubmitMBROnExecute,
                                                    SubmitMBROnQueryEnabled);
            // This binding has the same enablement rule as Submit but sends the graph through
            // SubmitMBRWorkflowFromGraph.
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), submitMBRCommandBinding);
            this.CommandBindings.Add(submitMBRCommandBinding);

            // SHOW PREVIEW COMMAND
            CommandBinding showPreviewCommandBinding = new CommandBinding(
                                                                         IcoCommands.ShowPreviewCommand,
                                                                         ShowPreviewOnExecute,
                                                                         ShowPreviewOnQueryEnabled);
            // Preview needs a connected cluster and exactly one selected encoder.
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), showPreviewCommandBinding);
            this.CommandBindings.Add(showPreviewCommandBinding);

            // SET AS DEPLOYMENT FOR ALL ENCODERS
            CommandBinding setAsDeploymentCommandBinding = new CommandBinding(
                                                    IcoCommands.SetAsDeploymentForAllEncodersCommand,
                                                    SetAsDeploymentForAllEncodersOnExecute,
                                                    SetAsDeploymentForAllEncodersOnQueryEnabled);
            // Applies the single selected destination to every encoder in the graph.
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), setAsDeploymentCommandBinding);
            this.CommandBindings.Add(setAsDeploymentCommandBinding);

            // NEW FILELIST
            CommandBinding NewFileListCommandBinding = new CommandBinding(IcoCommands.NewFileListCommand, new ExecutedRoutedEventHandler(OnNewFileListCommand), new CanExecuteRoutedEventHandler(OnCanCreateNewFileList));
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), NewFileListCommandBinding);
            this.CommandBindings.Add(NewFileListCommandBinding);

            // NEW MONITOR
            CommandBinding newMonitorCommandBinding = new CommandBinding(IcoCommands.NewMonitorCommand, new ExecutedRoutedEventHandler(OnNewMonitorCommand), new CanExecuteRoutedEventHandler(OnCanCreateNewMonitorCommand));
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), newMonitorCommandBinding);
            this.CommandBindings.Add(newMonitorCommandBinding);

            // NEW ISEQ
            CommandBinding newIseqCommandBinding = new CommandBinding(IcoCommands.NewIseqCommand, new ExecutedRoutedEventHandler(OnNewIseqCommand), new CanExecuteRoutedEventHandler(OnCanCreateNewIseqCommand));
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), newIseqCommandBinding);
            this.CommandBindings.Add(newIseqCommandBinding);

            // NEW DESKTOP DEPLOYMENT
            CommandBinding NewDesktopDeploymentCommandBinding = new CommandBinding(IcoCommands.NewDesktopDeploymentCommand, new ExecutedRoutedEventHandler(OnNewFolderCommand), new CanExecuteRoutedEventHandler(OnCanCreateDesktopDeploymentCommand));
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), NewDesktopDeploymentCommandBinding);
            this.CommandBindings.Add(NewDesktopDeploymentCommandBinding);

            // NEW YOUTUBE DEPLOYMENT
            CommandBinding newYouTubeDeploymentCommandBinding = new CommandBinding(IcoCommands.NewYouTubeCommand, new ExecutedRoutedEventHandler(OnNewYouTubeCommand), new CanExecuteRoutedEventHandler(OnCanCreateNewYouTubeCommand));
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), newYouTubeDeploymentCommandBinding);
            this.CommandBindings.Add(newYouTubeDeploymentCommandBinding);

            // SELECT ALL
            CommandBinding selectAllCommandBinding = new CommandBinding(ApplicationCommands.SelectAll, new ExecutedRoutedEventHandler(OnSelectAllCommand), new CanExecuteRoutedEventHandler(OnCanSelectAllCommand));
            // Select All is only registered at class level on the main window and is not added to
            // this instance's CommandBindings.
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), selectAllCommandBinding);
        }

        /// <summary>
        /// A constant with no backing state; every read returns true.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return true;
            }
        }

        public CommandModelBase ContentChooserCommandModel
        {
            get { return contentChooserCommandModel; }
        }

        /// <summary>
        /// Raises a change notification only when the stored reference actually changes. The setter
        /// is private, so outside code can only observe this value.
        /// </summary>
        public UIElement CurrentContent
        {
            get { return currentContent; }
            private set
            {
                if (currentContent != value)
                {
                    currentContent = value;
                    SendPropertyChanged("CurrentContent");
                }
            }
        }

        /// <summary>
        /// A plain property that raises no change notification, so bindings won't see it if the
        /// canvas is replaced after construction.
        /// </summary>
        public EditorCanvas EditorCanvas
        {
            get { return editorCanvas; }
            set { editorCanvas = value; }
        }

        /// <summary>
        /// The string comparison is by value, so assigning an equal name raises no PropertyChanged
        /// event.
        /// </summary>
        public string SubmissionName
        {
            get { return submissionName; }
            set
            {
                if (submissionName != value)
                {
                    submissionName = value;
                    SendPropertyChanged("SubmissionName");
                }
            }
        }

        /// <summary>
        /// Gets and sets the priority of the submission
        /// </summary>
        public int Priority
        {
            get
            {
                return priority;
            }
            set
            {
                // The incoming value is clamped first, and the clamped result is what gets
                // compared and stored. Assigning an out-of-range value therefore stores whatever
                // ValidatePriorityRange returns, cast back to int.
                value = (int)PrioritySlider.ValidatePriorityRange(value);

                if (priority != value)
                {
                    priority = value;
                    SendPropertyChanged("Priority");
                }
            }
        }

        /// <summary>
        /// To support inspector binding to the workflow priority slider
        /// </summary>
        public bool IsMonitor
        {
            // The setter discards its value, so a two-way inspector binding can never make the
            // workflow count as a monitor.
            get { return false; }
            set { }
        }

        /// <summary>
        /// To support inspector binding to the workflow priority slider
        /// </summary>
        public PrioritySlider.MonitorContext WorkflowPriorityContext
        {
            // The getter always reports ShowNewJobValue and the setter discards its input, which
            // keeps the workflow slider fixed in that context.
            get { return PrioritySlider.MonitorContext.ShowNewJobValue; }
            set { }
        }

        public CommandModelBase ClearCommandModel
        {
            get { return clearCommandModel; }
        }

        /// <summary>
        /// Delegates to the canvas's own history; UndoOnQueryEnabled gates this on CanUndo.
        /// </summary>
        public void UndoOnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            EditorCanvas.Undo();
        }

        /// <summary>
        /// Mirrors EditorCanvas.CanUndo and always marks the query handled, so no outer binding
        /// gets the chance to enable Undo.
        /// </summary>
        public void UndoOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (EditorCanvas.CanUndo())
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Delegates to the canvas's redo history; RedoOnQueryEnabled gates this on CanRedo.
        /// </summary>
        public void RedoOnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            EditorCanvas.Redo();
        }

        /// <summary>
        /// Mirrors EditorCanvas.CanRedo and always marks the query handled.
        /// </summary>
        public void RedoOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (EditorCanvas.CanRedo())
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Builds an encoder node from the default encoder template, then drops it on the first
        /// child of the source node that is a placeholder, scanning in child order. If no child is
        /// a placeholder, the node is created but the loop drops nothing.
        /// </summary>
        public void NewEncoderOnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // create default encoder node
            string strPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // The template path is resolved next to the assembly. For example, an assembly in
            // C:\App gives C:\App\resources\DefaultTemplates\Encoders\Untitled.epitask.
            PluginConfigurationModel pluginModel = AppHelperDataProvider.Instance.CreatePluginConfigurationModelFromUrl(new UrlModel() { LocalPath = System.IO.Path.Combine(strPath, "resources\\DefaultTemplates\\Encoders\\Untitled.epitask") });
            GraphNode node = editorCanvas.CreateGraphNode(GraphNode.NodeTypes.encoder, false, pluginModel);

            // LINQ Last throws InvalidOperationException if the source node has no children, so
            // this line needs at least one child under the root.
            editorCanvas.SetActiveTarget(editorCanvas.SourceNode.Children.Last());
            foreach (GraphNode child in InspectorManager.Instance.DesignerCanvas.SourceNode.Children)
            {
                if (child.IsPlaceholder)
                {
                    editorCanvas.SetActiveTarget(child);
                    editorCanvas.DropGraphNode(node);
                    break;
                }
            }
        }

        /// <summary>
        /// Always enabled; this command has no graph precondition.
        /// </summary>
        public void NewEncoderOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Serializes the selected node's configuration and saves the bytes through a file dialog.
        /// Any exception, including a DataContext that isn't a PluginConfigurationModel, is logged
        /// and reported in a generic message box.
        /// </summary>
        public void ExportTaskOnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // ExportTaskOnQueryEnabled only enables this command with exactly one selected
                // node, so index 0 is that node. If its DataContext is another type, the as-cast
                // yields null and the next line throws into the catch.
                PluginConfigurationModel pluginConfigurationModel = editorCanvas.SelectedNodes[0].DataContext as PluginConfigurationModel;

                // Write the name text field in the attributes
                pluginConfigurationModel.ValuesProperty.getProperties("configuration").@set("name", pluginConfigurationModel.Name);

                Obratia.Outrun.Properties submission;
                // WriteConfiguration fills submission through the out parameter; the serialized
                // bytes are read from its file-content property.
                AppHelperDataProvider.Instance.WriteConfiguration(pluginConfigurationModel.ValuesProperty, out submission, pluginConfigurationModel.PluginType);
                PropertyBinary fileContent = submission.getProperty("file-content") as PropertyBinary;

                // The save dialog uses the configuration's Name as the suggested file name and the
                // task extension and filter from the resources.
                LocalFileHelpMethods.SaveFileWithDialog(fileContent.Value,
                    "Export Task to File.",
                    pluginConfigurationModel.Name,
                    Resources.TaskFileExt,
                    Resources.TaskFileFilter);
            }
            catch (Exception ex)
            {
                // Concatenating the exception writes its full ToString output, including the stack
                // trace, to the log.
                Logger.Log(Logger.LogLevel.Error, "Failed to export task : " + ex);
                MessageBox.Show("Failed to export task!");
            }
        }

        /// <summary>
        /// Enabled only when exactly one node is selected; zero or several selected nodes disable
        /// export.
        /// </summary>
        public void ExportTaskOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (editorCanvas.SelectedNodes.Count == 1)
            {
                e.CanExecute = true;
                e.Handled = true;
                return;
            }
            else
            {
                e.CanExecute = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Builds a submission packet from the whole graph under SourceNode and saves its
        /// serialized bytes through a file dialog. Failures are logged and shown.
        /// </summary>
        public void ExportWorkspaceOnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The packet gets Priority minus 2, so an editor priority of 0 is written as -2
                // and a priority of 3 as 1. The last argument is a literal 0.
                Properties submission = NodeHelper.CreateSubmissionPacket(EditorCanvas.SourceNode,
                                                                            ClusterManagerModel.Instance.CurrentCluster,
                                                                            SubmissionName,
                                                                            Priority - 2,
                                                                            0);
                Properties output;
                AppHelperDataProvider.Instance.WriteSubmission(submission, out output);
                // WriteSubmission returns the serialized packet in output, and the file-content
                // property carries the bytes to save.
                PropertyBinary fileContent = output.getProperty("file-content") as PropertyBinary;

                // SubmissionName becomes the suggested file name in the save dialog.
                LocalFileHelpMethods.SaveFileWithDialog(fileContent.Value,
                    "Export Workflow to File.",
                    SubmissionName,
                    Resources.WorkflowFileExt,
                    Resources.WorkflowFileFilter);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogLevel.Error, "Failed to export Workflow : " + ex);
                MessageBox.Show("Failed to export Workflow!");
            }
        }

        /// <summary>
        /// Enabled only when at least one non-placeholder GraphNode sits directly in the canvas
        /// children.
        /// </summary>
        public void ExportWorkspaceOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            List<GraphNode> nodes = editorCanvas.Children.OfType<GraphNode>().Where(child => !(child is PlaceholderNode)).ToList();

            bool bEnabled = (nodes.Count > 0);
            e.CanExecute = bEnabled;
            e.Handled = true;
        }

        /// <summary>
        /// Records one undo step before the loop, so a whole multi-node delete is reverted by a
        /// single Undo. Each selected node is swapped for a placeholder rather than removed
        /// outright, which keeps its slot in the graph.
        /// </summary>
        public void DeleteOnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // This runs even when nothing is selected, because DeleteOnQueryEnabled always enables
            // the command.
            EditorCanvas.RegisterUndo();

            foreach (GraphNode node in EditorCanvas.SelectedNodes)
            {
                EditorCanvas.RemoveAndReplaceWithPlaceholder(node);
            }
        }

        /// <summary>
        /// Always enabled. With an empty selection, DeleteOnExecute only records an undo step.
        /// </summary>
        public void DeleteOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// After a Yes, it clears the canvas and also resets the name and priority shown in the
        /// editor.
        /// </summary>
        public void OnClearEditor(object sender, ExecutedRoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show(Obratia.Ico.TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("ClearWorkflowEditorMessage"),
                                                          Obratia.Ico.TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("ClearWorkflowEditorHeader"),
                                                          MessageBoxButton.YesNo,
                                                          MessageBoxImage.Exclamation);

            if (result == MessageBoxResult.Yes)
            {
                EditorCanvas.RemoveAll();
                this.SubmissionName = @"Workflow Name";
                // The value goes through the Priority setter, so it is clamped and only raises a
                // notification if the old priority was different.
                this.Priority = 0;
            }
        }

        /// <summary>
        /// Uses the same rule as ClearCommand: enabled only while at least one non-placeholder node
        /// is on the canvas.
        /// </summary>
        public void OnCanClearEditor(object sender, CanExecuteRoutedEventArgs e)
        {
            var nodes = EditorCanvas.Children.OfType<GraphNode>().Where(node => !(node is PlaceholderNode)).ToList();
            e.CanExecute = (nodes.Count > 0);
            e.Handled = true;
        }

        /// <summary>
        /// The dialog's return value is ignored. A cancelled dialog leaves FileName empty, which
        /// the check below treats as nothing to do.
        /// </summary>
        public void OpenOnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFile = new Microsoft.Win32.OpenFileDialog();
            openFile.Title = "Import...";
            openFile.ShowDialog();
            if (openFile.FileName != "")
            {
                try
                {
                    // The extension test is a case-insensitive suffix match without a dot. For
                    // example, "Job.EPISUBMISSION" is lowered to "job.episubmission" and takes
                    // this branch. Files matching none of the suffixes are silently ignored.
                    if (openFile.FileName.ToLower().EndsWith("episubmission"))
                    {
                        Properties importedSubmission;
                        // LoadSubmission fills importedSubmission through the out parameter.
                        // Unlike RestoreEditorCanvasState, this path does not call
                        // UpdateVisibleControlValues, so the name and priority fields keep their
                        // current values.
                        AppHelperDataProvider.Instance.LoadSubmission(UrlModel.FileUrlFromPath(openFile.FileName), out importedSubmission);

                        // Build a graph of imported data and set it to the editor
                        NodeHelper.BuildGraphFromSubmission(this.EditorCanvas, importedSubmission);
                    }
                    else if (openFile.FileName.ToLower().EndsWith("episource") || 
                             openFile.FileName.ToLower().EndsWith("epitask") ||
                             openFile.FileName.ToLower().EndsWith("setting"))
                    {
                        // A single task, source or setting file becomes one
                        // PluginConfigurationModel, which is added to the existing graph as one
                        // node.
                        PluginConfigurationModel pluginConfigNodeDataModel = AppHelperDataProvider.Instance.CreatePluginConfigurationModelFromUrl(new UrlModel()
                        {
                            Url = UrlModel.FileUrlFromPath(openFile.FileName)
                        });

                        this.EditorCanvas.AddNodeFromPluginConfiguration(pluginConfigNodeDataModel);
                    }
                }
                catch (Exception ex)
                {
                    // Both load failures and graph-building failures end up here. The full
                    // exception text is logged, and the user sees a fixed message.
                    Logger.Log(Logger.LogLevel.Error, this, @"Failed to import. " + ex);
                    MessageBox.Show(@"Failed to open import.");
                }
            }
        }

        /// <summary>
        /// Always enabled; the file dialog itself collects the input.
        /// </summary>
        public void OpenOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Saves the state of the Episode Editor to an appropriate location
        /// when the application is closed.  This state will then be restored
        /// the next time Episode is launched.
        /// </summary>
        public void SaveEditorCanvasState()
        {                        
            // An empty or null name is replaced by the localized UntitledName before saving, so
            // the restored state always carries a non-empty name.
            if (string.IsNullOrEmpty(SubmissionName))
            {
                SubmissionName = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource(@"UntitledName");
            }

            // Get a location to save to
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Uses the roaming ApplicationData folder for the current user, with a fixed subfolder
            // appended below.
            string baseSaveDirectory = @"Obratia\Episode 7\AppState";
            string workflowDir = System.IO.Path.Combine(folder, baseSaveDirectory);

            // The concatenation yields WorkflowState.episubmission. RestoreEditorCanvasState reads
            // the same file name under the same subfolder, so the two must be changed together.
            string workflowFilename = "WorkflowState" + ".episubmission";
            // The file is overwritten in place, with no unique-name generation and no renaming.
            // The bool result is ignored because SaveWorkflow has already shown any error.
            SaveWorkflow(workflowDir, workflowFilename, false, false);
        }

        /// <summary>
        /// Restores the state of the Episode Editor, saved from the 
        /// previous time the application was run, to the editor.
        /// </summary>
        public void RestoreEditorCanvasState()
        {
            // Get the location to save to
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // The relative path here must match the folder and file name that
            // SaveEditorCanvasState writes.
            string baseSaveDirectory = @"Obratia\Episode 7\AppState\WorkflowState.episubmission";
            string fileName = System.IO.Path.Combine(folder, baseSaveDirectory);

            // If no state file exists, for example on a first run, the method returns without
            // touching the canvas.
            if (System.IO.File.Exists(fileName))
            {
                // This instance is replaced by the out parameter of LoadSubmission.
                Properties importedSubmission = new Properties();
                try
                {
                    AppHelperDataProvider.Instance.LoadSubmission(UrlModel.FileUrlFromPath(fileName), out importedSubmission);

                    // The graph is built first, and then the name and priority are taken from the
                    // same packet.
                    NodeHelper.BuildGraphFromSubmission(this.EditorCanvas, importedSubmission);
                    UpdateVisibleControlValues(importedSubmission);
                }
                catch (Exception ex)
                {
                    // Load errors are shown in a modal box, and only ex.Message is logged.
                    MessageBox.Show(@"Episode was unable to load the previously saved workflow.", @"Error Loading Workflow"
                        , MessageBoxButton.OK, MessageBoxImage.Hand);
                    Logger.Log(Obratia.Outrun.Utilities.Logging.Logger.LogLevel.Error, this, ex.Message);
                }
            }
        }

        /// <summary>
        /// Copies name and priority from a submission packet into the bound properties. A null
        /// packet or a missing submission section leaves both untouched. Missing inner sections
        /// fall back to the localized WorkflowNameLabel and priority 0. For example, a packet with
        /// submission/name "Nightly" and no workflow section gives SubmissionName "Nightly" and
        /// Priority 0.
        /// </summary>
        public void UpdateVisibleControlValues(Properties submission)
        {
            if (submission != null)
            {
                Properties submissionProps = submission.getProperties(@"submission");
                if (submissionProps != null)
                {
                    string submissionName = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource(@"WorkflowNameLabel");
                    int priority = 0;

                    Properties workflow = submissionProps.getProperties(@"workflow");
                    if (workflow != null)
                    {
                        Properties configuration = workflow.getProperties(@"configuration");
                        if (configuration != null)
                        {
                            // The priority is read from
                            // submission/workflow/configuration/priority, with the current default
                            // of 0 used when the key is absent.
                            priority = (int)configuration.getInt(@"priority", priority);
                        }
                    }

                    submissionName = submissionProps.getString("name", submissionName);

                    this.SubmissionName = submissionName;
                    // Assigning through the setter clamps the value read from the file to the
                    // slider's allowed range.
                    this.Priority = priority;
                }
            }
        }

        public void SaveAsWorkflowOnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // The library manager receives the live canvas along with the current priority and
            // name; the graph is not serialized here.
            Library.LibraryManager.Instance.SaveWorkflowAsFromGraph(this.EditorCanvas, this.Priority, this.SubmissionName);
        }

        /// <summary>
        /// Enabled only when at least one non-placeholder node is on the canvas.
        /// </summary>
        public void SaveAsWorkflowOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            List<GraphNode> nodes = editorCanvas.Children.OfType<GraphNode>().Where(child => !(child is PlaceholderNode)).ToList();

            bool bEnabled = (nodes.Count > 0);
            e.CanExecute = bEnabled;
            e.Handled = true;
        }

        public void SaveAsTaskOnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // SaveAsTaskOnQueryEnabled guarantees exactly one selected node, so index 0 is that
            // node.
            PluginConfigurationModel pluginConfigurationModel = editorCanvas.SelectedNodes[0].DataContext as PluginConfigurationModel;

            // Show a save dialogue to save the selected nodes as a task
            Library.LibraryManager.Instance.SavePluginConfigurationWithDialog(pluginConfigurationModel);
        }

        /// <summary>
        /// Enabled only when exactly one node is selected.
        /// </summary>
        public void SaveAsTaskOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (editorCanvas.SelectedNodes.Count == 1)
            {
                e.CanExecute = true;
                e.Handled = true;
                return;
            }
            else
            {
                e.CanExecute = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Serializes the current graph into a submission file at workflowDir\fileName and returns
        /// false on any failure, after logging it and showing it to the user. Optionally, it first
        /// makes the path unique and renames the workflow after the file.
        /// </summary>
        private bool SaveWorkflow(string workflowDir, string fileName, bool generateUniqueName, bool updateWorkflowName)
        {
            bool result = true;

            // Get a location to save to
            string workflowPath = System.IO.Path.Combine(workflowDir, fileName);
            if (generateUniqueName)
            {
                // Generate a unique name
                workflowPath = Outrun.Utilities.FileManagement.FileUtilities.Instance.GenerateUniquePath(workflowPath);
            }
            if (updateWorkflowName)
            {
                // The rename happens before the packet is built, so the packet carries the new
                // name. For example, C:\W\Job.episubmission gives the name "Job".
                this.SubmissionName = System.IO.Path.GetFileNameWithoutExtension(workflowPath);
            }

            // Create the file
            System.IO.FileStream file = null;
            Properties output = null;
            try
            {
                Properties submission = NodeHelper.CreateSubmissionPacket(EditorCanvas.SourceNode,
                                                                          ClusterManagerModel.Instance.CurrentCluster,
                                                                          SubmissionName,
                                                                          Priority,
                                                                          0);

                // Serialization happens before any file is touched, so if building or writing the
                // packet fails, an existing file at the path stays intact.
                AppHelperDataProvider.Instance.WriteSubmission(submission, out output);

                // Create or overwrite the file
                if (System.IO.File.Exists(workflowPath))
                {
                    // Once serialization has succeeded, any old file is deleted and a fresh one is
                    // created.
                    System.IO.File.Delete(workflowPath);
                }

                file = new System.IO.FileStream(workflowPath, System.IO.FileMode.Create);

                // Write the binary content that we got back from the CreateSubmission call
                PropertyBinary fileContent = output.getProperty("file-content") as PropertyBinary;
                // The whole file-content byte array is written in one call, starting at offset 0.
                file.Write(fileContent.Value, 0, fileContent.Value.Length);
            }
            catch (Exception ex)
            {
                result = false;
                Logger.Log(Logger.LogLevel.Error, this, @"Unable to save Workflow: " + output);
                // The message box shows the localized UnableToSaveWorkflow text, followed by a
                // colon, a newline and the exception message when that message is non-empty. For
                // example, a message "Access denied" is appended as ":\nAccess denied".
                MessageBox.Show(TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("UnableToSaveWorkflow") + (string.IsNullOrEmpty(ex.Message) ? "" : ":\n" + ex.Message), "Error");
            }
            finally
            {
                // The finally block closes the stream on both the success path and the failure
                // path, but only if it was opened.
                if (file != null)
                {
                    file.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Creates a source node from the FileList template and drops it with the root SourceNode
        /// as the active target, so it attaches directly under the root.
        /// </summary>
        private void OnNewFileListCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // create default FileList source node
            string strPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            UrlModel urlModel = new UrlModel();
            urlModel.LocalPath = System.IO.Path.Combine(strPath, "resources\\DefaultTemplates\\Sources\\FileList\\Untitled.epitask");
            PluginConfigurationModel pluginModel = AppHelperDataProvider.Instance.CreatePluginConfigurationModelFromUrl(urlModel);
            GraphNode node = editorCanvas.CreateGraphNode(GraphNode.NodeTypes.source, false, pluginModel);

            editorCanvas.SetActiveTarget(editorCanvas.SourceNode);
            editorCanvas.DropGraphNode(node);
            e.Handled = true;
        }

        /// <summary>
        /// Always enabled; adding a source needs no selection.
        /// </summary>
        private void OnCanCreateNewFileList(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Creates a source node from the Monitor template and attaches it directly under the root
        /// SourceNode.
        /// </summary>
        private void OnNewMonitorCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // create default Monitor source node
            string strPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            UrlModel urlModel = new UrlModel();
            urlModel.LocalPath = System.IO.Path.Combine(strPath, "resources\\DefaultTemplates\\Sources\\Monitor\\Untitled.epitask");
            PluginConfigurationModel pluginModel = AppHelperDataProvider.Instance.CreatePluginConfigurationModelFromUrl(urlModel);
            GraphNode node = editorCanvas.CreateGraphNode(GraphNode.NodeTypes.source, false, pluginModel);

            editorCanvas.SetActiveTarget(editorCanvas.SourceNode);
            editorCanvas.DropGraphNode(node);
            e.Handled = true;
        }

        /// <summary>
        /// Always enabled.
        /// </summary>
        private void OnCanCreateNewMonitorCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Creates a source node from the Iseq template, which is the only source template here
        /// with the .episource extension, and attaches it under the root.
        /// </summary>
        private void OnNewIseqCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // create default Iseq source node
            string strPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            UrlModel urlModel = new UrlModel();
            urlModel.LocalPath = System.IO.Path.Combine(strPath, "resources\\DefaultTemplates\\Sources\\Iseq\\Untitled.episource");
            PluginConfigurationModel pluginModel = AppHelperDataProvider.Instance.CreatePluginConfigurationModelFromUrl(urlModel);
            GraphNode node = editorCanvas.CreateGraphNode(GraphNode.NodeTypes.source, false, pluginModel);

            editorCanvas.SetActiveTarget(editorCanvas.SourceNode);
            editorCanvas.DropGraphNode(node);
            e.Handled = true;
        }

        /// <summary>
        /// Always enabled.
        /// </summary>
        private void OnCanCreateNewIseqCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Picks where a new destination node goes. It scans the root's children in order and drops
        /// the node on the first child whose first output is a placeholder. If none qualifies, it
        /// drops onto the last child of the last root child. For example, with encoders A, whose
        /// first child is a real destination, and B, whose first child is a placeholder, the node
        /// lands on B's placeholder. The selection is not consulted.
        /// </summary>
        private void AddNewDeploymentNode(GraphNode node)
        {
            bool inserted = false;

            // If an encoder is selected, go to that encoders first destination placeholder and drop there.
            foreach (GraphNode destination in Inspector.InspectorManager.Instance.DesignerCanvas.SourceNode.Children)
            {
                // First throws if a root child has no children at all, so the scan relies on every
                // child having at least one.
                GraphNode firstOutput = destination.Children.First();  // all encoders will have at least one output, which is the placeholder

                if (firstOutput.IsPlaceholder)
                {
                    editorCanvas.SetActiveTarget(firstOutput);
                    editorCanvas.DropGraphNode(node);
                    inserted = true;
                    break;
                }
            }

            // Otherwise just go to the last encoder in the graph and drop there.
            if (!inserted)
            {
                // The fallback needs the root to have at least one child, and that child at least
                // one child; otherwise Last throws.
                editorCanvas.SetActiveTarget(editorCanvas.SourceNode.Children.Last().Children.Last());
                editorCanvas.DropGraphNode(node);
            }
        }

        /// <summary>
        /// Builds a destination node from the Desktop deployment template and places it through
        /// AddNewDeploymentNode.
        /// </summary>
        private void OnNewFolderCommand(object sender, ExecutedRoutedEventArgs e)
        {
            string strPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            UrlModel urlModel = new UrlModel();
            urlModel.LocalPath = System.IO.Path.Combine(strPath, "resources\\DefaultTemplates\\Deployments\\Desktop\\Untitled.epitask");
            PluginConfigurationModel pluginModel = AppHelperDataProvider.Instance.CreatePluginConfigurationModelFromUrl(urlModel);
            GraphNode node = editorCanvas.CreateGraphNode(GraphNode.NodeTypes.destination, false, pluginModel);

            AddNewDeploymentNode(node);
            e.Handled = true;
        }

        /// <summary>
        /// Always enabled.
        /// </summary>
        private void OnCanCreateDesktopDeploymentCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Builds a destination node from the deployment template in the YouTube folder and places
        /// it through AddNewDeploymentNode.
        /// </summary>
        private void OnNewYouTubeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            string strPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            UrlModel urlModel = new UrlModel();
            urlModel.LocalPath = System.IO.Path.Combine(strPath, "resources\\DefaultTemplates\\Deployments\\YouTube\\Untitled.epitask");
            PluginConfigurationModel pluginModel = AppHelperDataProvider.Instance.CreatePluginConfigurationModelFromUrl(urlModel);
            GraphNode node = editorCanvas.CreateGraphNode(GraphNode.NodeTypes.destination, false, pluginModel);

            AddNewDeploymentNode(node);
            e.Handled = true;
        }

        /// <summary>
        /// Always enabled.
        /// </summary>
        private void OnCanCreateNewYouTubeCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Marks every non-placeholder GraphNode that is a direct child of the canvas as selected.
        /// Placeholders are never selected.
        /// </summary>
        private void OnSelectAllCommand(object sender, ExecutedRoutedEventArgs e)
        {
            List<GraphNode> children = editorCanvas.Children.OfType<GraphNode>().Where(node => !(node is PlaceholderNode)).ToList();

            children.ForEach(node => node.IsSelected = true);

            e.Handled = true;
        }

        /// <summary>
        /// Enabled only when at least one selectable node exists.
        /// </summary>
        private void OnCanSelectAllCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            List<GraphNode> children = editorCanvas.Children.OfType<GraphNode>().Where(node => !(node is PlaceholderNode)).ToList();

            bool bEnabled = (children.Count > 0);
            e.CanExecute = bEnabled;
            e.Handled = true;
        }

        /// <summary>
        /// Performs a depth-first, pre-order walk from graphNode, so each parent is appended before
        /// its descendants. The list is appended to rather than cleared, so callers pass in an
        /// empty list.
        /// </summary>
        private void GetSelectedNodes(GraphNode graphNode, List<GraphNode> selectedList)
        {
            if (graphNode.IsSelected)
            {
                selectedList.Add(graphNode);
            }

            foreach (var node in graphNode.Children)
            {
                GetSelectedNodes(node, selectedList);
            }
        }

        /// <summary>
        /// Submits the graph at the current priority. On success, it attaches a one-shot listener
        /// to the current cluster's submission list so the status area opens once a submission
        /// shows up there. Any exception, including one raised during submission, is shown in a
        /// message box.
        /// </summary>
        private void SubmitOnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (NodeHelper.SubmitWorkflowFromGraph(this.EditorCanvas.SourceNode,
                                                   ClusterManagerModel.Instance.CurrentCluster,
                                                       SubmissionName,
                                                   Priority))
                {
                    // Hack, but I need to know when we the new submissions has been registered with the PA
                    NotifyCollectionChangedEventHandler collectionChangedHandler = null;
                    // The handler variable is declared as null first so the lambda can refer to
                    // itself and unsubscribe.
                    collectionChangedHandler = new NotifyCollectionChangedEventHandler(
                        (obj, args) =>
                        {
                            // The handler removes itself before checking the action, so the first
                            // change of any kind consumes it. Only an Add expands the status area
                            // and shows the jobs view.
                            Obratia.Ico.DataModel.ClusterManagerModel.Instance.CurrentCluster.SubmissionDataModels.CollectionChanged -= collectionChangedHandler;

                            if (args.Action == NotifyCollectionChangedAction.Add)
                            {
                                MainApplicationWindow.ExpandStatusArea();
                                MainApplicationWindow.DisplayStatusAreaJobsView();
                            }
                        });
                    Obratia.Ico.DataModel.ClusterManagerModel.Instance.CurrentCluster.SubmissionDataModels.CollectionChanged += collectionChangedHandler;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to submit workflow: " + ex.Message);
            }
        }

        /// <summary>
        /// Handled stays false unless the command is enabled, so a disabled answer lets other
        /// bindings along the route still respond. Enablement needs a non-null, connected current
        /// cluster and a graph that NodeHelper.CanSubmit accepts.
        /// </summary>
        private void SubmitOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            object param = e.Parameter;

            e.CanExecute = false;
            e.Handled = false;

            if ((ClusterManagerModel.Instance.CurrentCluster != null) &&
                    ClusterManagerModel.Instance.CurrentCluster.IsConnected &&
                    NodeHelper.CanSubmit(this.EditorCanvas.SourceNode))
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Works the same as SubmitOnExecute but submits through SubmitMBRWorkflowFromGraph, with
        /// the same one-shot listener that opens the jobs view.
        /// </summary>
        private void SubmitMBROnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (NodeHelper.SubmitMBRWorkflowFromGraph(this.EditorCanvas.SourceNode,
                                                   ClusterManagerModel.Instance.CurrentCluster,
                                                       SubmissionName,
                                                   Priority))
                {
                    // Hack, but I need to know when we the new submissions has been registered with the PA
                    NotifyCollectionChangedEventHandler collectionChangedHandler = null;
                    collectionChangedHandler = new NotifyCollectionChangedEventHandler(
                        (obj, args) =>
                        {
                            Obratia.Ico.DataModel.ClusterManagerModel.Instance.CurrentCluster.SubmissionDataModels.CollectionChanged -= collectionChangedHandler;

                            if (args.Action == NotifyCollectionChangedAction.Add)
                            {
                                MainApplicationWindow.ExpandStatusArea();
                                MainApplicationWindow.DisplayStatusAreaJobsView();
                            }
                        });
                    Obratia.Ico.DataModel.ClusterManagerModel.Instance.CurrentCluster.SubmissionDataModels.CollectionChanged += collectionChangedHandler;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to submit workflow: " + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same rule as SubmitOnQueryEnabled: a connected current cluster and a
        /// submittable graph.
        /// </summary>
        private void SubmitMBROnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            object param = e.Parameter;

            e.CanExecute = false;
            e.Handled = false;

            if ((ClusterManagerModel.Instance.CurrentCluster != null) &&
                    ClusterManagerModel.Instance.CurrentCluster.IsConnected &&
                    NodeHelper.CanSubmit(this.EditorCanvas.SourceNode))
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Submits a preview of the selected encoder within the whole graph. Once the new
        /// submission is added to the cluster's list, the one-shot listener opens a preview window
        /// for it. No priority is passed to the preview submission.
        /// </summary>
        public void ShowPreviewOnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // This instance is replaced by the out argument below. The lambda captures the
                // variable, so it sees the properties that SubmitPreviewFromGraph returned.
                Obratia.Outrun.Properties previewProps = new Obratia.Outrun.Properties();
                GraphNode node = editorCanvas.SelectedNodes[0];
                if (NodeHelper.SubmitPreviewFromGraph(
                        this.EditorCanvas.SourceNode,
                        node,
                        ClusterManagerModel.Instance.CurrentCluster,
                        this.SubmissionName,
                        out previewProps))
                {
                    // Hack, but I need to know when we the new submissions has been registered with the PA and create a preview
                    NotifyCollectionChangedEventHandler collectionChangedHandler = null;
                    collectionChangedHandler = new NotifyCollectionChangedEventHandler(
                        (obj, args) =>
                        {
                            ClusterManagerModel.Instance.CurrentCluster.SubmissionDataModels.CollectionChanged -= collectionChangedHandler;

                            if (args.Action == NotifyCollectionChangedAction.Add)
                            {
                                // The preview is opened for the first item of the Add event,
                                // together with the preview properties captured from the submit
                                // call.
                                SubmissionDataModel submission = args.NewItems[0] as SubmissionDataModel;
                                PreviewManager.Instance.ShowPreviewWindow(submission, previewProps);
                            }
                        });
                    ClusterManagerModel.Instance.CurrentCluster.SubmissionDataModels.CollectionChanged += collectionChangedHandler;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to submit workflow for preview: " + ex.Message);
            }
        }

        /// <summary>
        /// The conditions short-circuit in order, so SelectedNodes[0] is only read after the count
        /// has been confirmed as 1. Enablement needs a connected cluster and exactly one selected
        /// encoder.
        /// </summary>
        public void ShowPreviewOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            object param = e.Parameter;

            e.CanExecute = false;
            e.Handled = false;

            if ((ClusterManagerModel.Instance.CurrentCluster != null) &&
                    ClusterManagerModel.Instance.CurrentCluster.IsConnected &&
                    editorCanvas.SelectedNodes.Count == 1 &&
                    editorCanvas.SelectedNodes[0].NodeType == GraphNode.NodeTypes.encoder)
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        private void SetAsDeploymentForAllEncodersOnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // SetAsDeploymentForAllEncodersOnQueryEnabled guarantees this is the one selected
            // destination node.
            GraphNode destinationNode = editorCanvas.SelectedNodes[0];
            // The first parent, or null when the node has none, is passed on so the canvas can
            // tell which encoder the destination came from.
            GraphNode deploymentNode = destinationNode.Parents.Count > 0 ? destinationNode.Parents[0] : null;

            // The configuration comes from the node's DestinationNodeViewModel content, and the
            // canvas copies it as a destination onto every encoder.
            EditorCanvas.AddDestinationToAllEncoders((destinationNode.Content as DestinationNodeViewModel).DestinationPluginConfigurationModel,
                                                     GraphNode.NodeTypes.destination,
                                                     deploymentNode);
        }

        private void SetAsDeploymentForAllEncodersOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only for exactly one selected node whose type is destination.
            if (editorCanvas.SelectedNodes.Count == 1 && editorCanvas.SelectedNodes[0].NodeType == GraphNode.NodeTypes.destination)
            {
                e.CanExecute = true;
                e.Handled = true;
                
            }
            else
            {
                e.CanExecute = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns a localized NothingSelected string for an empty selection and a
        /// MultipleObjectsSelected string for several, so callers get either a string or the single
        /// node's DataContext. For example, two selected nodes return the MultipleObjectsSelected
        /// text.
        /// </summary>
        public object GetDataForInspection()
        {
            GraphNode rootNode = null;
            object dataContext = null;

            List<GraphNode> selectedList = new List<GraphNode>();
            // The tree walk runs on the inspector canvas's dispatcher thread. Invoke is
            // synchronous, so selectedList and dataContext are filled in before the checks below
            // read them.
            InspectorManager.Instance.InspectorCanvas.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                (ThreadStart)(() =>
                {
                    rootNode = EditorCanvas.SourceNode;
                    GetSelectedNodes(rootNode, selectedList);
                    if (selectedList.Count > 0)
                    {
                        dataContext = selectedList[0].DataContext;
                    }
                }));

            if (selectedList.Count == 0)
            {
                return Obratia.Ico.TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("NothingSelected");
            }

            if (selectedList.Count > 1)
            {
                return Obratia.Ico.TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("MultipleObjectsSelected");
            }

            return dataContext;
        }

        /// <summary>
        /// Offers Revert and Save As commands only when exactly one node in the tree is selected;
        /// zero or several selected nodes return an empty list. Unlike GetDataForInspection, the
        /// walk here runs on the calling thread.
        /// </summary>
        public List<InspectorCommandViewModel> GetInspectorCommands()
        {
            List<InspectorCommandViewModel> commands = new List<InspectorCommandViewModel>();
            GraphNode rootNode = EditorCanvas.SourceNode;
            List<GraphNode> selectedList = new List<GraphNode>();

            GetSelectedNodes(rootNode, selectedList);

            if (selectedList.Count == 1)
            {
                string revertName = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("Button.Revert");
                string revertTooltip = string.Empty;
                string saveAsName = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("Button.SaveAsDotDotDot");
                string saveAsTooltip = string.Empty;

                // Only source, encoder and destination nodes get tooltips; any other node type
                // keeps the empty tooltip strings but still gets both commands.
                switch (selectedList[0].NodeType)
                {
                    case GraphNode.NodeTypes.source:
                    {
                        revertTooltip = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("ToolTip.Inspector.Source.Revert");
                        saveAsTooltip = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("ToolTip.Inspector.Source.SaveAs");
                        break;
                    }

                    case GraphNode.NodeTypes.encoder:
                    {
                        revertTooltip = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("ToolTip.Inspector.Encoder.Revert");
                        saveAsTooltip = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("ToolTip.Inspector.Encoder.SaveAs");
                        break;
                    }

                    case GraphNode.NodeTypes.destination:
                    {
                        revertTooltip = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("ToolTip.Inspector.Destination.Revert");
                        saveAsTooltip = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("ToolTip.Inspector.Destination.SaveAs");
                        break;
                    }
                }


                commands.Add(new InspectorCommandViewModel(new InspectorCommandRevert(this)) { Name = revertName, ToolTipText = revertTooltip });
                commands.Add(new InspectorCommandViewModel(new InspectorCommandSaveAs(this)) { Name = saveAsName, ToolTipText = saveAsTooltip });
            }
            

            return commands;
        }

        /// <summary>
        /// Pushes edited inspector data back to the graph, but only for PluginConfigurationModel
        /// data when exactly one node is selected; anything else is ignored. A monitor
        /// configuration is also handed to the node's MonitorNodeViewModel so that view sees the
        /// same object.
        /// </summary>
        public void SetInspectableData(object data)
        {
            if (data is PluginConfigurationModel)
            {
                var selectedList = new List<GraphNode>();
                GetSelectedNodes(EditorCanvas.SourceNode, selectedList);

                if (selectedList.Count == 1)
                {
                    // The node's DataContext is replaced by the object the inspector passes in.
                    selectedList[0].DataContext = data;

                    // Update the additional data model for the inspector
                    if (data is MonitorPluginConfigurationModel)
                    {
                        (selectedList[0].Content as MonitorNodeViewModel).MonitorPluginConfigurationModel = data as MonitorPluginConfigurationModel;
                    }
                }
            }
        }
    }
}
