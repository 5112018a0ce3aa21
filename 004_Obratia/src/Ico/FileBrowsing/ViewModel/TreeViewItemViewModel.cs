/*
 * Base for items of a file browser tree. It holds a parent link, four child lists, expansion and
 * selection state, an extension switch, icon paths and thirteen context-menu visibility flags, and
 * announces changes through PropertyChanged. Expanding and selecting call LoadChildrenFolders and
 * LoadChildrenFiles, which do nothing here and can be overridden. Custom serialization keeps the
 * parent, graphics, extension switch and menu flags, but not the children, expansion or selection.
 * The nested comparers order items by name and match them by URL.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using Obratia.Ico.DataModel;

namespace Obratia.Ico.FileBrowsing.ViewModel
{
    /// <summary>
    /// Base of the folder and file items of a file browser tree. A lazily loaded item holds one
    /// null placeholder in ChildrenFolders (so the tree shows an expander) until it is expanded
    /// or selected, which loads its children.
    /// </summary>
    [Serializable()]
    public class TreeViewItemViewModel : INotifyPropertyChanged, ISerializable
    {
        /// <summary>
        /// Subscribers are not written out; GetObjectData stores only the values it lists.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private TreeViewItemViewModel parent;
        /// <summary>
        /// Replacing a list through its setter notifies, but adding to or removing from it does
        /// not, because List&lt;T&gt; raises no events.
        /// </summary>
        private List<TreeViewItemViewModel> children = new List<TreeViewItemViewModel>();
        private List<TreeViewItemViewModel> childrenFolders = new List<TreeViewItemViewModel>();
        private List<TreeViewItemViewModel> childrenFiles = new List<TreeViewItemViewModel>();
        private List<TreeViewItemViewModel> childrenFilesRecurse = new List<TreeViewItemViewModel>();
        /// <summary>
        /// Both start false and neither is serialized, so a restored item is collapsed and
        /// unselected.
        /// </summary>
        private bool isExpanded;
        private bool isSelected;
        private bool showExtensions = true;
        private TreeViewItemGraphics graphics;

        /// <summary>
        /// iconPath is the icon exposed through RasterGraphics and starts as the closed-folder
        /// image. The opened, closed and error paths are kept for subclasses.
        /// </summary>
        protected string iconPath = "Images/folder_closed.png";
        protected string iconPathOpened = "Images/folder_open.png";
        protected string iconPathClosed = "Images/folder_closed.png";
        protected string iconPathError = "Images/folder_closed_error.png";

        /// <summary>
        /// Five flags start Visible (delete bookmark, delete folder, delete item, new folder,
        /// refresh) and the other eight start Collapsed.
        /// </summary>
        private Visibility menuItemAddAsDestinationFolderVisibility = Visibility.Collapsed;
        private Visibility menuItemAddAsSourceVisibility = Visibility.Collapsed;
        private Visibility menuItemAddAsWatchFolderVisibility = Visibility.Collapsed;
        private Visibility menuItemDeleteBookmarkVisibility = Visibility.Visible;
        private Visibility menuItemDeleteFolderVisibility = Visibility.Visible;
        private Visibility menuItemDeleteTreeViewItemVisibility = Visibility.Visible;
        private Visibility menuItemNewFolderVisibility = Visibility.Visible;
        private Visibility menuItemOpenInExplorerVisibility = Visibility.Collapsed;
        private Visibility menuItemOpenInMediaPlayerVisibility = Visibility.Collapsed;
        private Visibility menuItemOpenInPreviewVisibility = Visibility.Collapsed;
        private Visibility menuItemOrganizeVisibility = Visibility.Collapsed;
        private Visibility menuItemRefreshVisibility = Visibility.Visible;
        private Visibility menuItemSaveAsTreeViewItemVisibility = Visibility.Collapsed;

        public TreeViewItemViewModel(TreeViewItemViewModel parent, bool lazyLoadChildren)
        {
            this.parent = parent;
            if (lazyLoadChildren)
            {
                childrenFolders.Add(null);
            }
        }

        /// <summary>Restores parent, graphics, extension and menu settings; children load again.</summary>
        public TreeViewItemViewModel(SerializationInfo info, StreamingContext ctxt)
        {
            // Serializing an item also writes its parent and, through it, every ancestor, so
            // restoring rebuilds that chain.
            parent = (TreeViewItemViewModel)info.GetValue("parent", typeof(TreeViewItemViewModel));
            graphics = (TreeViewItemGraphics)info.GetValue("graphics", typeof(TreeViewItemGraphics));
            showExtensions = info.GetBoolean("showExtensions");
            // The array order must match GetObjectData exactly, from index 0
            // AddAsDestinationFolder to index 12 SaveAsTreeViewItem. A shorter array throws
            // IndexOutOfRangeException.
            int[] menus = (int[])info.GetValue("menus", typeof(int[]));
            menuItemAddAsDestinationFolderVisibility = (Visibility)menus[0];
            menuItemAddAsSourceVisibility = (Visibility)menus[1];
            menuItemAddAsWatchFolderVisibility = (Visibility)menus[2];
            menuItemDeleteBookmarkVisibility = (Visibility)menus[3];
            menuItemDeleteFolderVisibility = (Visibility)menus[4];
            menuItemDeleteTreeViewItemVisibility = (Visibility)menus[5];
            menuItemNewFolderVisibility = (Visibility)menus[6];
            menuItemOpenInExplorerVisibility = (Visibility)menus[7];
            menuItemOpenInMediaPlayerVisibility = (Visibility)menus[8];
            menuItemOpenInPreviewVisibility = (Visibility)menus[9];
            menuItemOrganizeVisibility = (Visibility)menus[10];
            menuItemRefreshVisibility = (Visibility)menus[11];
            menuItemSaveAsTreeViewItemVisibility = (Visibility)menus[12];
            // A restored item always gets the placeholder, whatever lazyLoadChildren value it was
            // built with.
            childrenFolders.Add(null);
        }

        /// <summary>
        /// Virtual so that subclasses can append their own values after calling this one, as the
        /// file item does with its model.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("parent", parent);
            info.AddValue("graphics", graphics);
            info.AddValue("showExtensions", showExtensions);
            // Visibility values are stored as ints in a fixed order, which the deserializing
            // constructor reads back by index.
            info.AddValue("menus", new int[] {
                (int)menuItemAddAsDestinationFolderVisibility, (int)menuItemAddAsSourceVisibility, (int)menuItemAddAsWatchFolderVisibility,
                (int)menuItemDeleteBookmarkVisibility, (int)menuItemDeleteFolderVisibility, (int)menuItemDeleteTreeViewItemVisibility,
                (int)menuItemNewFolderVisibility, (int)menuItemOpenInExplorerVisibility, (int)menuItemOpenInMediaPlayerVisibility,
                (int)menuItemOpenInPreviewVisibility, (int)menuItemOrganizeVisibility, (int)menuItemRefreshVisibility,
                (int)menuItemSaveAsTreeViewItemVisibility });
        }

        public TreeViewItemViewModel Parent
        {
            get { return parent; }
        }

        /// <summary>
        /// Empty here; subclasses supply the shown name, which the name comparer sorts by.
        /// </summary>
        public virtual string Name
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// The base has no URL: the getter returns null and the setter ignores the value, so URL
        /// comparers give such items hash 0.
        /// </summary>
        public virtual UrlModel Url
        {
            get { return null; }
            set { }
        }

        public TreeViewItemGraphics Graphics
        {
            get { return graphics; }
            set { graphics = value; SendPropertyChanged("Graphics"); }
        }

        public string RasterGraphics
        {
            get { return iconPath; }
            set { iconPath = value; SendPropertyChanged("RasterGraphics"); }
        }

        public bool ShowExtensions
        {
            get { return showExtensions; }
            // Name is raised too, since subclasses such as the file item derive Name from this
            // switch.
            set { showExtensions = value; SendPropertyChanged("ShowExtensions"); SendPropertyChanged("Name"); }
        }

        public List<TreeViewItemViewModel> Children
        {
            get { return children; }
            set { children = value; SendPropertyChanged("Children"); }
        }

        public List<TreeViewItemViewModel> ChildrenFolders
        {
            get { return childrenFolders; }
            set { childrenFolders = value; SendPropertyChanged("ChildrenFolders"); }
        }

        public List<TreeViewItemViewModel> ChildrenFiles
        {
            get { return childrenFiles; }
            set { childrenFiles = value; SendPropertyChanged("ChildrenFiles"); }
        }

        public List<TreeViewItemViewModel> ChildrenFilesRecurse
        {
            get { return childrenFilesRecurse; }
            set { childrenFilesRecurse = value; SendPropertyChanged("ChildrenFilesRecurse"); }
        }

        /// <summary>Expanding loads the sub-folders and expands the parent too.</summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                // Notifies only on a change, but the parent walk and loading run on every
                // assignment of true, even when the item is already expanded.
                if (value != isExpanded)
                {
                    isExpanded = value;
                    SendPropertyChanged("IsExpanded");
                }
                if (isExpanded)
                {
                    // Expanding an item expands its parent, which expands its own parent, so the
                    // whole path to the root opens. Example: with C under B under A, setting
                    // C.IsExpanded expands B and then A, and the folder loads run A, B, then C.
                    if (parent != null && !parent.IsExpanded)
                        parent.IsExpanded = true;
                    LoadChildrenFolders();
                }
            }
        }

        /// <summary>Selecting loads the sub-folders and files, so the file list can show them.</summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Only a change does anything; deselecting loads nothing and unloads nothing.
                if (value != isSelected)
                {
                    isSelected = value;
                    if (isSelected)
                    {
                        // Loading runs before IsSelected is raised, so handlers of that
                        // notification see whatever the loaders filled in.
                        LoadChildrenFolders();
                        LoadChildrenFiles();
                    }
                    SendPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Each of these setters notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public Visibility MenuItemAddAsDestinationFolderVisibility { get { return menuItemAddAsDestinationFolderVisibility; } set { menuItemAddAsDestinationFolderVisibility = value; SendPropertyChanged("MenuItemAddAsDestinationFolderVisibility"); } }
        public Visibility MenuItemAddAsSourceVisibility { get { return menuItemAddAsSourceVisibility; } set { menuItemAddAsSourceVisibility = value; SendPropertyChanged("MenuItemAddAsSourceVisibility"); } }
        public Visibility MenuItemAddAsWatchFolderVisibility { get { return menuItemAddAsWatchFolderVisibility; } set { menuItemAddAsWatchFolderVisibility = value; SendPropertyChanged("MenuItemAddAsWatchFolderVisibility"); } }
        public Visibility MenuItemDeleteBookmarkVisibility { get { return menuItemDeleteBookmarkVisibility; } set { menuItemDeleteBookmarkVisibility = value; SendPropertyChanged("MenuItemDeleteBookmarkVisibility"); } }
        public Visibility MenuItemDeleteFolderVisibility { get { return menuItemDeleteFolderVisibility; } set { menuItemDeleteFolderVisibility = value; SendPropertyChanged("MenuItemDeleteFolderVisibility"); } }
        public Visibility MenuItemDeleteTreeViewItemVisibility { get { return menuItemDeleteTreeViewItemVisibility; } set { menuItemDeleteTreeViewItemVisibility = value; SendPropertyChanged("MenuItemDeleteTreeViewItemVisibility"); } }
        public Visibility MenuItemNewFolderVisibility { get { return menuItemNewFolderVisibility; } set { menuItemNewFolderVisibility = value; SendPropertyChanged("MenuItemNewFolderVisibility"); } }
        public Visibility MenuItemOpenInExplorerVisibility { get { return menuItemOpenInExplorerVisibility; } set { menuItemOpenInExplorerVisibility = value; SendPropertyChanged("MenuItemOpenInExplorerVisibility"); } }
        public Visibility MenuItemOpenInMediaPlayerVisibility { get { return menuItemOpenInMediaPlayerVisibility; } set { menuItemOpenInMediaPlayerVisibility = value; SendPropertyChanged("MenuItemOpenInMediaPlayerVisibility"); } }
        public Visibility MenuItemOpenInPreviewVisibility { get { return menuItemOpenInPreviewVisibility; } set { menuItemOpenInPreviewVisibility = value; SendPropertyChanged("MenuItemOpenInPreviewVisibility"); } }
        public Visibility MenuItemOrganizeVisibility { get { return menuItemOrganizeVisibility; } set { menuItemOrganizeVisibility = value; SendPropertyChanged("MenuItemOrganizeVisibility"); } }
        public Visibility MenuItemRefreshVisibility { get { return menuItemRefreshVisibility; } set { menuItemRefreshVisibility = value; SendPropertyChanged("MenuItemRefreshVisibility"); } }
        public Visibility MenuItemSaveAsTreeViewItemVisibility { get { return menuItemSaveAsTreeViewItemVisibility; } set { menuItemSaveAsTreeViewItemVisibility = value; SendPropertyChanged("MenuItemSaveAsTreeViewItemVisibility"); } }

        /// <summary>
        /// Called from IsExpanded and IsSelected; empty here.
        /// </summary>
        protected virtual void LoadChildrenFolders()
        {
        }

        protected virtual void LoadChildrenFiles()
        {
        }

        protected void SendPropertyChanged(string propertyName)
        {
            // Routes through the virtual OnPropertyChanged, so subclasses can react to or filter
            // every notification.
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        /// <summary>Orders items by name, ignoring case; null placeholders come first.</summary>
        public class TreeViewItemNameComparer : IComparer<TreeViewItemViewModel>
        {
            public int Compare(TreeViewItemViewModel x, TreeViewItemViewModel y)
            {
                // Nulls come first: x null and y not gives 0 - 1 = -1, x not null and y null gives
                // 1 - 0 = 1, and both null give 0.
                if (x == null || y == null)
                    return (x == null ? 0 : 1) - (y == null ? 0 : 1);
                // Names compare in the current culture ignoring case, so "abc" and "ABC" tie.
                return string.Compare(x.Name, y.Name, StringComparison.CurrentCultureIgnoreCase);
            }
        }

        /// <summary>Two items are the same when their URLs are equal.</summary>
        public class TreeViewItemViewModelUrlComparer : IEqualityComparer<TreeViewItemViewModel>
        {
            public bool Equals(TreeViewItemViewModel x, TreeViewItemViewModel y)
            {
                // Two nulls are equal; a null and an item never are.
                if (x == null || y == null)
                    return x == y;
                // Object.Equals treats two null URLs as equal and otherwise uses UrlModel's
                // Equals, so two items without URLs count as equal.
                return Object.Equals(x.Url, y.Url);
            }

            public int GetHashCode(TreeViewItemViewModel obj)
            {
                // Items without a URL hash to 0, which matches Equals treating such items as
                // equal.
                return (obj == null || obj.Url == null) ? 0 : obj.Url.GetHashCode();
            }
        }

        public class FileBrowserFolderViewModelUrlComparer : IEqualityComparer<FileBrowserFolderViewModel>
        {
            public bool Equals(FileBrowserFolderViewModel x, FileBrowserFolderViewModel y)
            {
                // A new URL comparer is created on each call; it holds no state, so the results do
                // not change.
                return new TreeViewItemViewModelUrlComparer().Equals(x, y);
            }

            public int GetHashCode(FileBrowserFolderViewModel obj)
            {
                return new TreeViewItemViewModelUrlComparer().GetHashCode(obj);
            }
        }
    }
}
