/*
 * Hosts the four library file browsers (workflows, sources, encoders, deployments) behind a tab
 * control and wires the routed commands that browse, duplicate, remove, rename and create library
 * tasks. The constructor registers the command bindings; the Loaded handlers select each browser's
 * first top folder once and raise a matching event. The command handlers find the active browser
 * and its selected file from LibraryTabControl.SelectedItem, so every task command acts on
 * whichever tab is showing. File changes go through LibraryManager, FileManager and FileUtilities,
 * and the affected folder is then reloaded or dirtied so the browser shows the change.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

using Obratia.Ico.AttachedBehavior;
using Obratia.Ico.DataModel;
using Obratia.Ico.FileBrowsing;
using Obratia.Ico.FileBrowsing.ViewModel;
using Obratia.Outrun.Utilities.Logging;
using Obratia.Outrun.Utilities.FileManagement;

namespace Obratia.Ico.Library
{
    /// <summary>
    /// Interaction logic for TaskLibrary.xaml
    /// </summary>
    public partial class TaskLibrary : UserControl
    {
        /// <summary>
        /// One-shot guards, one per browser, set by that browser's Loaded handler after its first
        /// successful initialization. WPF can raise Loaded again when an element re-enters the
        /// visual tree, such as when its tab is shown again, and these flags stop the folder
        /// selection, focus change and Loaded event from repeating.
        /// </summary>
        private bool workspaceFileBrowser_Loaded_Done;
        private bool tasksFileBrowser_Loaded_Done;
        private bool encodingsFileBrowser_Loaded_Done;
        private bool destinationsFileBrowser_Loaded_Done;

        /// <summary>
        /// Event that is raised by the task library when the workflow browser is loaded.
        /// </summary>
        public event EventHandler WorkflowBrowserLoaded;

        /// <summary>
        /// Event that is raised by the task library when the source browser is loaded.
        /// </summary>
        public event EventHandler SourceBrowserLoaded;

        /// <summary>
        /// Event that is raised by the task library when the encoder browser is loaded.
        /// </summary>
        public event EventHandler EncoderBrowserLoaded;

        /// <summary>
        /// Event that is raised by the task library when the deployment browser is loaded.
        /// </summary>
        public event EventHandler DeploymentBrowserLoaded;

        /// <summary>
        /// Constructor that initializes the UI components and registers command handlers for task library commands.
        /// </summary>
        public TaskLibrary()
        {
            // Must run before anything else because it creates the named XAML elements
            // (LibraryTabControl, the tab items and the four browsers) that every handler below
            // reads.
            InitializeComponent();
            // The four browse commands are registered as class bindings on MainApplicationWindow,
            // so they execute wherever the command is raised in that window, not only inside this
            // control. A class binding belongs to the type, and its handler is tied to this
            // instance, so each constructed TaskLibrary adds another binding.
            RoutedCommand browseWorkflows = IcoCommands.BrowseWorkflowsCommand;
            CommandBinding browseWorkflowsCommandBinding = new CommandBinding(browseWorkflows, OnBrowseWorkflows);
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), browseWorkflowsCommandBinding);

            RoutedCommand browseSources = IcoCommands.BrowseSourcesCommand;
            CommandBinding browseSourcesCommandBinding = new CommandBinding(browseSources, OnBrowseSources);
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), browseSourcesCommandBinding);

            RoutedCommand browseEncoders = IcoCommands.BrowseEncodersCommand;
            CommandBinding browseEncodersCommandBinding = new CommandBinding(browseEncoders, OnBrowseEncoders);
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), browseEncodersCommandBinding);

            RoutedCommand browseDeployments = IcoCommands.BrowseDeploymentsCommand;
            CommandBinding browseDeploymentsCommandBinding = new CommandBinding(browseDeployments, OnBrowseDeployments);
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), browseDeploymentsCommandBinding);

            // Duplicate, remove and rename are bound at the TaskLibrary class level and have
            // CanExecute handlers. They run only when the routed command travels through a
            // TaskLibrary, and they act on the browser of the selected tab.
            RoutedCommand duplicateTask = IcoCommands.DuplicateTaskCommand;
            CommandBinding duplicateTaskCommandBinding = new CommandBinding(duplicateTask, OnDuplicateTask, OnCanDuplicateTask);
            CommandManager.RegisterClassCommandBinding(typeof(TaskLibrary), duplicateTaskCommandBinding);

            RoutedCommand removeTask = IcoCommands.RemoveTaskCommand;
            CommandBinding removeTaskCommandBinding = new CommandBinding(removeTask, OnRemoveTask, OnCanRemoveTask);
            CommandManager.RegisterClassCommandBinding(typeof(TaskLibrary), removeTaskCommandBinding);

            RoutedCommand renameTask = IcoCommands.RenameTaskCommand;
            CommandBinding renameTaskCommandBinding = new CommandBinding(renameTask, OnRenameTask, OnCanRenameTask);
            CommandManager.RegisterClassCommandBinding(typeof(TaskLibrary), renameTaskCommandBinding);

            // Create new task commands
            RoutedCommand newDesktopDeployment = IcoCommands.LibraryNewDesktopDeploymentCommand;
            // The create-task commands are registered both as window class bindings and in this
            // control's own CommandBindings, so they can be handled from the main window and from
            // inside the control.
            CommandBinding newDesktopDeploymentCommandBinding = new CommandBinding(newDesktopDeployment, OnNewDesktopDeployment);
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), newDesktopDeploymentCommandBinding);
            CommandBindings.Add(newDesktopDeploymentCommandBinding);

            RoutedCommand newEncoder = IcoCommands.LibraryNewEncoderCommand;
            CommandBinding newEncoderCommandBinding = new CommandBinding(newEncoder, OnNewEncoderCommand);
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), newEncoderCommandBinding);
            CommandBindings.Add(newEncoderCommandBinding);

            RoutedCommand newFileList = IcoCommands.LibraryNewFileListCommand;
            CommandBinding newFileListCommandBinding = new CommandBinding(newFileList, OnNewFileList);
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), newFileListCommandBinding);
            CommandBindings.Add(newFileListCommandBinding);

            RoutedCommand newMonitor = IcoCommands.LibraryNewMonitorCommand;
            CommandBinding newMonitorCommandBinding = new CommandBinding(newMonitor, OnNewMonitorCommand);
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), newMonitorCommandBinding);
            CommandBindings.Add(newMonitorCommandBinding);

            RoutedCommand newYouTube = IcoCommands.LibraryNewYouTubeCommand;
            CommandBinding newYouTubeCommandBinding = new CommandBinding(newYouTube, OnNewYouTubeCommand);
            CommandManager.RegisterClassCommandBinding(typeof(MainApplicationWindow), newYouTubeCommandBinding);
            CommandBindings.Add(newYouTubeCommandBinding);
        }

        /// <summary>
        /// Event handler for workflow browser FileBrowser.Loaded. This event handler performs workflow tasks post-load.
        /// </summary>
        /// <param name="sender">FileBrowser raising the Loaded event</param>
        /// <param name="e">RoutedEventArgs</param>
        private void workspaceFileBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs only on the first Loaded that finds a DataContext. If the view model is not yet
            // attached, the flag stays false and a later Loaded event retries.
            if (!workspaceFileBrowser_Loaded_Done && workspaceFileBrowser.DataContext != null)
            {
                // Assumes the view model has at least one top folder. Index 0 is selected as the
                // starting folder.
                FileBrowserFolderViewModel folderViewModel = ((FileBrowserViewModel)workspaceFileBrowser.DataContext).TopFolders[0];
                ((FileBrowserViewModel)workspaceFileBrowser.DataContext).SelectedFolderViewModel = folderViewModel;
                // Gives keyboard focus to the tree item generated for that folder. If the
                // container has not been generated yet, the as-cast yields null.
                Keyboard.Focus(workspaceFileBrowser.treeView.ItemContainerGenerator.ContainerFromItem(folderViewModel) as TreeViewItem);
                folderViewModel.IsSelected = true;
                // The flag is set only after the selection steps succeed, so an exception above
                // leaves initialization to be retried on the next Loaded.
                workspaceFileBrowser_Loaded_Done = true;
                // Notifies subscribers once per control lifetime that the workflow browser is
                // ready for use.
                RaiseWorkflowBrowserLoaded();
            }
        }

        /// <summary>
        /// Event handler for task browser FileBrowser.Loaded. This event handler performs workflow tasks post-load.
        /// </summary>
        /// <param name="sender">FileBrowser raising the Loaded event</param>
        /// <param name="e">RoutedEventArgs</param>
        private void tasksFileBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            // Same one-shot initialization as the workspace browser, applied to the sources
            // browser and ending with SourceBrowserLoaded.
            if (!tasksFileBrowser_Loaded_Done && tasksFileBrowser.DataContext != null)
            {
                FileBrowserFolderViewModel folderViewModel = ((FileBrowserViewModel)tasksFileBrowser.DataContext).TopFolders[0];
                ((FileBrowserViewModel)tasksFileBrowser.DataContext).SelectedFolderViewModel = folderViewModel;
                Keyboard.Focus(tasksFileBrowser.treeView.ItemContainerGenerator.ContainerFromItem(folderViewModel) as TreeViewItem);
                folderViewModel.IsSelected = true;
                tasksFileBrowser_Loaded_Done = true;
                RaiseSourceBrowserLoaded();
            }
        }

        /// <summary>
        /// Event handler for encodings browser FileBrowser.Loaded. This event handler performs workflow tasks post-load.
        /// </summary>
        /// <param name="sender">FileBrowser raising the Loaded event</param>
        /// <param name="e">RoutedEventArgs</param>
        private void encodingsFileBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            // Same one-shot initialization, applied to the encodings browser and ending with
            // EncoderBrowserLoaded.
            if (!encodingsFileBrowser_Loaded_Done && encodingsFileBrowser.DataContext != null)
            {
                FileBrowserFolderViewModel folderViewModel = ((FileBrowserViewModel)encodingsFileBrowser.DataContext).TopFolders[0];
                ((FileBrowserViewModel)encodingsFileBrowser.DataContext).SelectedFolderViewModel = folderViewModel;
                Keyboard.Focus(encodingsFileBrowser.treeView.ItemContainerGenerator.ContainerFromItem(folderViewModel) as TreeViewItem);
                folderViewModel.IsSelected = true;
                encodingsFileBrowser_Loaded_Done = true;
                RaiseEncoderBrowserLoaded();
            }
        }

        /// <summary>
        /// Event handler for destinations browser FileBrowser.Loaded. This event handler performs workflow tasks post-load.
        /// </summary>
        /// <param name="sender">FileBrowser raising the Loaded event</param>
        /// <param name="e">RoutedEventArgs</param>
        private void destinationsFileBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            // Same one-shot initialization, applied to the destinations browser and ending with
            // DeploymentBrowserLoaded.
            if (!destinationsFileBrowser_Loaded_Done && destinationsFileBrowser.DataContext != null)
            {
                FileBrowserFolderViewModel folderViewModel = ((FileBrowserViewModel)destinationsFileBrowser.DataContext).TopFolders[0];
                ((FileBrowserViewModel)destinationsFileBrowser.DataContext).SelectedFolderViewModel = folderViewModel;
                Keyboard.Focus(destinationsFileBrowser.treeView.ItemContainerGenerator.ContainerFromItem(folderViewModel) as TreeViewItem);
                folderViewModel.IsSelected = true;
                destinationsFileBrowser_Loaded_Done = true;
                RaiseDeploymentBrowserLoaded();
            }
        }

        /// <summary>
        /// Event handler for IcoCommands.BrowseWorkflowsCommand.
        /// </summary>
        /// <param name="sender">Element raising the command</param>
        /// <param name="e">ExecutedRoutedEvent</param>
        private void OnBrowseWorkflows(object sender, ExecutedRoutedEventArgs e)
        {
            // Switching the tab is all a browse command does. GetSelectedFileModel and
            // GetSelectedFileBrowser then follow this tab.
            LibraryTabControl.SelectedItem = WorkflowsTabItem;
        }

        /// <summary>
        /// Event handler for IcoCommands.BrowseSourcesCommand.
        /// </summary>
        /// <param name="sender">Element raising the command</param>
        /// <param name="e">ExecutedRoutedEvent</param>
        private void OnBrowseSources(object sender, ExecutedRoutedEventArgs e)
        {
            LibraryTabControl.SelectedItem = SourcesTabItem;
        }

        /// <summary>
        /// Event handler for IcoCommands.BrowseEncodersCommand.
        /// </summary>
        /// <param name="sender">Element raising the command</param>
        /// <param name="e">ExecutedRoutedEvent</param>
        private void OnBrowseEncoders(object sender, ExecutedRoutedEventArgs e)
        {
            LibraryTabControl.SelectedItem = EncodersTabItem;
        }

        /// <summary>
        /// Event handler for IcoCommands.BrowseDeploymentsCommand.
        /// </summary>
        /// <param name="sender">Element raising the command</param>
        /// <param name="e">ExecutedRoutedEvent</param>
        private void OnBrowseDeployments(object sender, ExecutedRoutedEventArgs e)
        {
            LibraryTabControl.SelectedItem = DeploymentsTabItem;
        }

        /// <summary>
        /// Event handler for IcoCommands.DuplicateTaskCommand. Handles duplication behavior of a user library task.
        /// </summary>
        /// <param name="sender">Element raising the command</param>
        /// <param name="e">ExecutedRoutedEvent</param>
        private void OnDuplicateTask(object sender, ExecutedRoutedEventArgs e)
        {
            // Re-checks the CanExecute condition, because the handler can also be invoked
            // directly. With no selected file, nothing happens and the command is left unhandled.
            if (CanDuplicateSelectedTask())
            {
                // Not null here, because CanDuplicateSelectedTask has just required a selected
                // file model.
                FileBrowserFileModel selectedFileModel = GetSelectedFileModel();
                PluginConfigurationModel selectedPluginConfig = null;
                // Data holds a nested Data payload. Only when that payload is a
                // PluginConfigurationModel is the file treated as a plugin task; otherwise the
                // extension decides.
                if (selectedFileModel.Data != null)
                {
                    selectedPluginConfig = selectedFileModel.Data.Data as PluginConfigurationModel;
                }

                // If the selected file model does not have plugin configuration data, and it is an episubmission file then copy the file directly, don't try to save the configuration
                if (selectedPluginConfig == null && selectedFileModel.FileName.EndsWith(".episubmission"))
                {
                    // A workflow file with no parsed configuration is copied byte for byte into
                    // the user workspace folder, keeping its original file name as the starting
                    // point.
                    string targetParentPath = FileManager.Instance[FileManager.Folders.userWorkspaceFolder].Url.LocalPath;
                    string fileName = Path.GetFileName(selectedFileModel.Url.LocalPath);
                    string destinationPath = Path.Combine(targetParentPath, fileName);
                    // The path returned by GenerateUniquePath is the one written, so the copy
                    // never targets the unadjusted combined path.
                    destinationPath = FileUtilities.Instance.GenerateUniquePath(destinationPath);
                    LibraryManager.Instance.Copy(selectedFileModel.Url.LocalPath, destinationPath);
                    // Reloads the user workflows folder in the workspace browser and passes the
                    // new file's URL. The value true and the URL model are forwarded unchanged to
                    // LibraryManager.UpdateFolder.
                    LibraryManager.Instance.UpdateFolder(LibraryManager.Instance.LibraryViewModel.CreateUserWorkflowsFolder(), workspaceFileBrowser.DataContext as FileBrowserViewModel, true, new UrlModel { Url = UrlModel.FileUrlFromPath(destinationPath) });
                }
                else if (selectedPluginConfig != null)
                {
                    // Works on a copy, so the selected file's in-memory configuration is never
                    // altered. The copy is made editable even when the source was write protected.
                    selectedPluginConfig = selectedPluginConfig.CreateCopy();
                    selectedPluginConfig.IsWriteProtected = false;
                    string targetParentPath = string.Empty;
                    FileBrowserFolderViewModel userFolderViewModel = null;
                    FileBrowserViewModel fileBrowserViewModel = null;
                    // Get the target path
                    switch (selectedPluginConfig.PluginType)
                    {
                        // The plugin type picks the user folder on disk, the folder view model to
                        // refresh and the browser view model. The three source types share the
                        // sources folder. For any other type, targetParentPath stays empty and
                        // nothing is saved.
                        case PluginTypes.destination:
                            targetParentPath = FileManager.Instance[FileManager.Folders.userDestinationsTaskFolder].Url.LocalPath;
                            userFolderViewModel = LibraryManager.Instance.LibraryViewModel.CreateUserDestinationsFolder();
                            fileBrowserViewModel = LibraryManager.Instance.LibraryViewModel.DestinationsFileBrowserViewModel;
                            break;
                        case PluginTypes.encoder:
                            targetParentPath = FileManager.Instance[FileManager.Folders.userEncodingsTaskFolder].Url.LocalPath;
                            userFolderViewModel = LibraryManager.Instance.LibraryViewModel.CreateUserEncodersFolder();
                            fileBrowserViewModel = LibraryManager.Instance.LibraryViewModel.EncodingsFileBrowserViewModel;
                            break;
                        case PluginTypes.filesource:
                        case PluginTypes.monitorsource:
                        case PluginTypes.iseqsource:
                            targetParentPath = FileManager.Instance[FileManager.Folders.userSourcesTaskFolder].Url.LocalPath;
                            userFolderViewModel = LibraryManager.Instance.LibraryViewModel.CreateUserSourcesFolder();
                            fileBrowserViewModel = LibraryManager.Instance.LibraryViewModel.SourcesFileBrowserViewModel;
                            break;
                    }

                    // An empty path means the plugin type matched no case, so the duplicate is
                    // dropped silently while the command is still marked handled.
                    if (!string.IsNullOrEmpty(targetParentPath))
                    {
                        // Example: duplicating an encoder file "Encode.epitask" starts from
                        // userEncodingsTaskFolder\Encode.epitask. GenerateUniquePath then yields
                        // the path actually used.
                        targetParentPath = Path.Combine(targetParentPath, selectedFileModel.FileName);
                        targetParentPath = FileUtilities.Instance.GenerateUniquePath(targetParentPath);
                        // The task's Name is taken from the final file name without extension, so
                        // the saved configuration's name always matches its file on disk.
                        selectedPluginConfig.Name = Path.GetFileNameWithoutExtension(targetParentPath);
                        // The save runs outside the try block, so a failure while saving
                        // propagates out of the command. Only the folder refresh below is caught.
                        LibraryManager.Instance.SavePluginConfiguration(selectedPluginConfig, targetParentPath);
                        try
                        {
                            // LoadChildrenRecurse is set after the reset, so the next load of this
                            // folder re-reads its contents, including the file just saved.
                            userFolderViewModel.Folder.ResetLoadedStatus(); // Dirty the folder so that it will show a newly added item.
                            userFolderViewModel.Folder.LoadChildrenRecurse = true;
                            LibraryManager.Instance.UpdateFolder(userFolderViewModel, fileBrowserViewModel, true, new UrlModel { Url = UrlModel.FileUrlFromPath(targetParentPath) });
                        }
                        catch (Exception ex)
                        {
                            // A failed refresh is only logged. The duplicate already exists on
                            // disk and appears once the folder is reloaded again.
                            Logger.Log(Logger.LogLevel.error, this, "Unable to reload folder" + ex);
                        }
                    }
                }

                // Marked handled in every branch that passed the CanDuplicate check, including an
                // unrecognized plugin type or a selection that was neither a configuration nor a
                // workflow.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Event handler for IcoCommands.DuplicateTaskCommand.CanExecute. Determines whether the clients can execute IcoCommands.DuplicateTaskCommand.
        /// </summary>
        /// <param name="sender">Element raising the command</param>
        /// <param name="e">CanExecuteRoutedEventArgs</param>
        private void OnCanDuplicateTask(object sender, CanExecuteRoutedEventArgs e)
        {
            // When a MenuItem is passed as the command parameter, its header is relabelled for the
            // active tab, such as duplicating a workflow versus an encoder. Strings come from the
            // translation resources.
            MenuItem mi = e.Parameter as MenuItem;
            if (mi != null)
            {
                if (LibraryTabControl.SelectedItem == WorkflowsTabItem)
                {
                    mi.Header = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("DuplicateWorkflowHeader");
                }
                else if (LibraryTabControl.SelectedItem == SourcesTabItem)
                {
                    mi.Header = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("DuplicateSourceHeader");
                }
                else if (LibraryTabControl.SelectedItem == EncodersTabItem)
                {
                    mi.Header = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("DuplicateEncoderHeader");
                }
                else if (LibraryTabControl.SelectedItem == DeploymentsTabItem)
                {
                    mi.Header = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("DuplicateDeploymentHeader");
                }
            }

            // Duplication needs only a selected file. Unlike remove and rename, it does not
            // require IsEditable.
            e.CanExecute = CanDuplicateSelectedTask();
            e.Handled = true;
        }

        /// <summary>
        /// Event handler for IcoCommands.RemoveTaskCommand. Handles removal behavior of a user library task.
        /// </summary>
        /// <param name="sender">Element raising the command</param>
        /// <param name="e">ExecutedRoutedEvent</param>
        private void OnRemoveTask(object sender, ExecutedRoutedEventArgs e)
        {
            // The user is asked to confirm before the selection is checked. Cancel or closing the
            // box returns without touching anything.
            MessageBoxResult result = MessageBox.Show(TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("ConfirmItemDeletionMessage"), TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("DeleteCaption"), MessageBoxButton.OKCancel);
            if (result != MessageBoxResult.OK)
            {
                return;
            }

            // Removal requires a selected file whose IsEditable flag is set, the same rule used by
            // OnCanRemoveTask.
            if (CanRemoveSelectedTask())
            {
                FileBrowserFileModel removedFileModel = GetSelectedFileModel();
                if (removedFileModel != null)
                {
                    // The file is deleted through LibraryManager first. The model object is still
                    // read afterwards to choose which browser to refresh.
                    LibraryManager.Instance.DeleteUserFileModel(removedFileModel);

                    PluginConfigurationModel pluginConfig = null;
                    if (removedFileModel.Data != null)
                    {
                        pluginConfig = removedFileModel.Data.Data as PluginConfigurationModel;
                    }

                    // Plugin tasks map to their browser by type. Anything without a configuration,
                    // such as a workflow, is refreshed in the workspace browser. A plugin type
                    // with no mapped browser leaves this null, and no browser is refreshed.
                    FileBrowser fileBrowserToUpdate = null;
                    if (pluginConfig != null)
                    {
                        fileBrowserToUpdate = GetFileBrowserFromPluginType(pluginConfig.PluginType);
                    }
                    else
                    {
                        fileBrowserToUpdate = workspaceFileBrowser;
                    }

                    if (fileBrowserToUpdate != null)
                    {
                        FileBrowserViewModel fileBrowserViewModel = fileBrowserToUpdate.DataContext as FileBrowserViewModel;
                        // Every top folder of the chosen browser is marked unloaded, so the
                        // deleted file disappears on the next load rather than staying in a cached
                        // listing.
                        foreach (FileBrowserFolderViewModel topFolder in fileBrowserViewModel.TopFolders)
                        {
                            topFolder.Folder.ResetLoadedStatus();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for IcoCommands.RemoveTaskCommand.CanExecute. Determines whether the clients can execute IcoCommands.RemoveTaskCommand.
        /// </summary>
        /// <param name="sender">Element raising the command</param>
        /// <param name="e">CanExecuteRoutedEventArgs</param>
        private void OnCanRemoveTask(object sender, CanExecuteRoutedEventArgs e)
        {
            // Relabels the menu item for the active tab, in the same way as OnCanDuplicateTask.
            MenuItem mi = e.Parameter as MenuItem;
            if (mi != null)
            {
                if (LibraryTabControl.SelectedItem == WorkflowsTabItem)
                {
                    mi.Header = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("RemoveWorkflowHeader");
                }
                else if (LibraryTabControl.SelectedItem == SourcesTabItem)
                {
                    mi.Header = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("RemoveSourceHeader");
                }
                else if (LibraryTabControl.SelectedItem == EncodersTabItem)
                {
                    mi.Header = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("RemoveEncoderHeader");
                }
                else if (LibraryTabControl.SelectedItem == DeploymentsTabItem)
                {
                    mi.Header = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("RemoveDeploymentHeader");
                }
            }

            // Enabled only when the selected file exists and is editable.
            e.CanExecute = CanRemoveSelectedTask();
            e.Handled = true;
        }

        /// <summary>
        /// Event handler for IcoCommands.Rename. Handles renaming behavior of a user library task.
        /// </summary>
        /// <param name="sender">Element raising the command</param>
        /// <param name="e">ExecutedRoutedEvent</param>
        private void OnRenameTask(object sender, ExecutedRoutedEventArgs e)
        {
            // Same editable-selection check as CanExecute. It is repeated here because the handler
            // may run without a prior CanExecute query.
            if (CanRenameSelectedTask())
            {
                FileBrowser activeFileBrowser = GetSelectedFileBrowser();
                if (activeFileBrowser != null)
                {
                    // The handler is first set to null so the lambda can refer to its own delegate
                    // and unsubscribe itself.
                    FileNameChangeRequestedHandler fileChangeHandler = null;
                    fileChangeHandler = new FileNameChangeRequestedHandler(
                        (obj, args) =>
                        {
                            // Unsubscribing first makes the handler one-shot. Each rename command
                            // attaches a fresh handler, and without this a later rename would also
                            // run the handlers from earlier requests.
                            activeFileBrowser.FileNameChangeRequested -= fileChangeHandler;

                            // Maintain the same file extension
                            string parentFolder = Path.GetDirectoryName(args.FileToRename.File.Url.LocalPath);
                            string extension = Path.GetExtension(args.FileToRename.File.Url.LocalPath);
                            // Only the base name comes from the user, and the old extension is
                            // re-applied. Example: renaming "C:\U\Sources\Old.epitask" to "New"
                            // gives "C:\U\Sources\New.epitask".
                            string fileToRenamePath = Path.Combine(parentFolder, args.FileName + extension);

                            FilenameValidator validator = new FilenameValidator();
                            // The base name is validated without its extension. If validation
                            // fails but none of the three flags is set, no message is shown and
                            // nothing is renamed.
                            if (!validator.Validate(Path.GetFileNameWithoutExtension(fileToRenamePath)))
                            {
                                if (validator.HasInvalidChars)
                                {
                                    MessageBox.Show("/\\*:?\"<>| characters are not allowed.", "Error Renaming Task");
                                }
                                else if (validator.IsNullOrEmpty)
                                {
                                    MessageBox.Show("The task name cannot be empty.", "Error Renamming Task");
                                }
                                else if (validator.IsPastMaxLength)
                                {
                                    MessageBox.Show("The task name is too long.", "Error Renaming Task");
                                }
                            }
                            else if (Path.GetFileNameWithoutExtension(args.FileToRename.File.FileName) != args.FileName)
                            {
                                // Reached only for a valid name that differs from the current base
                                // name. Typing the same name does nothing. The rename receives the
                                // bare name without the extension.
                                LibraryManager.Instance.RenameUserFileModel(args.FileToRename.File, args.FileName);

                                PluginConfigurationModel pluginConfiguration = null;
                                if (args.FileToRename.File.Data != null)
                                {
                                    pluginConfiguration = args.FileToRename.File.Data.Data as PluginConfigurationModel;
                                }

                                // Handle browser logic
                                FileBrowser fileBrowserToSelect = null;
                                FileBrowserFolderModel userFolderModel = null;
                                // A configured plugin is reselected in its type's browser and user
                                // folder. Other files go to the workspace browser and the user
                                // workspace folder.
                                if (pluginConfiguration != null)
                                {
                                    fileBrowserToSelect = GetFileBrowserFromPluginType(pluginConfiguration.PluginType);
                                    userFolderModel = GetUserFolderFromPluginType(pluginConfiguration.PluginType);
                                }
                                else
                                {
                                    fileBrowserToSelect = workspaceFileBrowser;
                                    userFolderModel = FileManager.Instance[FileManager.Folders.userWorkspaceFolder];
                                }

                                // A plugin type with no mapped browser skips reselection, although
                                // the rename has already happened.
                                if (fileBrowserToSelect != null)
                                {
                                    // The folder is selected first so the file grid shows that
                                    // folder. The task is then found there by its new base name.
                                    SelectAndShowUserTaskFolder(fileBrowserToSelect, userFolderModel);
                                    SelectAndShowTask(fileBrowserToSelect, args.FileName);
                                }
                            }

                            // Set on every path, including failed validation and unchanged names,
                            // so the browser treats the rename request as consumed.
                            args.Handled = true;
                        }
                        );
                    // Subscribes before starting the rename, so the browser's
                    // FileNameChangeRequested event is not missed.
                    activeFileBrowser.FileNameChangeRequested += fileChangeHandler;
                    // Starts the browser's in-place rename. The actual rename happens later, when
                    // the browser raises FileNameChangeRequested.
                    activeFileBrowser.RequestFileRenaming();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Event handler for IcoCommands.RenameTaskCommand.CanExecute. Determines whether the clients can execute IcoCommands.RenameTaskCommand.
        /// </summary>
        /// <param name="sender">Element raising the command</param>
        /// <param name="e">CanExecuteRoutedEventArgs</param>
        private void OnCanRenameTask(object sender, CanExecuteRoutedEventArgs e)
        {
            // Relabels the menu item for the active tab, in the same way as the duplicate and
            // remove checks.
            MenuItem mi = e.Parameter as MenuItem;
            if (mi != null)
            {
                if (LibraryTabControl.SelectedItem == WorkflowsTabItem)
                {
                    mi.Header = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("RenameWorkflowHeader");
                }
                else if (LibraryTabControl.SelectedItem == SourcesTabItem)
                {
                    mi.Header = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("RenameSourceHeader");
                }
                else if (LibraryTabControl.SelectedItem == EncodersTabItem)
                {
                    mi.Header = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("RenameEncoderHeader");
                }
                else if (LibraryTabControl.SelectedItem == DeploymentsTabItem)
                {
                    mi.Header = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("RenameDeploymentHeader");
                }
            }

            // Enabled under the same condition as removal: a selected, editable file.
            e.CanExecute = CanRenameSelectedTask();
            e.Handled = true;
        }

        /// <summary>
        /// True only for a selected file whose IsEditable is true. With no tab or no selection it
        /// returns false.
        /// </summary>
        private bool CanRemoveSelectedTask()
        {
            bool canRemove = false;
            FileBrowserFileModel selectedFileModel = GetSelectedFileModel();
            if (selectedFileModel != null && selectedFileModel.IsEditable)
            {
                canRemove = true;
            }

            return canRemove;
        }

        /// <summary>
        /// Same rule as removal: renaming requires a selected, editable file.
        /// </summary>
        private bool CanRenameSelectedTask()
        {
            bool canRename = false;
            FileBrowserFileModel selectedFileModel = GetSelectedFileModel();
            if (selectedFileModel != null && selectedFileModel.IsEditable)
            {
                canRename = true;
            }

            return canRename;
        }

        /// <summary>
        /// Any selected file qualifies, so files that cannot be removed or renamed can still be
        /// duplicated into a user folder.
        /// </summary>
        private bool CanDuplicateSelectedTask()
        {
            FileBrowserFileModel selectedFileModel = GetSelectedFileModel();
            bool canDuplicate = selectedFileModel != null;

            return canDuplicate;
        }

        /// <summary>
        /// Gets the currently selected FileBrowserFileModel.
        /// </summary>
        /// <returns>The FileBrowserFileModel that is currently selected.</returns>
        private FileBrowserFileModel GetSelectedFileModel()
        {
            // The tab decides which browser is read. Returns null when no tab item is selected,
            // when the tab is not one of the four library tabs, or when that browser has no
            // selected file.
            FileBrowserFileModel selectedFileModel = null;

            // The as-cast yields null if the selected item is not a TabItem, which leads to a null
            // result.
            TabItem activeTab = LibraryTabControl.SelectedItem as TabItem;
            if (activeTab != null)
            {
                FileBrowserFileViewModel selectedFileViewModel = null;
                if (activeTab == WorkflowsTabItem)
                {
                    selectedFileViewModel = workspaceFileBrowser.SelectedFileViewModel;
                }
                else if (activeTab == SourcesTabItem)
                {
                    selectedFileViewModel = tasksFileBrowser.SelectedFileViewModel;
                }
                else if (activeTab == EncodersTabItem)
                {
                    selectedFileViewModel = encodingsFileBrowser.SelectedFileViewModel;
                }
                else if (activeTab == DeploymentsTabItem)
                {
                    selectedFileViewModel = destinationsFileBrowser.SelectedFileViewModel;
                }

                // The file model is read from the view model's File property. A selected view
                // model with a null File also returns null.
                if (selectedFileViewModel != null)
                {
                    selectedFileModel = selectedFileViewModel.File;
                }
            }

            return selectedFileModel;
        }

        /// <summary>
        /// Gets the currently selected FileBrowser.
        /// </summary>
        /// <returns>The FileBrowser currently being viewed.</returns>
        private FileBrowser GetSelectedFileBrowser()
        {
            // Maps the active tab to its browser by the same four-way comparison as
            // GetSelectedFileModel. Any other selection returns null.
            FileBrowser selectedFileBrowser = null;

            TabItem activeTab = LibraryTabControl.SelectedItem as TabItem;
            if (activeTab != null)
            {
                if (activeTab == WorkflowsTabItem)
                {
                    selectedFileBrowser = workspaceFileBrowser;
                }
                else if (activeTab == SourcesTabItem)
                {
                    selectedFileBrowser = tasksFileBrowser;
                }
                else if (activeTab == EncodersTabItem)
                {
                    selectedFileBrowser = encodingsFileBrowser;
                }
                else if (activeTab == DeploymentsTabItem)
                {
                    selectedFileBrowser = destinationsFileBrowser;
                }
            }

            return selectedFileBrowser;
        }

        /// <summary>
        /// Shows a newly duplicated task by selecting its type's user folder and then the task
        /// named by its configuration Name. The plugin type is resolved through the same two
        /// helpers used after a rename.
        /// </summary>
        private void BrowseToDuplicatedTask(PluginConfigurationModel duplicatedPluginConfig)
        {
            FileBrowser fileBrowserToSelect = GetFileBrowserFromPluginType(duplicatedPluginConfig.PluginType);
            FileBrowserFolderModel userFolderModelToSelect = GetUserFolderFromPluginType(duplicatedPluginConfig.PluginType);

            SelectAndShowUserTaskFolder(fileBrowserToSelect, userFolderModelToSelect);
            SelectAndShowTask(fileBrowserToSelect, duplicatedPluginConfig.Name);
        }

        [Obsolete("Use LibraryManager.UpdateFolder instead. This is a duplication of functionality and does not work in all situations.")]
        internal void SelectAndShowTask(FileBrowser fileBrowser, string taskName)
        {
            // Queued at Background priority so it runs after higher-priority dispatcher work, such
            // as layout and data binding, has had a chance to refresh the file grid's items.
            this.Dispatcher.BeginInvoke(new ThreadStart
                (
                    delegate ()
                    {
                        // Takes a snapshot of the grid's current items. Items that are not
                        // FileBrowserFileViewModel are ignored.
                        List<FileBrowserFileViewModel> fileViewModels = fileBrowser.FileDataGrid.ItemsSource.OfType<FileBrowserFileViewModel>().ToList();
                        // Matches on the file name without extension, so "Task" finds
                        // "Task.epitask". With several matches, the first in grid order wins. With
                        // none, nothing is selected.
                        FileBrowserFileViewModel duplicateFileViewModel = fileViewModels.Where(fileViewModel => Path.GetFileNameWithoutExtension(fileViewModel.File.Url.LocalPath) == taskName).FirstOrDefault();
                        if (duplicateFileViewModel != null)
                        {
                            // DoScrollIntoView is set before IsSelected changes, so the selection
                            // change brings the item into view. Focus goes to the file view first
                            // so the selection shows as active.
                            ScrollIntoViewManager.DoScrollIntoView = true;
                            fileBrowser.CurrentFileView.Focus();
                            duplicateFileViewModel.IsSelected = true;
                        }
                    }
                ), DispatcherPriority.Background);
        }

        [Obsolete("Use LibraryManager.UpdateFolder instead. This is a duplication of functionality and does not work in all situations.")]
        internal void SelectAndShowUserTaskFolder(FileBrowser fileBrowser, FileBrowserFolderModel folderModelToSelect)
        {
            // A null browser, which can come from an unmapped plugin type, makes this a no-op.
            if (fileBrowser != null)
            {
                FileBrowserViewModel fileBrowserViewModel = fileBrowser.DataContext as FileBrowserViewModel;

                ObservableCollection<FileBrowserFolderViewModel> topFolders = fileBrowserViewModel.TopFolders;
                // Finds the top folder by comparing local paths. With no match, nothing happens
                // and the popup is not opened.
                FileBrowserFolderViewModel userFolderViewModel = topFolders.Where(folderViewModel => folderViewModel.Url.LocalPath == folderModelToSelect.Url.LocalPath).FirstOrDefault();
                if (userFolderViewModel != null)
                {
                    // The folder is marked unloaded so its next load includes any file just added
                    // or renamed.
                    userFolderViewModel.Folder.ResetLoadedStatus(); // Dirty the folder so that it will show a newly added item.
                    // Declared before assignment so the lambda can unsubscribe itself. The handler
                    // runs once, on the next Loaded of the popup tree view.
                    RoutedEventHandler loadedHandler = null;
                    loadedHandler = new RoutedEventHandler(
                        (param0, param1) =>
                        {
                            // Removed first, so a later opening of the popup does not repeat this
                            // selection logic.
                            fileBrowser.popupFolderTreeView.Loaded -= loadedHandler;

                            ItemContainerGenerator treeGenerator = fileBrowser.popupFolderTreeView.ItemContainerGenerator;
                            // The tree item exists only once the popup's tree has been loaded,
                            // which is why this runs in the Loaded handler. The view model is
                            // selected even if no container is found.
                            TreeViewItem userFolderTreeViewItem = treeGenerator.ContainerFromItem(userFolderViewModel) as TreeViewItem;
                            userFolderViewModel.IsSelected = true; // Selects the folder.
                            if (userFolderTreeViewItem != null)
                            {
                                userFolderTreeViewItem.IsSelected = true; // Scroll the folder into view.
                                // Calls the non-public TreeViewItem.Select method through
                                // reflection with true, in addition to setting IsSelected on the
                                // item.
                                MethodInfo selectMethodInfo = typeof(TreeViewItem).GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic);
                                selectMethodInfo.Invoke(userFolderTreeViewItem, new object[] { true });
                            }

                            // Closes the folder popup again once the selection has been applied.
                            fileBrowser.openFolderViewPopup.IsChecked = false;
                        });
                    // Attached before the popup is opened, so the Loaded raised by opening it is
                    // caught.
                    fileBrowser.popupFolderTreeView.Loaded += loadedHandler;
                    // Checking the toggle opens the folder popup and loads its tree view, which
                    // triggers the handler above.
                    fileBrowser.openFolderViewPopup.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Maps a plugin type to its user folder. Destination and encoder have their own folders,
        /// and the file and monitor sources share the sources folder. Any other type returns null.
        /// </summary>
        private FileBrowserFolderModel GetUserFolderFromPluginType(PluginTypes pluginType)
        {
            FileBrowserFolderModel userFolderModel = null;
            switch (pluginType)
            {
                case PluginTypes.destination:
                    userFolderModel = FileManager.Instance[FileManager.Folders.userDestinationsTaskFolder];
                    break;
                case PluginTypes.encoder:
                    userFolderModel = FileManager.Instance[FileManager.Folders.userEncodingsTaskFolder];
                    break;
                case PluginTypes.filesource:
                case PluginTypes.monitorsource:
                    userFolderModel = FileManager.Instance[FileManager.Folders.userSourcesTaskFolder];
                    break;
            }

            return userFolderModel;
        }

        /// <summary>
        /// Maps a plugin type to the browser that lists it, with the same cases as
        /// GetUserFolderFromPluginType. Any other type returns null, and callers then skip their
        /// browser updates.
        /// </summary>
        private FileBrowser GetFileBrowserFromPluginType(PluginTypes pluginType)
        {
            FileBrowser fileBrowserForPlugin = null;
            switch (pluginType)
            {
                case PluginTypes.destination:
                    fileBrowserForPlugin = destinationsFileBrowser;
                    break;
                case PluginTypes.encoder:
                    fileBrowserForPlugin = encodingsFileBrowser;
                    break;
                case PluginTypes.filesource:
                case PluginTypes.monitorsource:
                    fileBrowserForPlugin = tasksFileBrowser;
                    break;
            }

            return fileBrowserForPlugin;
        }

        /// <summary>
        /// Raises the WorkflowBrowserLoaded event.
        /// </summary>
        private void RaiseWorkflowBrowserLoaded()
        {
            // Checks for subscribers before raising, because invoking an event with no handlers
            // attached would throw. Each Raise method is reached once per instance, through its
            // Loaded guard.
            if (WorkflowBrowserLoaded != null)
            {
                WorkflowBrowserLoaded(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises the SourceBrowserLoaded event.
        /// </summary>
        private void RaiseSourceBrowserLoaded()
        {
            if (SourceBrowserLoaded != null)
            {
                SourceBrowserLoaded(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises the EncoderBrowserLoaded event.
        /// </summary>
        private void RaiseEncoderBrowserLoaded()
        {
            if (EncoderBrowserLoaded != null)
            {
                EncoderBrowserLoaded(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises the DeploymentBrowserLoaded event.
        /// </summary>
        private void RaiseDeploymentBrowserLoaded()
        {
            if (DeploymentBrowserLoaded != null)
            {
                DeploymentBrowserLoaded(this, new EventArgs());
            }
        }

        /// <summary>
        /// Creates a new desktop deployment task by copying a template that ships next to the
        /// executing assembly into the user destinations folder. It then shows the deployments tab
        /// and reloads that folder.
        /// </summary>
        private void OnNewDesktopDeployment(object sender, ExecutedRoutedEventArgs e)
        {
            // Template paths are relative to the directory of the assembly that contains this
            // code, not to the current working directory.
            string resourcesPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // If the template file is missing, the command does nothing: no copy, no tab switch
            // and no refresh.
            string inputPath = Path.Combine(resourcesPath, "resources\\DefaultTemplates\\Deployments\\Desktop\\Untitled.epitask");
            if (File.Exists(inputPath))
            {
                FileBrowserFolderModel deploymentFolder = FileManager.Instance[FileManager.Folders.userDestinationsTaskFolder];
                // Example: the first copy is destinations\Deployment.epitask. If that exists, the
                // path returned by GenerateUniquePath is used instead.
                string outputPath = Path.Combine(deploymentFolder.Url.LocalPath, "Deployment.epitask");
                outputPath = FileUtilities.Instance.GenerateUniquePath(outputPath);
                try
                {
                    File.Copy(inputPath, outputPath);
                }
                catch (Exception ex)
                {
                    // A failed copy is only logged as a warning. The tab switch and refresh below
                    // still run, using the output path even if no file was written there.
                    Logger.Log(Logger.LogLevel.warning, ex.Message);
                }

                // Change tab to move the new deployment into view.
                LibraryTabControl.SelectedItem = DeploymentsTabItem;

                // Refresh the destination folder.
                FileBrowserFolderViewModel userDestinationsFolderViewModel = LibraryManager.Instance.LibraryViewModel.CreateUserDestinationsFolder();
                // Reloads the user destinations folder in the deployments browser and passes the
                // new file's URL to LibraryManager.UpdateFolder.
                LibraryManager.Instance.UpdateFolder(userDestinationsFolderViewModel, destinationsFileBrowser.DataContext as FileBrowserViewModel, true, new UrlModel { Url = UrlModel.FileUrlFromPath(outputPath) });
            }
        }

        /// <summary>
        /// Same template-copy flow as OnNewDesktopDeployment. It uses the encoder template, writes
        /// Encoder.epitask into the user encodings folder, shows the encoders tab and refreshes
        /// that browser.
        /// </summary>
        private void OnNewEncoderCommand(object sender, ExecutedRoutedEventArgs e)
        {
            string resourcesPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string inputPath = Path.Combine(resourcesPath, "resources\\DefaultTemplates\\Encoders\\Untitled.epitask");
            if (File.Exists(inputPath))
            {
                FileBrowserFolderModel deploymentFolder = FileManager.Instance[FileManager.Folders.userEncodingsTaskFolder];
                string outputPath = Path.Combine(deploymentFolder.Url.LocalPath, "Encoder.epitask");
                outputPath = FileUtilities.Instance.GenerateUniquePath(outputPath);
                try
                {
                    File.Copy(inputPath, outputPath);
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogLevel.warning, ex.Message);
                }

                // Change tab to move the new encoder into view.
                LibraryTabControl.SelectedItem = EncodersTabItem;

                // Refresh the encoder folder.
                FileBrowserFolderViewModel userDestinationsFolderViewModel = LibraryManager.Instance.LibraryViewModel.CreateUserEncodersFolder();
                LibraryManager.Instance.UpdateFolder(userDestinationsFolderViewModel, encodingsFileBrowser.DataContext as FileBrowserViewModel, true, new UrlModel { Url = UrlModel.FileUrlFromPath(outputPath) });
            }
        }

        /// <summary>
        /// Same template-copy flow, using the file-list source template. The copy is named "File
        /// List.epitask" in the user sources folder and shown on the sources tab.
        /// </summary>
        private void OnNewFileList(object sender, ExecutedRoutedEventArgs e)
        {
            string resourcesPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string inputPath = Path.Combine(resourcesPath, "resources\\DefaultTemplates\\Sources\\FileList\\Untitled.epitask");
            if (File.Exists(inputPath))
            {
                FileBrowserFolderModel deploymentFolder = FileManager.Instance[FileManager.Folders.userSourcesTaskFolder];
                string outputPath = Path.Combine(deploymentFolder.Url.LocalPath, "File List.epitask");
                outputPath = FileUtilities.Instance.GenerateUniquePath(outputPath);
                try
                {
                    File.Copy(inputPath, outputPath);
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogLevel.warning, ex.Message);
                }

                // Change tab to move the new source into view.
                LibraryTabControl.SelectedItem = SourcesTabItem;

                // Refresh the source folder.
                FileBrowserFolderViewModel userDestinationsFolderViewModel = LibraryManager.Instance.LibraryViewModel.CreateUserSourcesFolder();
                LibraryManager.Instance.UpdateFolder(userDestinationsFolderViewModel, tasksFileBrowser.DataContext as FileBrowserViewModel, true, new UrlModel { Url = UrlModel.FileUrlFromPath(outputPath) });
            }
        }

        /// <summary>
        /// Same template-copy flow, using the monitor source template. The copy is named "Watch
        /// Folder.epitask" in the user sources folder, the same folder used for file lists.
        /// </summary>
        private void OnNewMonitorCommand(object sender, ExecutedRoutedEventArgs e)
        {
            string resourcesPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string inputPath = Path.Combine(resourcesPath, "resources\\DefaultTemplates\\Sources\\Monitor\\Untitled.epitask");
            if (File.Exists(inputPath))
            {
                FileBrowserFolderModel deploymentFolder = FileManager.Instance[FileManager.Folders.userSourcesTaskFolder];
                string outputPath = Path.Combine(deploymentFolder.Url.LocalPath, "Watch Folder.epitask");
                outputPath = FileUtilities.Instance.GenerateUniquePath(outputPath);
                try
                {
                    File.Copy(inputPath, outputPath);
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogLevel.warning, ex.Message);
                }

                // Change tab to move the new source into view.
                LibraryTabControl.SelectedItem = SourcesTabItem;

                // Refresh the source folder.
                FileBrowserFolderViewModel userDestinationsFolderViewModel = LibraryManager.Instance.LibraryViewModel.CreateUserSourcesFolder();
                LibraryManager.Instance.UpdateFolder(userDestinationsFolderViewModel, tasksFileBrowser.DataContext as FileBrowserViewModel, true, new UrlModel { Url = UrlModel.FileUrlFromPath(outputPath) });
            }
        }

        /// <summary>
        /// Same template-copy flow, using the YouTube deployment template. The copy is named
        /// YouTube.epitask in the user destinations folder and shown on the deployments tab.
        /// </summary>
        private void OnNewYouTubeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            string resourcesPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string inputPath = Path.Combine(resourcesPath, "resources\\DefaultTemplates\\Deployments\\YouTube\\Untitled.epitask");
            if (File.Exists(inputPath))
            {
                FileBrowserFolderModel deploymentFolder = FileManager.Instance[FileManager.Folders.userDestinationsTaskFolder];
                string outputPath = Path.Combine(deploymentFolder.Url.LocalPath, "YouTube.epitask");
                outputPath = FileUtilities.Instance.GenerateUniquePath(outputPath);
                try
                {
                    File.Copy(inputPath, outputPath);
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogLevel.warning, ex.Message);
                }

                // Change tab to move the new deployment into view.
                LibraryTabControl.SelectedItem = DeploymentsTabItem;

                // Refresh the destination folder.
                FileBrowserFolderViewModel userDestinationsFolderViewModel = LibraryManager.Instance.LibraryViewModel.CreateUserDestinationsFolder();
                LibraryManager.Instance.UpdateFolder(userDestinationsFolderViewModel, destinationsFileBrowser.DataContext as FileBrowserViewModel, true, new UrlModel { Url = UrlModel.FileUrlFromPath(outputPath) });
            }
        }
    }
}
