/*
 * Presents a folder model as a node of a file-browser tree and turns the model's child folders and
 * files into child view models on demand. Each load first asks the model to load or reload its
 * children. It then builds one child view model per model entry, copying this node's menu-item
 * visibility flags and ShowExtensions, plus scheme-specific graphics from Graphics when present.
 * On reload, new entries are merged with the existing lists through URL comparers, so items that
 * are still present keep their old instances. Init subscribes to the model's PropertyChanged and
 * to this node's own, so load errors, status resets and expansion change the icon, tooltip or
 * children; CleanUp removes both handlers.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using Obratia.Ico.Inspector;
using Obratia.Ico.DataModel;

namespace Obratia.Ico.FileBrowsing.ViewModel
{
    /// <summary>
    /// Implements ISerializable, so the serialization constructor and GetObjectData must use the
    /// same "_folder" key.
    /// </summary>
    [Serializable()]
    public class FileBrowserFolderViewModel : TreeViewItemViewModel, IInspectable, ISerializable
    {
        /// <summary>
        /// Backs Name, Url, ToolTip and all child loading. It is set only in Init or by
        /// deserialization, and it is left unset when Init receives a null folder.
        /// </summary>
        FileBrowserFolderModel _folder;

        /// <summary>
        /// Both public constructors pass true to the base constructor and leave all setup to Init.
        /// This one supplies graphics, which can replace the icon paths.
        /// </summary>
        public FileBrowserFolderViewModel(FileBrowserFolderModel folder, FileBrowserFolderViewModel folderParent, TreeViewItemGraphics graphics) : base(folderParent, true)
        {
            Init(folder, folderParent, graphics);
        }

        /// <summary>
        /// Without graphics, Init keeps the base icon paths, and child loading takes the branches
        /// that build children without graphics.
        /// </summary>
        public FileBrowserFolderViewModel(FileBrowserFolderModel folder, FileBrowserFolderViewModel folderParent) : base(folderParent, true)
        {
            Init(folder, folderParent, null);
        }

        /// <summary>
        /// The base constructor restores its state first, so the Parent and Graphics passed to Init
        /// come from the serialized base data. Init then subscribes to the restored model's events.
        /// </summary>
        public FileBrowserFolderViewModel(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
        {
            _folder = (FileBrowserFolderModel)info.GetValue("_folder", typeof(FileBrowserFolderModel));
            Init(_folder, (FileBrowserFolderViewModel)Parent, Graphics);
        }

        public FileBrowserFolderModel Folder
        {
            get
            {
                return _folder;
            }
        }

        /// <summary>
        /// One static instance shared by every folder view model, which File returns regardless of
        /// the folder.
        /// </summary>
        static FileBrowserFileModel _dummyFile = new FileBrowserFileModel("", null, -1, -1);
        public FileBrowserFileModel File
        {
            get
            {
                return _dummyFile;
            }
        }

        public override string Name
        {
            get
            {
                return _folder.FolderName;
            }
        }

        /// <summary>
        /// Stores the value in the model and raises "Url" only when the reference comparison finds
        /// a change.
        /// </summary>
        public override UrlModel Url
        {
            get
            {
                return _folder.Url;
            }
            set
            {
                if (_folder.Url != value)
                {
                    _folder.Url = value;
                    SendPropertyChanged("Url");
                }
            }
        }

        /// <summary>
        /// Precedence: a non-empty LoadError wins. Otherwise the folder name is used when there is
        /// no URL, LocalPath for a "file" scheme, and UrlPwd for any other scheme.
        /// </summary>
        public string ToolTip
        {
            get
            {
                string res = "";
                if (string.IsNullOrEmpty(_folder.LoadError))
                {
                    if (_folder.Url == null)
                        res = _folder.FolderName;
                    else if (UrlModel.UrlScheme(_folder.Url.Url) == "file")
                        res = _folder.Url.LocalPath;
                    else
                        res = _folder.Url.UrlPwd;
                }
                else
                {
                    res = _folder.LoadError;
                }
                return res;
            }
        }

        /// <summary>
        /// Expands to a depth of numberOfRecursions. With 2, this node and its direct child folders
        /// are expanded but grandchildren are not. Zero does nothing. A negative value never
        /// reaches zero, so recursion continues until folders have no child folders.
        /// </summary>
        public void ExpandFolderRecursively(int numberOfRecursions)
        {
            if (numberOfRecursions == 0)
                return;

            IsExpanded = true;

            foreach (FileBrowserFolderViewModel child in ChildrenFolders)
            {
                child.ExpandFolderRecursively(numberOfRecursions - 1);
            }
        }
		
		/// <summary>
		/// Writes the base state and then the model under the key the serialization constructor
		/// reads.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			base.GetObjectData(info, ctxt);
			info.AddValue("_folder", _folder);
		}

		/// <summary>
		/// Empties Children and the model's folder list, then reloads folders before files with
		/// reload=true. Because Children starts empty, it ends as the new folders followed by the
		/// new files. ChildrenFolders and ChildrenFiles are merged with their previous contents
		/// through GetUpdatedItemList.
		/// </summary>
		public void RefreshChildren()
		{
			Children = new List<TreeViewItemViewModel>();
			_folder.ChildFolders = new List<FileBrowserFolderModel>();
			LoadChildrenFolders(true);
			LoadChildrenFiles(true);
		}

		/// <summary>
		/// Acts only where the model reports its folders as loaded, so unopened branches stay
		/// untouched. This node is refreshed before its children, so the loop walks the freshly
		/// rebuilt ChildrenFolders.
		/// </summary>
		public void RefreshChildrenRecursivly()
		{
			if (_folder.ChildenFoldersLoaded)
			{
				RefreshChildren();
				foreach (FileBrowserFolderViewModel folderVM in ChildrenFolders)
				{
					if (folderVM != null)
						folderVM.RefreshChildrenRecursivly();
				}
			}
		}

        #region Private helpers.
        /// <summary>
        /// Without reload, view children are built only when the model reports its files as not yet
        /// loaded.
        /// </summary>
        protected override void LoadChildrenFiles()
        {
            LoadChildrenFiles(false);
        }

        protected void LoadChildrenFiles(bool reload)
        {
            // Captured before the model is asked to load, so it reflects the state prior to this
            // call.
            bool reloadTreeView = (!_folder.ChildenFilesLoaded || reload);

            _folder.LoadChildrenFiles(reload);

            if (reloadTreeView)
            {
				// newChildren feeds ChildrenFiles and groupChildren is appended to Children; both
				// receive the same items in the loop.
				List<TreeViewItemViewModel> newChildren = new List<TreeViewItemViewModel>();
				List<TreeViewItemViewModel> unionChildren = new List<TreeViewItemViewModel>();
				List<TreeViewItemViewModel> groupChildren = new List<TreeViewItemViewModel>();


                if (_folder.ChildFiles != null)
                {
                    foreach (FileBrowserFileModel fileModel in _folder.ChildFiles)
                    {
						FileBrowserFileViewModel fileVM;
						
						// Graphics are chosen by the scheme of this folder's Url, so this branch
						// reads Url.Url.
						if (Graphics != null)
							fileVM = new FileBrowserFileViewModel(fileModel, this, Graphics.GetChildFileGraphics(UrlModel.UrlScheme(Url.Url)))
							{
								MenuItemDeleteTreeViewItemVisibility = MenuItemDeleteTreeViewItemVisibility,
								MenuItemAddAsWatchFolderVisibility = MenuItemAddAsWatchFolderVisibility,
								MenuItemAddAsDestinationFolderVisibility = MenuItemAddAsDestinationFolderVisibility,
								MenuItemOpenInMediaPlayerVisibility = MenuItemOpenInMediaPlayerVisibility,
								MenuItemOpenInExplorerVisibility = MenuItemOpenInExplorerVisibility,
								MenuItemOpenInPreviewVisibility = MenuItemOpenInPreviewVisibility,
								MenuItemAddAsSourceVisibility = MenuItemAddAsSourceVisibility,
								MenuItemOrganizeVisibility = MenuItemOrganizeVisibility,
								MenuItemSaveAsTreeViewItemVisibility = MenuItemSaveAsTreeViewItemVisibility
							};
						else
							fileVM = new FileBrowserFileViewModel(fileModel, this)
							{
								MenuItemDeleteTreeViewItemVisibility = MenuItemDeleteTreeViewItemVisibility,
								MenuItemAddAsWatchFolderVisibility = MenuItemAddAsWatchFolderVisibility,
								MenuItemAddAsDestinationFolderVisibility = MenuItemAddAsDestinationFolderVisibility,
								MenuItemOpenInMediaPlayerVisibility = MenuItemOpenInMediaPlayerVisibility,
								MenuItemOpenInExplorerVisibility = MenuItemOpenInExplorerVisibility,
								MenuItemOpenInPreviewVisibility = MenuItemOpenInPreviewVisibility,
								MenuItemAddAsSourceVisibility = MenuItemAddAsSourceVisibility,
								MenuItemOrganizeVisibility = MenuItemOrganizeVisibility,
								MenuItemSaveAsTreeViewItemVisibility = MenuItemSaveAsTreeViewItemVisibility
							};
						fileVM.ShowExtensions = ShowExtensions;

						newChildren.Add(fileVM);
						groupChildren.Add(fileVM);
					}
					
					// Existing children stay in front. Without reload, the new files are appended
					// after them. With reload, the appended part is GetUpdatedItemList of the
					// current children against the new files.
					unionChildren.AddRange(Children);
					unionChildren.AddRange(reload ? GetUpdatedItemList(unionChildren, groupChildren) : groupChildren);
					Children = unionChildren;
					
					// With reload, a null ChildrenFiles stays null; otherwise previous instances
					// with matching URLs are kept and new ones are added.
					ChildrenFiles = reload ? GetUpdatedItemList(ChildrenFiles, newChildren) : newChildren;
                }

				// Recursive file entries are built the same way but go only into
				// ChildrenFilesRecurse, never into Children.
				List<TreeViewItemViewModel> newChildrenRecurse = new List<TreeViewItemViewModel>();

                if(_folder.ChildFilesRecurse != null)
                {
                    foreach (FileBrowserFileModel fileModel in _folder.ChildFilesRecurse)
                    {
						FileBrowserFileViewModel fileVM;
						
						if (Graphics != null)
							fileVM = new FileBrowserFileViewModel(fileModel, this, Graphics.GetChildFileGraphics(UrlModel.UrlScheme(Url.Url)))
							{
								MenuItemDeleteTreeViewItemVisibility = MenuItemDeleteTreeViewItemVisibility,
								MenuItemAddAsWatchFolderVisibility = MenuItemAddAsWatchFolderVisibility,
								MenuItemAddAsDestinationFolderVisibility = MenuItemAddAsDestinationFolderVisibility,
								MenuItemOpenInMediaPlayerVisibility = MenuItemOpenInMediaPlayerVisibility,
								MenuItemOpenInExplorerVisibility = MenuItemOpenInExplorerVisibility,
								MenuItemOpenInPreviewVisibility = MenuItemOpenInPreviewVisibility,
								MenuItemAddAsSourceVisibility = MenuItemAddAsSourceVisibility,
								MenuItemOrganizeVisibility = MenuItemOrganizeVisibility,
								MenuItemSaveAsTreeViewItemVisibility = MenuItemSaveAsTreeViewItemVisibility
							};
						else
							fileVM = new FileBrowserFileViewModel(fileModel, this)
							{
								MenuItemDeleteTreeViewItemVisibility = MenuItemDeleteTreeViewItemVisibility,
								MenuItemAddAsWatchFolderVisibility = MenuItemAddAsWatchFolderVisibility,
								MenuItemAddAsDestinationFolderVisibility = MenuItemAddAsDestinationFolderVisibility,
								MenuItemOpenInMediaPlayerVisibility = MenuItemOpenInMediaPlayerVisibility,
								MenuItemOpenInExplorerVisibility = MenuItemOpenInExplorerVisibility,
								MenuItemOpenInPreviewVisibility = MenuItemOpenInPreviewVisibility,
								MenuItemAddAsSourceVisibility = MenuItemAddAsSourceVisibility,
								MenuItemOrganizeVisibility = MenuItemOrganizeVisibility,
								MenuItemSaveAsTreeViewItemVisibility = MenuItemSaveAsTreeViewItemVisibility
							};
						fileVM.ShowExtensions = ShowExtensions;

						newChildrenRecurse.Add(fileVM);
                    }
                }

				// Without reload, this becomes an empty list when the model has no recursive
				// files. With reload, a null list stays null.
				ChildrenFilesRecurse = reload ? GetUpdatedItemList(ChildrenFilesRecurse, newChildrenRecurse) : newChildrenRecurse;
            }
        }

        protected override void LoadChildrenFolders()
        {
            LoadChildrenFolders(false);
        }

        protected void LoadChildrenFolders(bool reload)
        {
            // The finally block restores the cursor even when loading throws. The catch rethrows
            // the exception unchanged.
            MainApplicationWindowViewModel.Instance.ShowWaitCursor();
            try
            {
				bool reloadTreeView = (!_folder.ChildenFoldersLoaded || reload);

				_folder.LoadChildren(reload);

				// If previously not loaded or forced to reload then reload the folder items in the view tree.
				if (reloadTreeView)
				{
					List<TreeViewItemViewModel> newChildren = new List<TreeViewItemViewModel>();
					
					// When the model has no folder list, Children and ChildrenFolders are left as
					// they were.
					if (_folder.ChildFolders != null)
					{
						List<TreeViewItemViewModel> unionChildren = new List<TreeViewItemViewModel>();
						List<TreeViewItemViewModel> groupChildren = new List<TreeViewItemViewModel>();

						foreach (FileBrowserFolderModel subFolder in _folder.ChildFolders)
						{
							FileBrowserFolderViewModel folderVM;
							
							if (Graphics != null)
								folderVM = new FileBrowserFolderViewModel(subFolder, this, Graphics.GetChildFolderGraphics(UrlModel.UrlScheme(Url.Url)))
								{
									MenuItemDeleteTreeViewItemVisibility = MenuItemDeleteTreeViewItemVisibility,
									MenuItemAddAsWatchFolderVisibility = MenuItemAddAsWatchFolderVisibility,
									MenuItemAddAsDestinationFolderVisibility = MenuItemAddAsDestinationFolderVisibility,
									MenuItemOpenInMediaPlayerVisibility = MenuItemOpenInMediaPlayerVisibility,
									MenuItemOpenInExplorerVisibility = MenuItemOpenInExplorerVisibility,
									MenuItemOpenInPreviewVisibility = MenuItemOpenInPreviewVisibility,
									MenuItemAddAsSourceVisibility = MenuItemAddAsSourceVisibility,
									MenuItemOrganizeVisibility = MenuItemOrganizeVisibility,
									MenuItemSaveAsTreeViewItemVisibility = MenuItemSaveAsTreeViewItemVisibility
								};
							else
								folderVM = new FileBrowserFolderViewModel(subFolder, this)
								{
									MenuItemDeleteTreeViewItemVisibility = MenuItemDeleteTreeViewItemVisibility,
									MenuItemAddAsWatchFolderVisibility = MenuItemAddAsWatchFolderVisibility,
									MenuItemAddAsDestinationFolderVisibility = MenuItemAddAsDestinationFolderVisibility,
									MenuItemOpenInMediaPlayerVisibility = MenuItemOpenInMediaPlayerVisibility,
									MenuItemOpenInExplorerVisibility = MenuItemOpenInExplorerVisibility,
									MenuItemOpenInPreviewVisibility = MenuItemOpenInPreviewVisibility,
									MenuItemAddAsSourceVisibility = MenuItemAddAsSourceVisibility,
									MenuItemOrganizeVisibility = MenuItemOrganizeVisibility,
									MenuItemSaveAsTreeViewItemVisibility = MenuItemSaveAsTreeViewItemVisibility
								};

							// These four folder-specific flags are copied only to child folders;
							// the file children built in LoadChildrenFiles do not receive them.
							folderVM.MenuItemNewFolderVisibility = MenuItemNewFolderVisibility;
							folderVM.MenuItemDeleteFolderVisibility = MenuItemDeleteFolderVisibility;
							folderVM.MenuItemDeleteBookmarkVisibility = MenuItemDeleteBookmarkVisibility;
							folderVM.MenuItemRefreshVisibility = MenuItemRefreshVisibility;
							
							folderVM.ShowExtensions = ShowExtensions;
							newChildren.Add(folderVM);
							groupChildren.Add(folderVM);
						}
						unionChildren.AddRange(Children);
						unionChildren.AddRange(reload ? GetUpdatedItemList(unionChildren, groupChildren) : groupChildren);
						Children = unionChildren;
						
						ChildrenFolders = reload ? GetUpdatedItemList(ChildrenFolders, newChildren) : newChildren;
						// Only ChildrenFolders is sorted by name. Children keeps the order in
						// which it was built.
						ChildrenFolders.Sort(new TreeViewItemViewModel.TreeViewItemNameComparer());
					}
				}
			}
            catch
            {
                throw;
            }
            finally
            {
                MainApplicationWindowViewModel.Instance.RestoreCursor();
            }
        }

		/// <summary>
		/// Reacts to model changes. A load error swaps in the error icon and re-raises ToolTip. A
		/// status reset re-raises ToolTip and rebuilds the children; the final RefreshChildren
		/// replaces Children with a fresh folder-then-file list.
		/// </summary>
		void _folder_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "LoadError")
			{
				// Set modified icon
				RasterGraphics = iconPathError;
				OnPropertyChanged(new PropertyChangedEventArgs("ToolTip") );
			}
			else if (e.PropertyName == "ResetLoadedStatus")
			{
				OnPropertyChanged(new PropertyChangedEventArgs("ToolTip"));
			}
			
			// refresh tree if the loaded status was reset
			if (e.PropertyName == "ResetLoadedStatus")
			{
				LoadChildrenFolders();
				LoadChildrenFiles();
				RefreshChildren();
			}
		}

		/// <summary>
		/// Switches between the opened and closed icons whenever this node's IsExpanded changes.
		/// </summary>
		void FileBrowserFolderViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsExpanded")
			{
				if (IsExpanded)
					RasterGraphics = iconPathOpened;
				else
					RasterGraphics = iconPathClosed;
			}
		}

		/// <summary>
		/// Keeps current items whose URL is still reloaded, then adds reloaded items not yet
		/// present. Example: current [A, B] and reloaded [A2, C], where A2 shares A's URL, give [A,
		/// C]. B is dropped, A keeps its old instance and C is new. A null current list returns
		/// null.
		/// </summary>
		List<TreeViewItemViewModel> GetUpdatedItemList(List<TreeViewItemViewModel> currentItems, List<TreeViewItemViewModel> reloadedItems)
		{
			if (currentItems == null)
				return null;

			TreeViewItemViewModel.TreeViewItemViewModelUrlComparer cmp = new TreeViewItemViewModel.TreeViewItemViewModelUrlComparer();

			var intersection = new List<TreeViewItemViewModel>(currentItems.Intersect(reloadedItems, cmp));
			var union = new List<TreeViewItemViewModel>(intersection.Union(reloadedItems, cmp));

			return union;
		}
		
		/// <summary>
		/// Same merge as the overload above, for lists typed as folder view models and using the
		/// folder URL comparer.
		/// </summary>
		List<FileBrowserFolderViewModel> GetUpdatedItemList(List<FileBrowserFolderViewModel> currentItems, List<FileBrowserFolderViewModel> reloadedItems)
		{
			if(currentItems == null)
			    return null;
			
			TreeViewItemViewModel.FileBrowserFolderViewModelUrlComparer cmp = new TreeViewItemViewModel.FileBrowserFolderViewModelUrlComparer();

			var intersection = new List<FileBrowserFolderViewModel>(currentItems.Intersect(reloadedItems, cmp));
			var union = new List<FileBrowserFolderViewModel>(intersection.Union(reloadedItems, cmp));

			return union;
		}

		/// <summary>
		/// A null folder returns before anything is set, so no handlers are attached.
		/// </summary>
		private void Init(FileBrowserFolderModel folder, FileBrowserFolderViewModel folderParent, TreeViewItemGraphics graphics)
        {
            if (folder == null)
                return;
            
			_folder = folder;
			_folder.PropertyChanged += new PropertyChangedEventHandler(_folder_PropertyChanged);
			this.PropertyChanged += new PropertyChangedEventHandler(FileBrowserFolderViewModel_PropertyChanged);

			if (graphics != null)
			{
				Graphics = graphics;
				// Icon paths are replaced only for raster graphics and only where the supplied
				// path is non-null; iconPath then starts as the closed icon.
				if (Graphics.CurrentFormat == TreeViewItemGraphics.Format.Raster)
				{
					if (Graphics.CurrentRasterGraphics != null)
					{	
						if (Graphics.CurrentRasterGraphics.IconPathClosed != null)
							iconPathClosed = Graphics.CurrentRasterGraphics.IconPathClosed;
						if (Graphics.CurrentRasterGraphics.IconPathOpened != null)
							iconPathOpened = Graphics.CurrentRasterGraphics.IconPathOpened;
						if (Graphics.CurrentRasterGraphics.IconPathError != null)
							iconPathError = Graphics.CurrentRasterGraphics.IconPathError;
						iconPath = iconPathClosed;
					}
				}
			}
		}

		/// <summary>
		/// Removing a new delegate works because delegates for the same method on the same target
		/// compare equal. Call this when discarding the node, since the model's event keeps a
		/// reference to it.
		/// </summary>
		public void CleanUp()
		{
			_folder.PropertyChanged -= new PropertyChangedEventHandler(_folder_PropertyChanged);
			this.PropertyChanged -= new PropertyChangedEventHandler(FileBrowserFolderViewModel_PropertyChanged);
		}
        #endregion



        #region IInspectable Members

        /// <summary>
        /// The view model itself is the object shown in the inspector.
        /// </summary>
        public object GetDataForInspection()
        {
            return this;
        }

        /// <summary>
        /// Returns null rather than a list; this node offers no inspector commands.
        /// </summary>
        public List<InspectorCommandViewModel> GetInspectorCommands()
        {
            return null;
        }

        /// <summary>
        /// Ignores the data it receives.
        /// </summary>
        public void SetInspectableData(object data)
        {
        }

        #endregion

    }
}
