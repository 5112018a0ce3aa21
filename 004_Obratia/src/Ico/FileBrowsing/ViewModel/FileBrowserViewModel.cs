/*
 * Backs a WPF file browser: a tree of root folders, the item list for the selected folder, and the
 * routed commands that the browser's menus and mouse gestures raise. Selecting a folder subscribes
 * to that folder's change notifications and copies its Children, ChildrenFiles or
 * ChildrenFilesRecurse list into FileBrowserListedItems. The class listens to its own
 * PropertyChanged, so each new list or search string reruns UpdateSearch. UpdateSearch then fills
 * FileBrowserListedItemsFiltered, either by a name search or by an extension filter. Init must run
 * from both constructors, because the command bindings and that self-subscription are not part of
 * the serialized state. The helpers near the end build desktop, video and drive folders, and they
 * resolve network drives to their remote names through mpr.dll.
 */
using global::System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Web;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Obratia.Ico.DataModel;
using Obratia.Outrun.Utilities.WpfUtilities;

using Obratia.Ico.Library;
using Obratia.Ico.Inspector;
using Obratia.Ico.Editor;

using System.Runtime.Serialization;
using Obratia.Outrun.Utilities;
using Obratia.Outrun.Utilities.Logging;
using Obratia.Outrun.Utilities.LocalSystem;

using System.Management;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Threading;
using TranslationMarkupExtension;
using System.IO;

namespace Obratia.Ico.FileBrowsing.ViewModel
{
	/// <summary>
	/// Uses custom ISerializable. Only the four values written in GetObjectData are persisted;
	/// after deserialization every other field holds its initializer value.
	/// </summary>
	[Serializable()]
	public class FileBrowserViewModel : ViewModelBase, ISerializable
	{
		/// <summary>
		/// When true, and listFilesRecurse is false, the listing shows the selected folder's
		/// Children, which holds folders as well as files. Otherwise the listing shows only
		/// ChildrenFiles.
		/// </summary>
		private bool listFilesAndFolders;
		/// <summary>
		/// Takes precedence over listFilesAndFolders and makes the listing use
		/// ChildrenFilesRecurse. It is also copied into each root folder's LoadChildrenRecurse when
		/// that folder is added.
		/// </summary>
		private bool listFilesRecurse;
		[NonSerializedAttribute]
		private FileBrowserFileViewModel selectedFileViewModel;
		[NonSerializedAttribute]
		private FileBrowserFolderViewModel selectedFolderViewModel;
		/// <summary>
		/// Multi-selection handed in from the view. Double-click looks only at its first element; a
		/// drag takes all of them.
		/// </summary>
		[NonSerializedAttribute]
		private System.Collections.IList selectedTreeViewItems;
		private ObservableCollection<FileBrowserFolderViewModel> topFolders;

		// Specific for searching
		[NonSerializedAttribute]
		private List<TreeViewItemViewModel> fileBrowserListedItems = new List<TreeViewItemViewModel>();

		/// <summary>
		/// Result of the search or the extension filter, and the list the item view shows. When
		/// neither the search nor a filter applies, it can be the same list object as
		/// fileBrowserListedItems.
		/// </summary>
		[NonSerializedAttribute]
		private List<TreeViewItemViewModel> fileBrowserListedItemsFiltered = new List<TreeViewItemViewModel>();

		private Visibility menuItemOrganizeVisibility = Visibility.Collapsed;

		private bool itemsInspectable = true;

		/// <summary>
		/// Pipe-separated extensions to hide; see UpdateFilteredItemsList for how it is parsed.
		/// </summary>
		private string filterString = string.Empty;
		private bool sortListedItemsFiltered = false;
		private string searchString;
		private FileBrowser.BrowserArea selectedBrowserArea;
		private string folderColumnTitle;
		/// <summary>
		/// Keeps DragStartOnExecute from starting a second drag while DoDragDrop is still running.
		/// </summary>
		private bool isDragging = false;

		#region Networking interop

		/// <summary>
		/// Resolves a mapped drive name such as "Z:" to its remote network name.
		/// GetWindowsLocalDriversFolder uses it for network drives.
		/// </summary>
		[DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int WNetGetConnection([MarshalAs(UnmanagedType.LPTStr)] string localName, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName, ref int length);

		[DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int WNetGetUser([MarshalAs(UnmanagedType.LPTStr)] string name, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder userName, ref int length);

		#endregion

		public FileBrowserViewModel(ObservableCollection<FileBrowserFolderModel> topFolders, bool listFilesRecurse, bool listFilesAndFolders)
		{
			// Set before any folder is added, because AddTopFolder copies this value into each
			// folder's LoadChildrenRecurse.
			this.ListFilesRecurse = listFilesRecurse;
			this.listFilesAndFolders = listFilesAndFolders;

			this.TopFolders = new ObservableCollection<FileBrowserFolderViewModel>();
			foreach (FileBrowserFolderModel folder in topFolders)
			{
				// Each model is wrapped as a root view model with no parent.
				this.AddTopFolder(new FileBrowserFolderViewModel(folder, null));
			}

			Init();
		}

		/// <summary>
		/// Registers this instance's routed-command handlers and its listener on its own
		/// PropertyChanged. Both constructors call it.
		/// </summary>
		private void Init()
		{
			CommandBinding binding;

			#region Double click and Drag n' drop

			// On Drag n' Drop layer double click - called from in IcoPluginViewModel xaml.
			binding = new CommandBinding(IcoCommands.OnDoubleClickCommand, DoubleClickOnExecute, DoubleClickOnQueryEnabled);
			// These bindings are this instance's own: the FileBrowser showing it takes them into
			// its CommandBindings.
			CommandBindings.Add(binding);

			// The drag-start query answers only for DataGrid or ListBox sources; see
			// DragStartOnQueryEnabled.
			binding = new CommandBinding(IcoCommands.OnMouseDragStartCommand, DragStartOnExecute, DragStartOnQueryEnabled);
			CommandBindings.Add(binding);

			#endregion

			#region Search bookmark

			binding = new CommandBinding(IcoCommands.FileBrowserSearchCommand, SearchOnExecute, SearchOnQueryEnabled);
			CommandBindings.Add(binding);

			#endregion

			#region Delete bookmarks

			// ApplicationCommands.Delete is bound three times in this method: bookmark removal
			// here, and folder deletion and file deletion below. Their query handlers check
			// different flags: the folder's IsBookmarkDeleteEnabled, the folder's
			// IsSystemDeleteEnabled and the file's IsSystemDeleteEnabled. Which action a Delete
			// performs therefore depends on what is selected and which query enables the command.
			binding = new CommandBinding(ApplicationCommands.Delete, DeleteOnExecute, DeleteOnQueryEnabled);
			CommandBindings.Add(binding);

			#endregion

			#region Save task as... (encoding yaml configurations)

			// Save is enabled only for .epitask and .episubmission files; see
			// SaveAsOnQueryEnabled.
			binding = new CommandBinding(ApplicationCommands.Save, SaveAsOnExecute, SaveAsOnQueryEnabled);
			CommandBindings.Add(binding);

			#endregion

			#region Refresh

			binding = new CommandBinding(IcoCommands.FileBrowserRefreshCommand, RefreshOnExecute, RefreshOnQueryEnabled);
			CommandBindings.Add(binding);

			#endregion

			#region New Folder

			binding = new CommandBinding(IcoCommands.FileBrowserNewFolderCommand, NewFolderOnExecute, NewFolderOnQueryEnabled);
			CommandBindings.Add(binding);

			#endregion

			#region Delete Folder

			binding = new CommandBinding(ApplicationCommands.Delete, DeleteFolderOnExecute, DeleteFolderOnQueryEnabled);
			CommandBindings.Add(binding);

			#endregion

			#region Delete tree view item

			binding = new CommandBinding(ApplicationCommands.Delete, DeleteTreeViewItemOnExecute, DeleteTreeViewItemOnQueryEnabled);
			CommandBindings.Add(binding);

			#endregion

			#region Add as source

			binding = new CommandBinding(IcoCommands.FileBrowserAddAsSourceCommand, FileBrowserAddAsSourceOnExecute, FileBrowserAddAsSourceOnQueryEnabled);
			CommandBindings.Add(binding);

			#endregion

			#region Open in explorer

			binding = new CommandBinding(IcoCommands.FileBrowserOpenInExplorerCommand, FileBrowserOpenInExplorerOnExecute, FileBrowserOpenInExplorerCommandOnQueryEnabled);
			CommandBindings.Add(binding);

			#endregion

			#region Open in preview

			binding = new CommandBinding(IcoCommands.FileBrowserOpenInMediaPlayerCommand, FileBrowserOpenInMediaPlayerOnExecute, FileBrowserOpenInMediaPlayerOnQueryEnabled);
			CommandBindings.Add(binding);

			#endregion

			#region Add as watch folder

			binding = new CommandBinding(IcoCommands.FileBrowserAddAsWatchCommand, FileBrowserAddAsWatchOnExecute, FileBrowserAddAsWatchOnQueryEnabled);
			CommandBindings.Add(binding);

			#endregion

			#region Add as destination folder

			binding = new CommandBinding(IcoCommands.FileBrowserAddAsDestinationCommand, FileBrowserAddAsDestinationOnExecute, FileBrowserAddAsDestinationOnQueryEnabled);
			CommandBindings.Add(binding);

			#endregion

			#region Organize tasks

			binding = new CommandBinding(IcoCommands.OrganizeTaskCommand, FileBrowserOrganizeTasksOnExecute, FileBrowserOrganizeTasksOnQueryEnabled);
			CommandBindings.Add(binding);

			#endregion

			#region Show properties

			binding = new CommandBinding(ApplicationCommands.Properties, PropertiesOnExecute, PropertiesOnQueryEnabled);
			CommandBindings.Add(binding);

			#endregion

			PropertyChanged += new PropertyChangedEventHandler(FileBrowserViewModel_PropertyChanged);
		}

		/// <summary>
		/// Both property names lead to the same recomputation. FileBrowserListedItemsFiltered is
		/// not one of them, so raising it from UpdateSearch does not loop back here.
		/// </summary>
		private void FileBrowserViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Update filtered items on datagrid on item update..
			if (e.PropertyName == "FileBrowserListedItems")
			{
				this.UpdateSearch();
			}

			// Update filtered items on datagrid on search string update..
			if (e.PropertyName == "SearchString")
			{
				this.UpdateSearch();
			}
		}

		/// <summary>
		/// A non-empty search string overrides the extension filter. Every listed item is
		/// deselected, and an item is kept if its Url.Name contains the search text, with both
		/// sides lower-cased. For example, "Clip" keeps "myclip.mov". A null or empty search falls
		/// back to UpdateFilteredItemsList. Only that path applies sorting, so search results keep
		/// the source order.
		/// </summary>
		public void UpdateSearch()
		{
			if (this.SearchString != null && this.SearchString.Length > 0)
			{
				foreach (var item in this.FileBrowserListedItems.Select(item => item))
				{
					item.IsSelected = false;
				}

				this.FileBrowserListedItemsFiltered = new List<TreeViewItemViewModel>(this.FileBrowserListedItems.Where(item => item.Url.Name.ToLower().Contains(this.SearchString.ToLower())).ToArray());
			}
			else
			{
				this.UpdateFilteredItemsList();
			}
		}

		/// <summary>
		/// Builds the filtered list from FilterString, which names extensions to exclude. Keywords
		/// are split on '|', trimmed, dropped if empty, and given a leading dot if they lack one:
		/// "mp4| .avi |" gives ".mp4" and ".avi". An item is dropped when Path.GetExtension of its
		/// LocalPath equals a keyword exactly, so the match is case-sensitive and "clip.MP4" stays.
		/// </summary>
		private void UpdateFilteredItemsList()
		{
			var filterList = new List<string>();

			if (!String.IsNullOrEmpty(FilterString))
			{
				foreach (var filterKeyword in FilterString.Split('|'))
				{
					var trimmedKeyword = filterKeyword;
					trimmedKeyword = trimmedKeyword.Trim();
					if (!String.IsNullOrEmpty(trimmedKeyword))
					{
						if (trimmedKeyword[0] != '.')
						{
							trimmedKeyword = "." + trimmedKeyword;
						}
						filterList.Add(trimmedKeyword);
					}
				}
			}

			// Starts as the same list object as FileBrowserListedItems. A new list is made only
			// when a filter applies, so without one the sort below reorders the source list in
			// place.
			List<TreeViewItemViewModel> filteredItemsList = this.FileBrowserListedItems;
			// Filtering is skipped entirely when the listing holds no file view models, as in a
			// listing of folders only.
			if (FileBrowserListedItems.OfType<FileBrowserFileViewModel>().Count() > 0)
			{
				if (filterList.Count > 0)
				{
					filteredItemsList = new List<TreeViewItemViewModel>();

					foreach (var item in this.FileBrowserListedItems)
					{
						bool validFile = true;
						foreach (var filterKeyword in filterList)
						{
							// An item without an extension gives an empty string here, which
							// matches no keyword because every keyword starts with a dot.
							var currentFiletype = Path.GetExtension(item.Url.LocalPath);
							if (currentFiletype == filterKeyword)
							{
								validFile = false;
							}
						}
						if (validFile)
						{
							filteredItemsList.Add(item);
						}
					}
				}
			}

			if (SortListedItemsFiltered)
			{
				// Orders by Name using string.CompareTo, which is culture-sensitive.
				filteredItemsList.Sort((p1, p2) => p1.Name.CompareTo(p2.Name));
			}
			// Always assigned, even when the result is the same list, so listeners are notified on
			// every run.
			FileBrowserListedItemsFiltered = filteredItemsList;
		}

		public bool ItemsInspectable
		{
			get { return itemsInspectable; }
			set
			{
				if (this.itemsInspectable != value)
				{
					itemsInspectable = value;
					SendPropertyChanged("ItemsInspectable");
				}
			}
		}

		public string SearchString
		{
			get { return this.searchString; }
			set
			{
				if (this.searchString != value)
				{
					this.searchString = value;
					this.SendPropertyChanged("SearchString");
				}
			}
		}

		/// <summary>
		/// The setter notifies even when the same list is assigned again. Reassigning a folder's
		/// list therefore still reruns the search or filter through the self-listener.
		/// </summary>
		public List<TreeViewItemViewModel> FileBrowserListedItems
		{
			get { return this.fileBrowserListedItems; }
			set
			{
				this.fileBrowserListedItems = value;
				this.SendPropertyChanged("FileBrowserListedItems");
			}
		}

		public List<TreeViewItemViewModel> FileBrowserListedItemsFiltered
		{
			get { return this.fileBrowserListedItemsFiltered; }
			set
			{
				this.fileBrowserListedItemsFiltered = value;
				this.SendPropertyChanged("FileBrowserListedItemsFiltered");
			}
		}

		/// <summary>
		/// A change here calls UpdateFilteredItemsList directly and raises no notification. This
		/// happens even while a search string is set, so the view shows the filter result until
		/// UpdateSearch runs again.
		/// </summary>
		public string FilterString
		{
			get
			{
				return filterString;
			}
			set
			{
				if (filterString != value)
				{
					filterString = value;
					UpdateFilteredItemsList();
				}
			}
		}

		/// <summary>
		/// [Obsolete] Used for the old style...
		/// </summary>
		public FileBrowserFileViewModel SelectedFileViewModel
		{
			get
			{
				return this.selectedFileViewModel;
			}
			set
			{
				// Many commands below read this value. Save, delete file, add as source and the
				// open commands need it set, while add as watch and add as destination are
				// disabled when it is non-null.
				if (this.selectedFileViewModel != value)
				{
					this.selectedFileViewModel = value;
					this.SendPropertyChanged("SelectedFileViewModel");
				}
			}
		}

		/// <summary>
		/// Used for knowing what area is focused last. Used by the File toolbar.
		/// </summary>
		public FileBrowser.BrowserArea SelectedBrowserArea
		{
			get { return this.selectedBrowserArea; }
			// Raises no notification and reloads nothing. It only changes whether the next folder
			// selection reloads the listing; see SelectedFolderViewModel.
			set
			{
				this.selectedBrowserArea = value;
			}
		}

		/// <summary>
		/// The currently selected folder. The list of files related to this folder should be in ChildrenFilesRecurse.
		/// </summary>
		public FileBrowserFolderViewModel SelectedFolderViewModel
		{
			get
			{
				return this.selectedFolderViewModel;
			}
			set
			{
				// Null is ignored, so once a folder has been selected this property cannot be
				// cleared.
				if(value != null)
				{
				
					if (this.selectedFolderViewModel != value)
					{
						// The change handler moves from the old folder to the new one, so only the
						// selected folder's child-list changes update the listing. Removing with a
						// new delegate instance works because delegates compare by target and
						// method.
						if (this.selectedFolderViewModel != null)
						{
							this.selectedFolderViewModel.PropertyChanged -= new PropertyChangedEventHandler(selectedFolderViewModel_PropertyChanged);
						}
						this.selectedFolderViewModel = value;
						if (this.selectedFolderViewModel != null)
						{
							this.selectedFolderViewModel.PropertyChanged += new PropertyChangedEventHandler(selectedFolderViewModel_PropertyChanged);					
						}
						this.SendPropertyChanged("SelectedFolderViewModel");
					}

					// Update when browser is in Folder Mode.
					if (this.selectedBrowserArea == FileBrowser.BrowserArea.WatchFolderArea)
					{
						// Only in the watch-folder area does a selection reload the listing, even
						// when the same folder is selected again. In other areas the listing
						// follows the folder's own child-list notifications, handled below.
						UpdateFileBrowserListedItems();
					}
				}
			}
		}

		/// <summary>
		/// EventHandler for updating the filebrowser item's if possible on Children...
		/// </summary>
		private void selectedFolderViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A change to any of the three child lists reloads the listing, whichever listing mode
			// is active.
			if (e.PropertyName == "Children" || e.PropertyName == "ChildrenFiles" || e.PropertyName == "ChildrenFilesRecurse")
			{
				UpdateFileBrowserListedItems();
			}
		}		

		/// <summary>
		/// Gets the items into FileBrowserListedItems based on current mode..
		/// </summary>
		private void UpdateFileBrowserListedItems()
		{
			// ListFilesRecurse wins over listFilesAndFolders. The list the folder property returns
			// is assigned as it is, so filtering and sorting start from that same object.
			if (this.ListFilesRecurse == true)
			{
				this.FileBrowserListedItems = this.selectedFolderViewModel.ChildrenFilesRecurse;
			}
			else if (listFilesAndFolders == true)
			{
				this.FileBrowserListedItems = this.selectedFolderViewModel.Children;
			}
			else
			{
				this.FileBrowserListedItems = this.selectedFolderViewModel.ChildrenFiles;
			}
		}

		public IList SelectedTreeViewItems
		{
			get
			{
				return selectedTreeViewItems;
			}
			set
			{
				if (selectedTreeViewItems != value)
				{
					selectedTreeViewItems = value;
					SendPropertyChanged("SelectedTreeViewItems");
				}
			}
		}

		public ObservableCollection<FileBrowserFolderViewModel> TopFolders
		{
			get { return topFolders; }
			set
			{
				this.topFolders = value;
				this.SendPropertyChanged("TopFolders");
			}
		}

		/// <summary>
		/// Changing this affects only folders added afterwards and the next listing update. It
		/// raises no notification.
		/// </summary>
		public bool ListFilesRecurse
		{
			get
			{
				return listFilesRecurse;
			}
			set
			{
				listFilesRecurse = value;
			}
		}

		public Visibility MenuItemOrganizeVisibility
		{
			get { return this.menuItemOrganizeVisibility; }
			set
			{
				this.menuItemOrganizeVisibility = value;
				this.SendPropertyChanged("MenuItemOrganizeVisibility");
			}
		}

		/// <summary>
		/// Read on the next UpdateFilteredItemsList run; setting it does not re-sort anything by
		/// itself.
		/// </summary>
		public bool SortListedItemsFiltered
		{
			get
			{
				return this.sortListedItemsFiltered;
			}
			set
			{
				this.sortListedItemsFiltered = value;
			}
		}

		/// <summary>
		/// numberOfRecursions is passed unchanged to every root folder.
		/// </summary>
		public void ExpandFoldersRecursively(int numberOfRecursions)
		{
			foreach (FileBrowserFolderViewModel folder in TopFolders)
			{
				folder.ExpandFolderRecursively(numberOfRecursions);
			}
		}

		/// <summary>
		/// Null is ignored, which lets callers pass the result of GetWindowsMyVideosFolder
		/// directly. ListFilesRecurse is copied into the folder model before the folder is
		/// appended.
		/// </summary>
		public void AddTopFolder(FileBrowserFolderViewModel folder)
		{
			if (folder != null)
			{
				folder.Folder.LoadChildrenRecurse = this.ListFilesRecurse;
				this.TopFolders.Add(folder);
			}
		}

		/// <summary>
		/// Same as AddTopFolder, except the folder is inserted at index 0 and becomes the first
		/// root.
		/// </summary>
		public void AddTopFolderTop(FileBrowserFolderViewModel folder)
		{
			if (folder != null)
			{
				folder.Folder.LoadChildrenRecurse = this.ListFilesRecurse;
				this.TopFolders.Insert(0, folder);
			}
		}

		/// <summary>
		/// Called from OnMouseDoubleClick event in FileBrowserDefaultLayerViewModel to 
		/// open the currentlySelectedItem folder.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void DoubleClickOnExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Ok, we assume that the dblclick came from the TreeViewItem which is the surrounding on the Layer...
			if ((this.SelectedFolderViewModel != null) && (this.SelectedTreeViewItems != null && this.SelectedTreeViewItems.Count > 0))
			{
				// Only the first selected item is considered, and only if it is a folder; a file
				// selection does nothing.
				FileBrowserFolderViewModel currentlySelectedItem = (this.SelectedTreeViewItems[0] as FileBrowserFolderViewModel);
				if (currentlySelectedItem != null)
				{
					currentlySelectedItem.IsExpanded = true;
					// The FileBrowser that owns the tree is found from the event source, so that
					// its TreeView container for the item can take keyboard focus. If that
					// container has not been generated, only expansion and selection change.
					var myBrowser = HelperMethods.FindAnchestor<FileBrowser>(e.Source as DependencyObject);
					var item = myBrowser.treeView.ContainerFromItem(currentlySelectedItem);
					if (item != null)
					{
						Keyboard.Focus(item);
					}
					currentlySelectedItem.IsSelected = true;
				}
			}
		}

		public void DoubleClickOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
		{
			// Always enabled and marked handled, so the query stops routing here.
			e.CanExecute = true;
			e.Handled = true;
		}

		/// <summary>
		/// Called from OnMouseDown event in FileBrowserDefaultLayerViewModel. Makes it possible to
		/// drag n' drop new items into the DesignerCanvas...
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void DragStartOnExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// DoDragDrop runs its own loop until the drop ends. During that time this flag makes a
			// nested start return at once.
			if (isDragging == true)
				return;

			// Ok, we support dragging from somewhere we can select from..
			if ((this.SelectedTreeViewItems != null && this.SelectedTreeViewItems.Count > 0) && ((e.Parameter is FrameworkElement && (e.Parameter as FrameworkElement).DataContext is TreeViewItemViewModel) || (HelperMethods.FindAnchestor<DataGrid>(e.Parameter as DependencyObject) != null) || (HelperMethods.FindAnchestor<ListBox>(e.Parameter as DependencyObject) != null)))
			{
				// Dragging needs a non-empty selection and a parameter that is either bound to a
				// TreeViewItemViewModel or sits inside a DataGrid or ListBox. Each URL is tagged
				// File or Directory from its view model type, so the drop target can tell them
				// apart. The tag is written onto the items' own UrlModel objects.
				FileBrowserItemCollection fbic = new FileBrowserItemCollection(this);
				foreach (TreeViewItemViewModel item in this.SelectedTreeViewItems)
				{
					if (item is FileBrowserFileViewModel)
					{
						item.Url.FileType = UrlModel.FileTypes.File;
					}
					else
					{
						item.Url.FileType = UrlModel.FileTypes.Directory;
					}
					fbic.Items.Add(item.Url);
				}
				try
				{
					isDragging = true;
					DragDrop.DoDragDrop(sender as UIElement, fbic, DragDropEffects.Move);
				}
				catch (Exception ex)
				{
					// A failed drag is only logged at info level; isDragging is reset just below
					// in either case.
					Logger.Log(Logger.LogLevel.Info, this, "Failed to DoDragDrop, sender: " + sender + ", fbic: " + fbic + Environment.NewLine + ex);
				}

				isDragging = false;

			}
		}

		/// <summary>
		/// Called from OnMouseDown event in FileBrowserDefaultLayerViewModel. 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void DragStartOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enabled only for a non-empty selection whose source is a DataGrid or ListBox.
			// Otherwise Handled stays false, so the query keeps routing.
			if ((this.SelectedTreeViewItems != null && this.SelectedTreeViewItems.Count > 0) && (e.Source is DataGrid || e.Source is ListBox))
			{
				e.CanExecute = true;
				e.Handled = true;
			}
			else
			{
				e.CanExecute = false;
				e.Handled = false;
			}
		}

		/// <summary>
		/// Called from the search text box
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void SearchOnExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Clearing SearchString triggers UpdateSearch through PropertyChanged, and the view
			// falls back to the extension-filtered list.
			this.SearchString = "";
		}

		/// <summary>
		/// Called from the search text box
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void SearchOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
			e.Handled = false;
		}

		public void DeleteOnExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Removes a bookmark from TopFolders after confirmation; nothing on disk is touched.
			// Needs a selected folder, which the query requires.
			FileBrowserFolderViewModel folderToDelete = this.SelectedFolderViewModel;
			MessageBoxResult messageBoxResult = MessageBox.Show(string.Format(TranslationManager.Instance.GetStringResource("DeleteBookmarkMessageFormat"), folderToDelete.Name), TranslationManager.Instance.GetStringResource("DeleteBookmarkCaption"),
			MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

			if (messageBoxResult == MessageBoxResult.Yes)
			{
				// The index is read before removal so that a neighbour can be selected afterwards.
				int indexToDelete = this.TopFolders.IndexOf(folderToDelete);
				this.TopFolders.Remove(folderToDelete);

				if (this.TopFolders.Count == 0)
				{
					return;
				}

				// Keeps the same index, which now holds the next root, unless the removed root was
				// the last one. Example: with three roots, deleting index 2 leaves two; 2 is not
				// below 2, so index 1 is selected. Deleting index 0 selects the former second
				// root, now at index 0.
				indexToDelete = ((indexToDelete < this.TopFolders.Count) ? indexToDelete : indexToDelete - 1);

				folderToDelete = this.TopFolders[indexToDelete];

				var browser = HelperMethods.FindAnchestor<FileBrowser>(e.Source as DependencyObject);
				var item = browser.treeView.ContainerFromItem(folderToDelete);
				if (item != null)
				{
					Keyboard.Focus(item);
				}
				folderToDelete.IsSelected = true;
			}
		}

		public void DeleteOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
		{
			// Only folders whose model allows bookmark deletion enable this Delete binding.
			e.CanExecute = ((this.SelectedFolderViewModel != null) && (this.SelectedFolderViewModel.Folder.IsBookmarkDeleteEnabled));
			e.Handled = false;
		}

		/// <summary>
		/// Called from Save as command...
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void SaveAsOnExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Any exception while building or saving the plugin configuration is treated as
			// meaning the file is a workflow, and the save is retried as a workflow.
			try
			{
				// Create PluginConfigurationModel and try and save with dialog...
				PluginConfigurationModel newLibraryItemModel = AppHelperDataProvider.Instance.CreatePluginConfigurationModelFromUrl(this.SelectedFileViewModel.Url);
				LibraryManager.Instance.SavePluginConfigurationWithDialog(newLibraryItemModel, this.SelectedFileViewModel.Name, true);
			}
			catch
			{
				// Workflow - try and save as workflow from file...
				LibraryManager.Instance.SaveWorkflowAsFromLibrary(this.SelectedFileViewModel.Url.LocalPath, this.SelectedFileViewModel.Name);
			}
		}

		/// <summary>
		/// Called from CanExecute Save as command...
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void SaveAsOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
		{
			// The extension comparison is exact, so upper-case extensions do not enable Save.
			e.CanExecute = ((this.SelectedFileViewModel != null) && ((Path.GetExtension(this.SelectedFileViewModel.Url.LocalPath) == ".epitask") || (Path.GetExtension(this.SelectedFileViewModel.Url.LocalPath) == ".episubmission")));
			e.Handled = false;
		}

		/// <summary>
		/// Refreshing the view...
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void RefreshOnExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Needs a selected folder, which the query checks.
			this.SelectedFolderViewModel.RefreshChildren();
		}

		public void RefreshOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
		{
			// Disabled for folders whose refresh menu item is collapsed, such as the computer root
			// built by CreateComputerFolder.
			e.CanExecute = ((this.SelectedFolderViewModel != null) && (this.SelectedFolderViewModel.MenuItemRefreshVisibility != Visibility.Collapsed));
			e.Handled = true;
		}

		/// <summary>
		/// Refreshes every root folder together with all its descendants.
		/// </summary>
		public void RefreshAllOnExecute(object sender, ExecutedRoutedEventArgs e)
		{
			if (this.TopFolders != null)
			{
				foreach (FileBrowserFolderViewModel folder in this.TopFolders)
				{
					folder.RefreshChildrenRecursivly();
				}
			}
		}

		public void RefreshAllOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = ((this.TopFolders != null) && (this.TopFolders.Count > 0));
			e.Handled = true;
		}

		/// <summary>
		/// Creating a new folder...
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void NewFolderOnExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// The dialog receives the selected folder's URL and is owned by the window that
			// contains the command source.
			EnterFolderName dlg = new EnterFolderName(this.SelectedFolderViewModel.Url);
			dlg.Owner = HelperMethods.FindAnchestor<Window>(e.Source as DependencyObject);
			dlg.ShowDialog();

			if (dlg.OkSelected == true)
			{
				try
				{
					// The new path is the folder's LocalPath, a separator and the entered name.
					// Any exception, such as one from an invalid name, is swallowed and leaves the
					// tree unrefreshed.
					Directory.CreateDirectory(this.SelectedFolderViewModel.Url.LocalPath + Path.DirectorySeparatorChar + dlg.FolderName);
					this.SelectedFolderViewModel.RefreshChildren();
				}
				catch (Exception)
				{
				}
			}
		}

		public void NewFolderOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = ((this.SelectedFolderViewModel != null) && (this.SelectedFolderViewModel.Folder.IsSystemNewEnabled));

			e.Handled = true;
		}

		/// <summary>
		/// Delete files and folders...
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void DeleteFolderOnExecute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				// Deletion is recursive: once OK is chosen, all files and subfolders go with the
				// folder.
				MessageBoxResult res = MessageBox.Show("Are you sure that you want to delete this folder?", "Delete", MessageBoxButton.OKCancel);
				if (res == MessageBoxResult.OK)
				{
					Directory.Delete(this.SelectedFolderViewModel.Url.LocalPath, true);

					// The parent is reloaded so that the removed folder disappears. A root has no
					// parent, so nothing is refreshed after a root is deleted.
					if (this.SelectedFolderViewModel.Parent != null)
					{
						((FileBrowserFolderViewModel)this.SelectedFolderViewModel.Parent).RefreshChildren();
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Folders can be deleted as long as we are not on a bookmark...
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void DeleteFolderOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = ((this.SelectedFolderViewModel != null) && (this.SelectedFolderViewModel.Folder.IsSystemDeleteEnabled));
			e.Handled = false;
		}

		/// <summary>
		/// Delete file...
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void DeleteTreeViewItemOnExecute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				// Deletes the selected file from disk after confirmation. Any exception during the
				// deletion or the refresh is swallowed.
				MessageBoxResult res = MessageBox.Show(TranslationManager.Instance.GetStringResource("ConfirmItemDeletionMessage"), TranslationManager.Instance.GetStringResource("DeleteCaption"), MessageBoxButton.OKCancel);
				if (res == MessageBoxResult.OK)
				{
					File.Delete(this.SelectedFileViewModel.Url.LocalPath);

					if (this.SelectedFileViewModel.Parent != null)
					{
						// Refresh
						var folder = (FileBrowserFolderViewModel)this.SelectedFileViewModel.Parent;

						// If we are in recursive mode, refresh recursive from the root...
						if (this.ListFilesRecurse == true)
						{
							// In recursive mode the file can appear in the listings of folders
							// above its parent. So the walk climbs to the root and refreshes the
							// whole tree below it; otherwise only the direct parent is reloaded.
							while (folder.Parent != null)
							{
								folder = (FileBrowserFolderViewModel)folder.Parent;
							}
							folder.RefreshChildrenRecursivly();
						}
						else
						{
							// Only ref childs...
							folder.RefreshChildren();
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		public void DeleteTreeViewItemOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = ((this.SelectedFileViewModel != null) && (this.SelectedFileViewModel.File.IsSystemDeleteEnabled));
			e.Handled = false;
		}

		/// <summary>
		/// Turns the selected file into a plugin configuration and drops it into the designer
		/// graph. Task and submission files are parsed first. If parsing fails, or the file is of
		/// another kind, a configuration is created from a one-element URL list and its first
		/// result is used.
		/// </summary>
		public void FileBrowserAddAsSourceOnExecute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				// Create PluginConfigurationModel
				PluginConfigurationModel newLibraryItemModel = null;

				if (Path.GetExtension(this.SelectedFileViewModel.Url.LocalPath) == ".epitask")
				{
					try
					{
						newLibraryItemModel = AppHelperDataProvider.Instance.CreatePluginConfigurationModelFromUrl(this.SelectedFileViewModel.Url);
						// Targets the last child of the source node. The encoder and default
						// branches below set a new target; only the destination branch leaves this
						// one in place.
						InspectorManager.Instance.DesignerCanvas.SetActiveTarget(InspectorManager.Instance.DesignerCanvas.SourceNode.Children.Last<GraphNode>());
					}
					catch
					{ }
				}
				else if (Path.GetExtension(this.SelectedFileViewModel.Url.LocalPath) == ".episubmission")
				{
					try
					{
						newLibraryItemModel = AppHelperDataProvider.Instance.CreatePluginConfigurationModelFromUrl(this.SelectedFileViewModel.Url);
						InspectorManager.Instance.DesignerCanvas.SetActiveTarget(InspectorManager.Instance.DesignerCanvas.SourceNode.Children.Last<GraphNode>());
					}
					catch
					{ }
				}

				if (newLibraryItemModel == null)
				{
					List<UrlModel> urlList = new List<UrlModel>();
					urlList.Add(this.SelectedFileViewModel.Url);
					newLibraryItemModel = InspectorManager.Instance.DesignerCanvas.CreateConfigurationFromUrlList(urlList)[0];
				}

				// Maps the configuration type to a node type. Monitor configurations are dropped
				// as sources, and unmatched types become error nodes dropped under the source
				// node.
				GraphNode.NodeTypes dropNodeType = (newLibraryItemModel	is SourcePluginConfigurationModel ? GraphNode.NodeTypes.source
																		: (newLibraryItemModel is EncoderPluginConfigurationModel ? GraphNode.NodeTypes.encoder
																		: (newLibraryItemModel is MonitorPluginConfigurationModel ? GraphNode.NodeTypes.source 
																		: (newLibraryItemModel is DestinationPluginConfigurationModel ? GraphNode.NodeTypes.destination
																		: GraphNode.NodeTypes.error))));
				if (dropNodeType == GraphNode.NodeTypes.destination)
				{
					EditorCanvas.AddDestinationToAllEncoders(newLibraryItemModel, GraphNode.NodeTypes.destination);
				}
				else if (dropNodeType == GraphNode.NodeTypes.encoder)
				{
					// An encoder goes into the first placeholder child of the source node; if
					// there is no placeholder, nothing is dropped.
					foreach (var node in InspectorManager.Instance.DesignerCanvas.SourceNode.Children)
					{
						if (node.IsPlaceholder)
						{
							InspectorManager.Instance.DesignerCanvas.SetActiveTarget(node);
							InspectorManager.Instance.DesignerCanvas.CreateAndDropGraphNode(dropNodeType, false, newLibraryItemModel);
							break;
						}
					}
				}
				else
				{
					InspectorManager.Instance.DesignerCanvas.SetActiveTarget(InspectorManager.Instance.DesignerCanvas.SourceNode);
					InspectorManager.Instance.DesignerCanvas.CreateAndDropGraphNode(dropNodeType, false, newLibraryItemModel);
				}
			}
			catch (Exception ex)
			{
				// Any failure shows a message and is logged as a warning. This includes an empty
				// result list from CreateConfigurationFromUrlList, where indexing it throws.
				MessageBox.Show("Unable to Add This Item.", "Error");
				Logger.Log(Logger.LogLevel.Warn, this, "Cannot add task to WF: " + ex);
			}
		}

		public void FileBrowserAddAsSourceOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (this.SelectedFileViewModel != null);
			e.Handled = false;
		}

		public void FileBrowserOpenInExplorerOnExecute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				if (this.SelectedFileViewModel != null)
				{
					// A selected file wins over a selected folder. Explorer opens with the file
					// highlighted through /select; otherwise it opens the folder itself.
					Process.Start("explorer.exe", "/select," + this.SelectedFileViewModel.Url.LocalPath);
				}
				else if (this.SelectedFolderViewModel != null)
				{
					Process.Start("explorer.exe", this.SelectedFolderViewModel.Url.LocalPath);
				}
			}
			catch
			{ }
		}

		public void FileBrowserOpenInExplorerCommandOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
		{
			// Always enabled. The execute handler does nothing when neither a file nor a folder is
			// selected.
			e.CanExecute = true;
			e.Handled = true;
		}

		public void FileBrowserOpenInMediaPlayerOnExecute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				// The file path is handed to Process.Start; any failure is ignored.
				Process.Start(this.SelectedFileViewModel.Url.LocalPath);
			}
			catch
			{ }
		}

		public void FileBrowserOpenInMediaPlayerOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (this.SelectedFileViewModel != null);
			e.Handled = true;
		}

		public void FileBrowserAddAsWatchOnExecute(object sender, ExecutedRoutedEventArgs e)
		{
			List<UrlModel> urlList = new List<UrlModel>();
			// Marks the folder URL as a directory, builds a configuration from it, then drops the
			// first configuration as a source node.
			this.SelectedFolderViewModel.Url.FileType = UrlModel.FileTypes.Directory;
			urlList.Add(this.SelectedFolderViewModel.Url);
			PluginConfigurationModel newLibraryItemModel = InspectorManager.Instance.DesignerCanvas.CreateConfigurationFromUrlList(urlList)[0];
			InspectorManager.Instance.DesignerCanvas.CreateAndDropGraphNode(GraphNode.NodeTypes.source, false, newLibraryItemModel);

		}

		public void FileBrowserAddAsWatchOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enabled only when no file is selected, and disabled when the selected folder's
			// add-as-source menu item is collapsed.
			bool enabled = (this.SelectedFileViewModel == null);
			
			if ((this.SelectedFolderViewModel != null) && (this.SelectedFolderViewModel.MenuItemAddAsSourceVisibility == Visibility.Collapsed))
			{
				enabled = false;
			}

			e.CanExecute = enabled;
			e.Handled = false;
		}

		public void FileBrowserAddAsDestinationOnExecute(object sender, ExecutedRoutedEventArgs e)
		{
			List<UrlModel> urlList = new List<UrlModel>();
			// Same preparation as add as watch, but the configuration is attached to every encoder
			// instead of being dropped as a node.
			this.SelectedFolderViewModel.Url.FileType = UrlModel.FileTypes.Directory;
			urlList.Add(this.SelectedFolderViewModel.Url);
			PluginConfigurationModel newLibraryItemModel = InspectorManager.Instance.DesignerCanvas.CreateConfigurationFromUrlList(urlList)[0];
			EditorCanvas.AddDestinationToAllEncoders(newLibraryItemModel, GraphNode.NodeTypes.source);
		}

		public void FileBrowserAddAsDestinationOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
		{
			// Same enabling rule as FileBrowserAddAsWatchOnQueryEnabled.
			bool enabled = (this.SelectedFileViewModel == null);

			if ((this.SelectedFolderViewModel != null) && (this.SelectedFolderViewModel.MenuItemAddAsSourceVisibility == Visibility.Collapsed))
			{
				enabled = false;
			}

			e.CanExecute = enabled;
			e.Handled = false;
		}

		public void FileBrowserOrganizeTasksOnExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Find the root
			FileBrowserFolderViewModel folderToOrganize = this.SelectedFolderViewModel;
			// Climbs to the root folder, because the organize action depends on which user library
			// folder the tree belongs to.
			while (folderToOrganize != null && folderToOrganize.Parent != null)
			{
				folderToOrganize = folderToOrganize.Parent as FileBrowserFolderViewModel;
			}

			// Starts as a fresh configuration. A matching root sets its PluginType, and the
			// workflows root replaces it with null, which selects OrganizeWorkflows.
			PluginConfigurationModel configuration = new PluginConfigurationModel();

			// Each comparison calls a Create...Folder method on the library view model to obtain
			// the reference URL.
			if (folderToOrganize.Url == LibraryManager.Instance.LibraryViewModel.CreateUserDestinationsFolder().Url)
			{
				configuration.PluginType = PluginTypes.destination;
			}
			else if (folderToOrganize.Url == LibraryManager.Instance.LibraryViewModel.CreateUserEncodersFolder().Url)
			{
				configuration.PluginType = PluginTypes.encoder;
			}
			else if (folderToOrganize.Url == LibraryManager.Instance.LibraryViewModel.CreateUserSourcesFolder().Url)
			{
				configuration.PluginType = PluginTypes.filesource;
			}
			else if (folderToOrganize.Url == LibraryManager.Instance.LibraryViewModel.CreateUserWorkflowsFolder().Url)
			{
				configuration = null;
			}

			if (configuration == null)
			{
				// Workflow organize
				LibraryManager.Instance.OrganizeWorkflows();
			}
			else
			{
				LibraryManager.Instance.OrganizeTasks(configuration);
			}

		}

		public void FileBrowserOrganizeTasksOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
		{
			FileBrowserFolderViewModel folderToOrganize = this.SelectedFolderViewModel;
			while (folderToOrganize != null && folderToOrganize.Parent != null)
			{
				folderToOrganize = folderToOrganize.Parent as FileBrowserFolderViewModel;
			}

			// Enabled only when the root is one of the four user library folders, matching the
			// branches of the execute handler.
			if (folderToOrganize.Url == LibraryManager.Instance.LibraryViewModel.CreateUserDestinationsFolder().Url ||
				folderToOrganize.Url == LibraryManager.Instance.LibraryViewModel.CreateUserEncodersFolder().Url ||
				folderToOrganize.Url == LibraryManager.Instance.LibraryViewModel.CreateUserSourcesFolder().Url ||
				folderToOrganize.Url == LibraryManager.Instance.LibraryViewModel.CreateUserWorkflowsFolder().Url)
			{
				e.CanExecute = true;
			}
			else
			{
				e.CanExecute = false;
			}
			e.Handled = false;

		}

		public void PropertiesOnExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Marks the command handled only when items are not inspectable.
			e.Handled = !ItemsInspectable;
		}

		public void PropertiesOnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
		{
			// Properties is enabled here only when items are not inspectable. Otherwise this
			// binding reports it as disabled without marking the query handled.
			e.CanExecute = !ItemsInspectable;
		}

		/// <summary>
		/// Builds a desktop root with desktop icons and system-format icons for its children and
		/// files, and hides create and delete from its menus. With showMediaBrowserContext set, the
		/// media-browser menu items are shown.
		/// </summary>
		public FileBrowserFolderViewModel GetWindowsDesktopFolder(bool showMediaBrowserContext)
		{
			string desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			UrlModel newFolderModelUrl = new UrlModel();

			newFolderModelUrl.LocalPath = desktopFolder;

			IconPaths iconPaths = new IconPaths("Images/folder_desktop.png", "Images/folder_desktop.png", "Images/folder_desktop_error.png");

			FileBrowserFolderModel newFolderModel = new FileBrowserFolderModel("Desktop", newFolderModelUrl, false);

			TreeViewItemGraphics newFileBrowserItemGraphics = new TreeViewItemGraphics();
			newFileBrowserItemGraphics.CurrentFormat = TreeViewItemGraphics.Format.System;
			newFileBrowserItemGraphics.ChildrensFormat = TreeViewItemGraphics.Format.System;
			newFileBrowserItemGraphics.LeafFormat = TreeViewItemGraphics.Format.System;
			newFileBrowserItemGraphics.CurrentRasterGraphics = iconPaths;
			newFileBrowserItemGraphics.ChildrensRasterGraphics = TreeViewItemGraphics.VectorGraphicsDefaultFolder;

			FileBrowserFolderViewModel newFolderViewModel = new FileBrowserFolderViewModel(newFolderModel, null, newFileBrowserItemGraphics);
			newFolderViewModel.MenuItemNewFolderVisibility = Visibility.Collapsed;
			newFolderViewModel.MenuItemDeleteFolderVisibility = Visibility.Collapsed;
			newFolderViewModel.MenuItemDeleteTreeViewItemVisibility = Visibility.Collapsed;

			if (showMediaBrowserContext == true)
			{
				newFolderViewModel.MenuItemAddAsWatchFolderVisibility = Visibility.Visible;
				newFolderViewModel.MenuItemOpenInMediaPlayerVisibility = Visibility.Visible;
				newFolderViewModel.MenuItemOpenInExplorerVisibility = Visibility.Visible;
				newFolderViewModel.MenuItemOpenInPreviewVisibility = Visibility.Visible;
				newFolderViewModel.MenuItemAddAsSourceVisibility = Visibility.Visible;
				newFolderViewModel.MenuItemAddAsDestinationFolderVisibility = Visibility.Visible;
			}

			return newFolderViewModel;
		}

		/// <summary>
		/// Same construction as the desktop folder, for the user's video folder. Any exception
		/// returns null, which AddTopFolder ignores.
		/// </summary>
		public FileBrowserFolderViewModel GetWindowsMyVideosFolder(bool showMediaBrowserContext)
		{
			FileBrowserFolderViewModel newFolderViewModel = null;

			try
			{
				string myVideoFolder = FileSystem.GetSpecialFolderPath(FileSystem.SpecialFolder.MyVideo, true);
				string myVideoFolderName = "My Videos";
				UrlModel newFolderModelUrl = new UrlModel();

				newFolderModelUrl.LocalPath = myVideoFolder;

				IconPaths iconPaths = new IconPaths("Images/folder_myvideos.png", "Images/folder_myvideos.png", "Images/folder_myvideos_error.png");

				FileBrowserFolderModel newFolderModel = new FileBrowserFolderModel(myVideoFolderName, newFolderModelUrl, false);

				TreeViewItemGraphics newFileBrowserItemGraphics = new TreeViewItemGraphics();
				newFileBrowserItemGraphics.CurrentFormat = TreeViewItemGraphics.Format.System;
				newFileBrowserItemGraphics.ChildrensFormat = TreeViewItemGraphics.Format.System;
				newFileBrowserItemGraphics.LeafFormat = TreeViewItemGraphics.Format.System;
				newFileBrowserItemGraphics.CurrentRasterGraphics = iconPaths;
				newFileBrowserItemGraphics.ChildrensRasterGraphics = TreeViewItemGraphics.VectorGraphicsDefaultFolder;

				newFolderViewModel = new FileBrowserFolderViewModel(newFolderModel, null, newFileBrowserItemGraphics);
				newFolderViewModel.MenuItemNewFolderVisibility = Visibility.Collapsed;
				newFolderViewModel.MenuItemDeleteFolderVisibility = Visibility.Collapsed;
				newFolderViewModel.MenuItemDeleteTreeViewItemVisibility = Visibility.Collapsed;
				if (showMediaBrowserContext == true)
				{
					newFolderViewModel.MenuItemAddAsWatchFolderVisibility = Visibility.Visible;
					newFolderViewModel.MenuItemOpenInMediaPlayerVisibility = Visibility.Visible;
					newFolderViewModel.MenuItemOpenInExplorerVisibility = Visibility.Visible;
					newFolderViewModel.MenuItemOpenInPreviewVisibility = Visibility.Visible;
					newFolderViewModel.MenuItemAddAsSourceVisibility = Visibility.Visible;
					newFolderViewModel.MenuItemAddAsDestinationFolderVisibility = Visibility.Visible;
				}
			}
			catch
			{ }

			return newFolderViewModel;
		}

		/// <summary>
		/// Builds a virtual computer root with no URL whose children are the ready drives. Its
		/// model is marked as having files and folders loaded, so nothing is read from disk for it.
		/// Every menu item on it is collapsed.
		/// </summary>
		public FileBrowserFolderViewModel CreateComputerFolder(bool showMediaBrowserContext)
		{
			TreeViewItemGraphics rootFolderGraphics = new TreeViewItemGraphics()
			{
				CurrentFormat = TreeViewItemGraphics.Format.Vector,		// The root element is Always a vector graphics, with format orders from below..
				ChildrensFormat = TreeViewItemGraphics.Format.Raster,	// Clusters, Disks & Folders are TreeViewItemGraphics.Format.Raster
				LeafFormat = TreeViewItemGraphics.Format.System,		// Files are System
				CurrentRasterGraphics = new IconPaths("", "", ""),
				LeafVectorGraphics = LibraryViewModel.GetIcon("ICON_system_computer"),
			};

			FileBrowserFolderModel rootFolderModel = new FileBrowserFolderModel(Obratia.Ico.Properties.Resources.MediaBrowserComputerName, null, false)
			{
				ChildenFilesLoaded = true,
				ChildenFoldersLoaded = true
			};

			FileBrowserFolderViewModel root = new FileBrowserFolderViewModel(rootFolderModel, null, rootFolderGraphics);

			IList<TreeViewItemViewModel> WindowsLocalDriversFolder = GetWindowsLocalDriversFolder(showMediaBrowserContext);
			List<TreeViewItemViewModel> children = new List<TreeViewItemViewModel>();
			foreach (var WindowsLocalDriver in WindowsLocalDriversFolder)
			{
				children.Add((TreeViewItemViewModel)WindowsLocalDriver);
			}
			// GetWindowsLocalDriversFolder runs a second time here, so ChildrenFolders and
			// Children hold separate view model objects for the same drives.
			root.ChildrenFolders = GetWindowsLocalDriversFolder(showMediaBrowserContext);
			root.Children = children;
			root.MenuItemDeleteTreeViewItemVisibility = Visibility.Collapsed;
			root.MenuItemRefreshVisibility = Visibility.Collapsed;
			root.MenuItemNewFolderVisibility = Visibility.Collapsed; 
			root.MenuItemDeleteFolderVisibility = Visibility.Collapsed;
			root.MenuItemAddAsWatchFolderVisibility = Visibility.Collapsed;
			root.MenuItemAddAsDestinationFolderVisibility = Visibility.Collapsed;
			root.MenuItemOpenInMediaPlayerVisibility = Visibility.Collapsed;
			root.MenuItemOpenInExplorerVisibility = Visibility.Collapsed;
			root.MenuItemOpenInPreviewVisibility = Visibility.Collapsed;
			root.MenuItemAddAsSourceVisibility = Visibility.Collapsed;

			return root;
		}


		/// <summary>
		/// Creates one folder view model per ready drive, in the order DriveInfo.GetDrives returns
		/// them. Drives that are not ready are skipped.
		/// </summary>
		public List<TreeViewItemViewModel> GetWindowsLocalDriversFolder(bool showMediaBrowserContext)
		{
			var driverFolders = new List<TreeViewItemViewModel>();

			DriveInfo[] allLocalDrives = DriveInfo.GetDrives();

			foreach (DriveInfo localDrive in allLocalDrives)
			{
				if (localDrive.IsReady == true)
				{
					IconPaths iconPaths = null;
					// Chooses the icon set from the drive type; any type not listed uses the
					// fixed-disk icons.
					switch (localDrive.DriveType)
					{
						case DriveType.Fixed:
							iconPaths = new IconPaths("/FileBrowsing/Images/disc_local.png", "/FileBrowsing/Images/disc_local.png", "/FileBrowsing/Images/disc_local_error.png");
							break;
						case DriveType.Network:
							iconPaths = new IconPaths("/FileBrowsing/Images/disc_network.png", "/FileBrowsing/Images/disc_network.png", "/FileBrowsing/Images/disc_network_error.png");
							break;
						case DriveType.CDRom:
							iconPaths = new IconPaths("/FileBrowsing/Images/disc_disc.png", "/FileBrowsing/Images/disc_disc.png", "/FileBrowsing/Images/disc_disc_error.png");
							break;
						case DriveType.Removable:
							iconPaths = new IconPaths("/FileBrowsing/Images/disc_removable.png", "/FileBrowsing/Images/disc_removable.png", "/FileBrowsing/Images/disc_removable_error.png");
							break;
						default:
							iconPaths = new IconPaths("/FileBrowsing/Images/disc_local.png", "/FileBrowsing/Images/disc_local.png", "/FileBrowsing/Images/disc_local_error.png");
							break;
					}

					bool ChildrenFilesLoaded = false;
					UrlModel newFolderModelUrl = new UrlModel();
					// For a network drive, the name without backslashes, e.g. "Z:" from "Z:\", is
					// resolved to its remote name, which becomes LocalPath. The folder model is
					// then created with the loaded flag set to true.
					if (localDrive.DriveType == DriveType.Network)
					{
						// Find local letter for networking drive and store it at LocalPath...won't do anything on next load but will work :)
						StringBuilder sb = new StringBuilder(4096); // 4096 max support for UNC paths, so that is what we will use...
						// length starts at the buffer's capacity of 4096 characters.
						int length = sb.Capacity;
						WNetGetConnection(localDrive.Name.Replace("\\", ""), sb, ref length);
						newFolderModelUrl.LocalPath = sb.ToString();
						ChildrenFilesLoaded = true;
					}
					else
					{
						newFolderModelUrl.LocalPath = localDrive.RootDirectory.FullName;
					}

					// The display name is the drive name with backslashes removed, e.g. "C:".
					FileBrowserFolderModel newFolderModel = new FileBrowserFolderModel(localDrive.Name.Replace("\\", ""), newFolderModelUrl, ChildrenFilesLoaded);

					TreeViewItemGraphics newFolderViewModelItemGraphics = new TreeViewItemGraphics();
					newFolderViewModelItemGraphics.CurrentFormat = TreeViewItemGraphics.Format.Raster;
					newFolderViewModelItemGraphics.ChildrensFormat = TreeViewItemGraphics.Format.System;
					newFolderViewModelItemGraphics.LeafFormat = TreeViewItemGraphics.Format.System;
					newFolderViewModelItemGraphics.CurrentRasterGraphics = iconPaths;
					newFolderViewModelItemGraphics.ChildrensRasterGraphics = TreeViewItemGraphics.VectorGraphicsDefaultFolder;

					FileBrowserFolderViewModel newFolderViewModel = new FileBrowserFolderViewModel(newFolderModel, null, newFolderViewModelItemGraphics);
					newFolderViewModel.MenuItemNewFolderVisibility = Visibility.Collapsed;
					newFolderViewModel.MenuItemDeleteFolderVisibility = Visibility.Collapsed;
					newFolderViewModel.MenuItemDeleteTreeViewItemVisibility = Visibility.Collapsed;
					if (showMediaBrowserContext == true)
					{
						newFolderViewModel.MenuItemAddAsWatchFolderVisibility = Visibility.Visible;
						newFolderViewModel.MenuItemOpenInMediaPlayerVisibility = Visibility.Visible;
						newFolderViewModel.MenuItemOpenInExplorerVisibility = Visibility.Visible;
						newFolderViewModel.MenuItemOpenInPreviewVisibility = Visibility.Visible;
						newFolderViewModel.MenuItemAddAsSourceVisibility = Visibility.Visible;
						newFolderViewModel.MenuItemAddAsDestinationFolderVisibility = Visibility.Visible;
					}
					driverFolders.Add(newFolderViewModel);
				}
			}

			return driverFolders;
		}

		/// <summary>
		/// More mediabrowser methods...
		/// </summary>
		public void LoadLocalDrivers(bool loadDesktop, bool loadMyVideos)
		{
			// Adds roots in a fixed order: desktop, then videos, then drives, each with the
			// media-browser menus shown.
			if (loadDesktop == true)
			{
				AddTopFolder(GetWindowsDesktopFolder(true));
			}

			if (loadMyVideos == true)
			{
				AddTopFolder(GetWindowsMyVideosFolder(true));
			}

			var driverFolders = GetWindowsLocalDriversFolder(true);

			foreach (FileBrowserFolderViewModel folder in driverFolders)
			{
				AddTopFolder(folder);
			}
		}

		/// <summary>
		/// Serialization...
		/// </summary>
		/// <param name="info"></param>
		/// <param name="ctxt"></param>
		public FileBrowserViewModel(SerializationInfo info, StreamingContext ctxt)
		{
			// Reads the four persisted values under the same keys GetObjectData writes. The fields
			// are assigned directly, so restored folders do not pass through AddTopFolder.
			this.TopFolders = (ObservableCollection<FileBrowserFolderViewModel>)info.GetValue("TopFolders", typeof(ObservableCollection<FileBrowserFolderViewModel>));
			this.listFilesAndFolders = (bool)info.GetValue("listFilesAndFolders", typeof(bool));
			this.listFilesRecurse = (bool)info.GetValue("listFilesRecurse", typeof(bool));
			this.folderColumnTitle = (string)info.GetValue("folderColumnTitle", typeof(string));

			// Reattaches the command bindings and the self-listener, which are not part of the
			// serialized data.
			this.Init();
		}

		public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			// These key names must match the deserialization constructor. Selection, listing,
			// search and filter state are not stored.
			info.AddValue("TopFolders", this.TopFolders);
			info.AddValue("listFilesAndFolders", this.listFilesAndFolders);
			info.AddValue("listFilesRecurse", this.listFilesRecurse);
			info.AddValue("folderColumnTitle", this.folderColumnTitle);
		}
	}
}
