/*
 * Singleton that runs the user library's save, organize, reload, delete, rename and copy actions
 * for workflow and task files, and keeps the library's file-browser trees in step with the disk.
 * The dialog flows pick a user folder view model, open a SaveDialog on it, write the chosen file
 * when in save mode, and then call UpdateFolder to reset and optionally select the new file. The
 * dialog and reload methods read LibraryViewModel through Instance, so it must be assigned first.
 * Each flow creates its own folder view model and cleans it up in a finally block. Disk errors
 * inside the try blocks are logged and shown in a message box rather than rethrown.
 */
using System;
using System.IO;
using System.Windows;
using Obratia.Ico.AttachedBehavior;
using Obratia.Ico.DataModel;
using Obratia.Ico.Editor;
using Obratia.Ico.FileBrowsing;
using Obratia.Ico.FileBrowsing.ViewModel;
using Obratia.Outrun;
using Obratia.Outrun.Utilities.Logging;
using Obratia.Outrun.Utilities.WpfUtilities;

namespace Obratia.Ico.Library
{
	/// <summary>
	/// Reached only through Instance; the private constructor stops other code from creating a
	/// second copy.
	/// </summary>
	public sealed class LibraryManager
	{
		private static readonly LibraryManager instance = new LibraryManager();

		/// <summary>
		/// Stays null until assigned from outside; nothing in this class sets it.
		/// </summary>
		private LibraryViewModel libraryViewModel = null;

		private LibraryManager()
		{
		}

		public static LibraryManager Instance
		{
			get { return instance; }
		}

		public LibraryViewModel LibraryViewModel
		{
			get { return libraryViewModel; }
			set { libraryViewModel = value; }
		}

		#region Move / Copy / Rename / Delete

		/// <summary>
		/// Prepares a freshly created user folder for the save dialog by hiding bookmark, refresh,
		/// source, destination, watch and organize menu items. It also enables creating new entries
		/// and deleting children. It changes and returns the same instance.
		/// </summary>
		private FileBrowserFolderViewModel UpdateSaveAsFloderViewModel(FileBrowserFolderViewModel folderViewModel)
		{
			folderViewModel.MenuItemDeleteBookmarkVisibility = Visibility.Collapsed;
			folderViewModel.MenuItemRefreshVisibility = Visibility.Collapsed;
			folderViewModel.Folder.IsSystemNewEnabled = true;
			folderViewModel.Folder.IsChildrenSystemNewEnabled = true;
			folderViewModel.Folder.IsChildrenSystemDeleteEnabled = true;
			folderViewModel.MenuItemAddAsDestinationFolderVisibility = Visibility.Collapsed;
			folderViewModel.MenuItemAddAsSourceVisibility = Visibility.Collapsed;
			folderViewModel.MenuItemAddAsWatchFolderVisibility = Visibility.Collapsed;
			folderViewModel.MenuItemOrganizeVisibility = Visibility.Collapsed;
			return folderViewModel;
		}

		/// <summary>
		/// Tasks get the "epitask" extension and workflows get "episubmission". The dialog opens
		/// with defaultName as its proposed name, rooted at the given folder.
		/// </summary>
		private SaveDialog CreateSaveDialog(string defaultName, bool isTask, SaveDialog.DialogMode mode, FileBrowserFolderViewModel folderViewModel)
		{
			SaveDialog saveDialog = new SaveDialog(mode);
			saveDialog.SaveName = defaultName;
			saveDialog.SetRootFolder(folderViewModel);
			saveDialog.Extension = isTask == true ? "epitask" : "episubmission";
			return saveDialog;
		}

		/// <summary>
		/// Both the dialog's folder and the browser's second top folder are reset so their children
		/// reload from disk. When focusSavedFile is set, the first file under that top folder whose
		/// Url string equals selectedUrl.Url exactly is selected. If none matches, nothing beyond
		/// the folder gets selected.
		/// </summary>
		public void UpdateFolder(FileBrowserFolderViewModel folderViewModel, FileBrowserViewModel browserViewModelRefresh, bool focusSavedFile, UrlModel selectedUrl)
		{
			folderViewModel.Folder.ResetLoadedStatus();

			// Index 1 is fixed, so the browser must hold at least two top folders.
			FileBrowserFolderViewModel folderViewModelRefresh = browserViewModelRefresh.TopFolders[1];

			folderViewModelRefresh.Folder.ResetLoadedStatus();

			if (focusSavedFile)
			{
				browserViewModelRefresh.SelectedFolderViewModel = folderViewModelRefresh;
				folderViewModelRefresh.IsSelected = true;

				// The walk stops at the first match, so a duplicate URL further down is never
				// selected.
				foreach (TreeViewItemViewModel childItemViewModel in folderViewModelRefresh.ChildrenFilesRecurse)
				{
					if (childItemViewModel is FileBrowserFileViewModel && (childItemViewModel as FileBrowserFileViewModel).Url.Url == selectedUrl.Url)
					{
						// The scroll flag is raised before IsSelected changes, so it is already
						// set when the selection takes effect.
						ScrollIntoViewManager.DoScrollIntoView = true;
						childItemViewModel.IsSelected = true;
						break;
					}
				}
			}
		}

		/// <summary>
		/// The null canvas sends SaveWorkflowWithDialog to its File.Copy branch, copying sourcePath
		/// to the chosen location.
		/// </summary>
		public void SaveWorkflowAsFromLibrary(string sourcePath, string saveName)
		{
			SaveWorkflowWithDialog(sourcePath, saveName /* name */, true /* focusSavedFile */, null /* editorCanvas */, 0, SaveDialog.DialogMode.save);
		}

		/// <summary>
		/// The empty path is never read, because the non-null canvas makes SaveWorkspace write the
		/// file.
		/// </summary>
		public void SaveWorkflowAsFromGraph(EditorCanvas editorCanvas, int priority, string saveName)
		{
			SaveWorkflowWithDialog("", saveName /* name */, true /* focusSavedFile */, editorCanvas, priority, SaveDialog.DialogMode.save);
		}

		/// <summary>
		/// Same as the overload above, but the dialog opens with no proposed name.
		/// </summary>
		public void SaveWorkflowAsFromGraph(EditorCanvas editorCanvas, int priority)
		{
			SaveWorkflowWithDialog("", "" /* name */, true /* focusSavedFile */, editorCanvas, priority, SaveDialog.DialogMode.save);
		}

		/// <summary>
		/// Organize mode writes no file; OK only refreshes the workspace tree, without selecting
		/// anything.
		/// </summary>
		public void OrganizeWorkflows()
		{
			SaveWorkflowWithDialog("", "" /* name */, false, null, 0, SaveDialog.DialogMode.organize);
		}

		/// <summary>
		/// Returns true when the user confirms the dialog and false when it is cancelled. Workflows
		/// always use the user workflows folder and the workspace browser, and isTask false gives
		/// the "episubmission" extension.
		/// </summary>
		private bool SaveWorkflowWithDialog(string path, string saveName, bool focusSavedFile, EditorCanvas editorCanvas, int priority, SaveDialog.DialogMode mode)
		{
			FileBrowserViewModel browserViewModelRefresh = null;
			FileBrowserFolderViewModel folderViewModel = null;

			try
			{
				browserViewModelRefresh = LibraryManager.Instance.LibraryViewModel.WorkspaceFileBrowserViewModel;

				folderViewModel = LibraryManager.Instance.LibraryViewModel.CreateUserWorkflowsFolder();

				folderViewModel = UpdateSaveAsFloderViewModel(folderViewModel);

				var saveDialog = CreateSaveDialog(saveName, false, mode, folderViewModel);
				// OkSelected, SaveName and SelectedUrl are read right after this call, once the
				// dialog has closed.
				saveDialog.ShowDialog();

				// Reset whether or not the user confirmed, so changes made inside the dialog show
				// on the next load.
				folderViewModel.Folder.ResetLoadedStatus();
				folderViewModel.Folder.LoadChildrenRecurse = true;

				if (saveDialog.OkSelected)
				{
					if (mode == SaveDialog.DialogMode.save)
					{
						// Save Workflow
						if (editorCanvas != null)
						{
							SaveWorkspace(saveDialog.SaveName, saveDialog.SelectedUrl.LocalPath, editorCanvas, priority);
						}
						else
						{
							// Overwrite is true, so saving over an existing workflow replaces it
							// without error.
							File.Copy(path, saveDialog.SelectedUrl.LocalPath, true);
						}
					}

					UpdateFolder(folderViewModel, LibraryManager.Instance.LibraryViewModel.WorkspaceFileBrowserViewModel, focusSavedFile, saveDialog.SelectedUrl);
					return true;
				}
				else
				{
					// On cancel, only the workspace browser's second top folder is reset, and
					// nothing is selected.
					FileBrowserFolderViewModel folderViewModelRefresh = browserViewModelRefresh.TopFolders[1];
					folderViewModelRefresh.Folder.ResetLoadedStatus();
					return false;
				}
			}
			finally
			{
				// The folder view model belongs to this call and is cleaned up on every exit path.
				folderViewModel.CleanUp();
			}
		}

		public bool SavePluginConfigurationWithDialog(PluginConfigurationModel pluginConfigurationModel)
		{
			return SavePluginConfigurationWithDialog(pluginConfigurationModel, pluginConfigurationModel.Name, false, SaveDialog.DialogMode.save);
		}

		public bool SavePluginConfigurationWithDialog(PluginConfigurationModel pluginConfigurationModel, bool focusSavedFile)
		{
			return SavePluginConfigurationWithDialog(pluginConfigurationModel, pluginConfigurationModel.Name, focusSavedFile, SaveDialog.DialogMode.save);
		}

		public bool SavePluginConfigurationWithDialog(PluginConfigurationModel pluginConfigurationModel, string saveName, bool focusSavedFile)
		{
			return SavePluginConfigurationWithDialog(pluginConfigurationModel, saveName, focusSavedFile, SaveDialog.DialogMode.save);
		}

		public bool OrganizeTasks(PluginConfigurationModel pluginConfigurationModel)
		{
			return SavePluginConfigurationWithDialog(pluginConfigurationModel, "", false, SaveDialog.DialogMode.organize);
		}

		/// <summary>
		/// Works like the workflow flow, but the target folder, browser and library tab depend on
		/// the plugin type. Returns true on OK and false on cancel.
		/// </summary>
		private bool SavePluginConfigurationWithDialog(PluginConfigurationModel pluginConfigurationModel, string saveName, bool focusSavedFile, SaveDialog.DialogMode mode)
		{
			FileBrowserViewModel browserViewModelRefresh = null;
			FileBrowserFolderViewModel folderViewModel = null;

			try
			{
				// Invoke with Send priority runs the delegate on the UI thread and waits for it to
				// finish. The two captured locals are therefore set before the code below reads
				// them.
				MainApplicationWindow.Instance.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Threading.ThreadStart(
				delegate
				{
					TaskLibrary taskLibrary = Obratia.Outrun.Utilities.WpfUtilities.VisualTreeHelperExtensions.FindVisualChild<TaskLibrary>(MainApplicationWindow.Instance);

					// The three source types share the sources folder and tab. Encoder and
					// destination each have their own folder, browser and tab.
					switch (pluginConfigurationModel.PluginType)
					{
						case PluginTypes.filesource:
						case PluginTypes.monitorsource:
						case PluginTypes.iseqsource:
							folderViewModel = LibraryManager.Instance.LibraryViewModel.CreateUserSourcesFolder();
							browserViewModelRefresh = LibraryManager.Instance.LibraryViewModel.SourcesFileBrowserViewModel;
							taskLibrary.LibraryTabControl.SelectedItem = taskLibrary.SourcesTabItem;
							break;
						case PluginTypes.encoder:
							folderViewModel = LibraryManager.Instance.LibraryViewModel.CreateUserEncodersFolder();
							browserViewModelRefresh = LibraryManager.Instance.LibraryViewModel.EncodingsFileBrowserViewModel;
							taskLibrary.LibraryTabControl.SelectedItem = taskLibrary.EncodersTabItem;
							break;
						case PluginTypes.destination:
							folderViewModel = LibraryManager.Instance.LibraryViewModel.CreateUserDestinationsFolder();
							browserViewModelRefresh = LibraryManager.Instance.LibraryViewModel.DestinationsFileBrowserViewModel;
							taskLibrary.LibraryTabControl.SelectedItem = taskLibrary.DeploymentsTabItem;
							break;
					}
				}
				));

				folderViewModel = UpdateSaveAsFloderViewModel(folderViewModel);

				// isTask true makes the dialog use the "epitask" extension.
				SaveDialog saveDialog = CreateSaveDialog(saveName, true, mode, folderViewModel);
				saveDialog.ShowDialog();

				folderViewModel.Folder.ResetLoadedStatus();
				folderViewModel.Folder.LoadChildrenRecurse = true;

				if (saveDialog.OkSelected)
				{
					UrlModel selectedUrl = saveDialog.SelectedUrl;

					if (mode == SaveDialog.DialogMode.save)
					{
						// The confirmed name is written into the configuration, and it also sets
						// the file name inside SavePluginConfiguration.
						SavePluginConfiguration(pluginConfigurationModel, saveDialog.SaveName, saveDialog.SelectedUrl.LocalPath);
					}

					UpdateFolder(folderViewModel, browserViewModelRefresh, focusSavedFile, saveDialog.SelectedUrl);
					return true;

				}
				else
				{
					FileBrowserFolderViewModel folderViewModelRefresh = browserViewModelRefresh.TopFolders[1];
					folderViewModelRefresh.Folder.ResetLoadedStatus();
					return false;
				}
			}
			finally
			{
				folderViewModel.CleanUp();
			}
		}

		/// <summary>
		/// Resets the user folder for the plugin's type and selects url in that browser, switching
		/// the library to the matching tab. It opens no dialog.
		/// </summary>
		public void ReloadAndSelectItem(PluginConfigurationModel pluginConfigurationModel, UrlModel url)
		{
			FileBrowserViewModel browserViewModelRefresh = null;
			FileBrowserFolderViewModel folderViewModel = null;

			try
			{
				MainApplicationWindow.Instance.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Threading.ThreadStart(
				delegate
				{
					TaskLibrary taskLibrary = Obratia.Outrun.Utilities.WpfUtilities.VisualTreeHelperExtensions.FindVisualChild<TaskLibrary>(MainApplicationWindow.Instance);

					switch (pluginConfigurationModel.PluginType)
					{
						case PluginTypes.filesource:
						case PluginTypes.monitorsource:
						case PluginTypes.iseqsource:
							folderViewModel = LibraryManager.Instance.LibraryViewModel.CreateUserSourcesFolder();
							browserViewModelRefresh = LibraryManager.Instance.LibraryViewModel.SourcesFileBrowserViewModel;
							taskLibrary.LibraryTabControl.SelectedItem = taskLibrary.SourcesTabItem;
							break;
						case PluginTypes.encoder:
							folderViewModel = LibraryManager.Instance.LibraryViewModel.CreateUserEncodersFolder();
							browserViewModelRefresh = LibraryManager.Instance.LibraryViewModel.EncodingsFileBrowserViewModel;
							taskLibrary.LibraryTabControl.SelectedItem = taskLibrary.EncodersTabItem;
							break;
						case PluginTypes.destination:
							folderViewModel = LibraryManager.Instance.LibraryViewModel.CreateUserDestinationsFolder();
							browserViewModelRefresh = LibraryManager.Instance.LibraryViewModel.DestinationsFileBrowserViewModel;
							taskLibrary.LibraryTabControl.SelectedItem = taskLibrary.DeploymentsTabItem;
							break;
					}
				}));

				folderViewModel = UpdateSaveAsFloderViewModel(folderViewModel);

				// A failed reload is only logged as a warning; the cleanup in the outer finally
				// still runs.
				try
				{
					folderViewModel.Folder.ResetLoadedStatus();
					folderViewModel.Folder.LoadChildrenRecurse = true;
					UpdateFolder(folderViewModel, browserViewModelRefresh, true, url);
				}
				catch (Exception e)
				{
					Obratia.Outrun.Utilities.Logging.Logger.Log(Obratia.Outrun.Utilities.Logging.Logger.LogLevel.warning, this, "Unable to reload folder" + e);
				}
			}
			finally
			{
				folderViewModel.CleanUp();
			}
		}

		/// <summary>
		/// Serializes the graph that starts at editorCanvas.SourceNode into a submission and writes
		/// its bytes to url.
		/// </summary>
		public void SaveWorkspace(string name, string url, EditorCanvas editorCanvas, int priority)
		{
			FileStream fileout = null;
			global::Obratia.Outrun.Properties submission = null;

			try
			{
				// The packet is built for the current cluster with the given name and priority.
				global::Obratia.Outrun.Properties packet = NodeHelper.CreateSubmissionPacket(editorCanvas.SourceNode, ClusterManagerModel.Instance.CurrentCluster, name, priority, 0);
				AppHelperDataProvider.Instance.WriteSubmission(packet, out submission);

				// FileMode.Create replaces an existing file at url.
				fileout = new FileStream(url, FileMode.Create);
				PropertyBinary pb = submission.getProperty("file-content") as PropertyBinary;
				fileout.Write(pb.Value, 0, pb.Value.Length);
			}
			catch (Exception e)
			{
				// submission is still null here if the failure came before WriteSubmission set it.
				Logger.Log(Logger.LogLevel.error, this, "Unable to save Workflow: " + submission);
				MessageBox.Show(TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("UnableToSaveWorkflow") + (string.IsNullOrEmpty(e.Message) ? "" : (":\n" + e.Message)), "Error");
			}
			finally
			{
				if (fileout != null)
				{
					fileout.Close();
				}
			}
		}

		public void SavePluginConfiguration(PluginConfigurationModel pluginConfigurationModel, string url)
		{
			SavePluginConfiguration(pluginConfigurationModel, pluginConfigurationModel.Name, url);
		}

		/// <summary>
		/// Writes the configuration to a file named after name in the same folder as url, then
		/// deletes the old file and reselects the new one when the path changed.
		/// </summary>
		public void SavePluginConfiguration(PluginConfigurationModel pluginConfigurationModel, string name, string url)
		{
			// The name is written into the model's own "configuration" properties before
			// serializing, so the model keeps the new name.
			global::Obratia.Outrun.Properties explorer = pluginConfigurationModel.ValuesProperty.getProperties("configuration");
			explorer.set("name", name);

			global::Obratia.Outrun.Properties results = null;
			// This call is outside the try, so its exceptions reach the caller instead of the
			// message box.
			AppHelperDataProvider.Instance.WriteConfiguration(pluginConfigurationModel.ValuesProperty, out results, pluginConfigurationModel.PluginType);

			FileStream fileout = null;

			try
			{
				string oldUrlString = url;

				FileInfo info = new FileInfo(url);
				// The extension is always ".epitask", whatever url had. Example: url
				// C:\lib\a.epitask with name b gives C:\lib\b.epitask.
				string newUrlString = info.DirectoryName + Path.DirectorySeparatorChar + name + ".epitask";

				// The old file is deleted only after the new one has been written, and only when
				// the new path names a different file.
				fileout = new FileStream(newUrlString, FileMode.Create);

				PropertyBinary b2 = results.getProperty("file-content") as PropertyBinary;
				fileout.Write(b2.Value, 0, b2.Value.Length);
				fileout.Flush();

				// Paths are compared in full form and ignoring case. In the example above,
				// a.epitask is deleted. For url C:\lib\B.epitask with name b, the paths match, so
				// the file just written is kept.
				if (!string.Equals(Path.GetFullPath(oldUrlString), Path.GetFullPath(newUrlString), StringComparison.OrdinalIgnoreCase))
				{
					File.Delete(oldUrlString);
				}

				// This ordinal string compare differs from the one above. In the B versus b case,
				// no delete happens, yet the reload and selection still run.
				if (oldUrlString != newUrlString)
				{
					UrlModel newFileUrlModel = new UrlModel();
					newFileUrlModel.Url = UrlModel.FileUrlFromPath(newUrlString);
					ReloadAndSelectItem(pluginConfigurationModel, newFileUrlModel);
				}
			}
			catch (Exception e)
			{
				Logger.Log(Logger.LogLevel.error, this, "Unable to save Task: " + results + System.Environment.NewLine + e);
				// The detailed error only goes to the log; the user sees a fixed message.
				new Action(() => MessageBox.Show("Unable to save Task", "Error"))();
			}
			finally
			{
				if (fileout != null)
				{
					fileout.Close();
				}
			}
		}

		/// <summary>
		/// Deletes only files marked editable that still exist; anything else is silently skipped.
		/// </summary>
		public void DeleteUserFileModel(FileBrowserFileModel fileModel)
		{
			if (fileModel.IsEditable == true)
			{
				string urlString = fileModel.Url.LocalPath;

				if (File.Exists(urlString) == true)
				{
					try
					{
						File.Delete(urlString);
					}
					catch (Exception e)
					{
						Obratia.Outrun.Utilities.Logging.Logger.Log(Obratia.Outrun.Utilities.Logging.Logger.LogLevel.error, this, string.Format("Unable to delete Task: {0}. Error: {1}", urlString, e.Message));
						new Action(() => MessageBox.Show(e.Message, "Error Deleting Task"))();
					}
				}
			}
		}

		/// <summary>
		/// Keeps the original extension and folder, replacing only the base name. Example:
		/// C:\lib\a.epitask renamed to b becomes C:\lib\b.epitask.
		/// </summary>
		public void RenameUserFileModel(FileBrowserFileModel fileModelToRename, string name)
		{
			if (fileModelToRename.IsEditable == true)
			{
				string directoryOnly = Path.GetDirectoryName(fileModelToRename.Url.LocalPath);
				string extension = Path.GetExtension(fileModelToRename.Url.LocalPath);
				string newFileName = Path.Combine(directoryOnly, name + extension);

				try
				{
					// Copy without overwrite throws if the target exists, which includes renaming
					// to the same name. The original is then not deleted.
					File.Copy(fileModelToRename.Url.LocalPath, newFileName);
					File.Delete(fileModelToRename.Url.LocalPath);
				}
				catch (Exception e)
				{
					Obratia.Outrun.Utilities.Logging.Logger.Log(Obratia.Outrun.Utilities.Logging.Logger.LogLevel.error, this, string.Format("Unable to rename task: {0} to {1}", fileModelToRename.Url.LocalPath, newFileName));
					new Action(() => MessageBox.Show(e.Message, "Error Renaming Task"))();
				}
			}
		}

		/// <summary>
		/// Does not overwrite: an existing destination raises an error that is logged and shown
		/// instead of thrown.
		/// </summary>
		public void Copy(string sourceFile, string destinationFile)
		{
			try
			{
				File.Copy(sourceFile, destinationFile);
			}
			catch (Exception e)
			{
				Obratia.Outrun.Utilities.Logging.Logger.Log(Obratia.Outrun.Utilities.Logging.Logger.LogLevel.error, this, string.Format("Unable to copy {0} to {1}", sourceFile, destinationFile));
				new Action(() => MessageBox.Show(e.Message, "Error Copying File"))();
			}
		}
		#endregion
	}
}
