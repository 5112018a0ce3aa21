/*
 * Hosts the library window's source file browser and handles drag and drop into and out of it. The
 * constructor wires the window to a LibraryViewModel and binds the browser's selected file to a
 * dependency property, whose callback reads a browser kept in a static field. It also attaches
 * drag handlers to the browser's tree view. Outgoing drags start in the preview mouse handlers,
 * which record the press point and then send a task building block's configuration, a
 * FileBrowserItemCollection of URLs, or loaded file data. Incoming drags pass through DragEnter,
 * DragOver and Drop, which share CanDrop and turn dropped OS folders into bookmark folders built
 * by CreateBookmarkViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Windows.Shapes;
using System.IO;
using Obratia.Outrun.Utilities.FileManagement;
using Obratia.Ico.FileBrowsing;
using Obratia.Ico.FileBrowsing.ViewModel;
using Obratia.Ico.DataModel;
using Obratia.Ico.Editor;
using Obratia.Ico.Library.ViewModel;
using Obratia.Ico.CustomControls;

namespace Obratia.Ico.Library
{
    /// <summary>
    /// Interaction logic for Library.xaml
    /// </summary>
    public partial class LibraryWindow : Window
    {
        [DllImport("shfolder.dll", CharSet = CharSet.Unicode, SetLastError = false)]
        public static extern int SHGetFolderPath(IntPtr owner, int folder, IntPtr token, int flags, StringBuilder path);

        /// <summary>
        /// Builds a top-level bookmark folder node for the given URL and display name; Drop uses it
        /// for each folder dragged in from the OS.
        /// </summary>
        public static FileBrowserFolderViewModel CreateBookmarkViewModel(UrlModel url, string name)
        {
            FileBrowserFolderViewModel folder;
            // The node itself draws in vector format while its children and leaves use the system
            // format, and all three get the same folder icon.
            TreeViewItemGraphics graphics = new TreeViewItemGraphics();
            graphics.CurrentFormat = TreeViewItemGraphics.Format.Vector;
            graphics.ChildrensFormat = TreeViewItemGraphics.Format.System;
            graphics.LeafFormat = TreeViewItemGraphics.Format.System;
            graphics.CurrentVectorGraphics = LibraryViewModel.GetIcon("ICON_system_folder");
            graphics.LeafVectorGraphics = LibraryViewModel.GetIcon("ICON_system_folder");
            graphics.ChildrensVectorGraphics = LibraryViewModel.GetIcon("ICON_system_folder");

            FileBrowserFolderModel foldermodel = new FileBrowserFolderModel(name, url);
            // Bookmarks can be removed as bookmarks, but the menu items for creating or deleting
            // real folders are hidden below.
            foldermodel.IsBookmarkDeleteEnabled = true;
            // A null parent makes this a root node, as AddTopFolder expects.
            folder = new FileBrowserFolderViewModel(foldermodel, null, graphics);
            folder.MenuItemNewFolderVisibility = System.Windows.Visibility.Collapsed;
            folder.MenuItemDeleteFolderVisibility = System.Windows.Visibility.Collapsed;
            folder.MenuItemDeleteTreeViewItemVisibility = System.Windows.Visibility.Collapsed;
            
            // Menu items that use the folder as a watch, destination or source location, or open
            // it elsewhere, stay visible on bookmarks.
            folder.MenuItemAddAsWatchFolderVisibility = System.Windows.Visibility.Visible;
            folder.MenuItemAddAsDestinationFolderVisibility = System.Windows.Visibility.Visible;
            folder.MenuItemOpenInMediaPlayerVisibility = System.Windows.Visibility.Visible;
            folder.MenuItemOpenInExplorerVisibility = System.Windows.Visibility.Visible;
            folder.MenuItemOpenInPreviewVisibility = System.Windows.Visibility.Visible;
            folder.MenuItemAddAsSourceVisibility = System.Windows.Visibility.Visible;

            return folder;
        }

        LibraryViewModel libraryViewModel;
        public LibraryWindow()
        {
            // Must run first, because sourceFileBrowser, MainGrid and AddBookmarksButton are
            // created by the XAML it loads.
            InitializeComponent();
            this.libraryViewModel = new LibraryViewModel(sourceFileBrowser);
            // The grid binds to the whole view model, while the browser binds only to its
            // SourceFileBrowserViewModel.
            this.MainGrid.DataContext = libraryViewModel;
            this.sourceFileBrowser.DataContext = this.libraryViewModel.SourceFileBrowserViewModel;
            
            // drag and drop from os to source
            sourceFileBrowser.treeView.AllowDrop = true;
            // Handlers go on the inner tree view, so only drops onto the tree are checked and
            // accepted.
            sourceFileBrowser.treeView.DragOver += sourceFileBrowser_treeView_DragOver;
            sourceFileBrowser.treeView.DragEnter += sourceFileBrowser_treeView_DragEnter;
            sourceFileBrowser.treeView.Drop += sourceFileBrowser_treeView_Drop;

            // A one-way binding copies the browser's SelectedFileViewModel into this window's
            // dependency property, so each selection change runs
            // SelectedFileBrowserFileViewModelChanged.
            Binding bindings = new Binding();
            bindings.Path = new PropertyPath(FileBrowser.SelectedFileViewModelProperty);
            bindings.Source = this.sourceFileBrowser;
            bindings.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(this, BrowserSelectedFileBrowserFileViewModel, bindings);

            // The static field is assigned after the binding, so a callback raised while the
            // binding is set up sees the browser of any earlier window, or null.
            staticBrowser = sourceFileBrowser;
            if (sourceFileBrowser.UseAsMediaBrowser)
            {
                AddBookmarksButton.HorizontalAlignment = HorizontalAlignment.Left;
            }
        }

        /// <summary>
        /// Registered with a change callback. The value is only written by the binding made in the
        /// constructor.
        /// </summary>
        public static readonly DependencyProperty BrowserSelectedFileBrowserFileViewModel =
            DependencyProperty.Register("SelectedFileBrowserFileViewModel", typeof(FileBrowserFileViewModel), typeof(LibraryWindow), new UIPropertyMetadata(null, SelectedFileBrowserFileViewModelChanged));

        /// <summary>
        /// Shared by every LibraryWindow instance and overwritten by each new one, so the static
        /// callback always reads the most recently constructed window's browser.
        /// </summary>
        private static FileBrowser staticBrowser = null;

        /// <summary>
        /// Ignores depObj and reads the selection through staticBrowser, so nothing happens until a
        /// window has been constructed and a file is selected.
        /// </summary>
        private static void SelectedFileBrowserFileViewModelChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (staticBrowser != null && staticBrowser.SelectedFileViewModel != null)
            {
                // Turns the lowercase escape "%3a" back into a colon before parsing; "%3A" is left
                // as is. The Uri constructor throws if the result is not an absolute URI.
                Uri url = new Uri(staticBrowser.SelectedFileViewModel.Url.Url.Replace("%3a", ":"), UriKind.Absolute);
                List<UrlViewModel> urls = new List<UrlViewModel>();
                
                urls.Add(new UrlViewModel(staticBrowser.SelectedFileViewModel.Url));
            }
        }
        public LibraryViewModel ViewModel
        {
            get
            {
                return libraryViewModel;
            }
        }

        /// <summary>
        /// Position of the last left-button press relative to the control pressed; the move handler
        /// uses it both for the drag threshold and for the hit test.
        /// </summary>
        private Point startPoint = new Point();

        private void libararyTreeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(sender as IInputElement);
            
        }
        /// <summary>
        /// Starts a drag only while the left button is held and the pointer has moved past the
        /// system drag distance on either axis. For example, with a horizontal minimum of 4, moving
        /// 5 pixels sideways gives |diff.X| = 5 &gt; 4 and starts the drag.
        /// </summary>
        private void libararyTreeView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point position = e.GetPosition(sender as IInputElement);
            Vector diff = startPoint - position;
            object returnValue = null;
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    
                    if (sender is Ico.CustomControls.MultiselectTreeView)
                    {
                        Ico.CustomControls.MultiselectTreeView treeView = sender as Ico.CustomControls.MultiselectTreeView;
                        // Hit-tests at the press point, not the current pointer, so the item
                        // dragged is the one under the mouse when the button went down.
                        System.Windows.Media.HitTestResult hit = System.Windows.Media.VisualTreeHelper.HitTest(treeView, this.startPoint);
                        TreeViewItem treeViewItem = HelperMethods.FindAnchestor<TreeViewItem>(hit.VisualHit);
                        if (treeViewItem != null)
                        {
                            // Only the first selected item is checked, and it is dragged only when
                            // it is a TaskBuildingBlock. The drag carries its
                            // PluginConfigurationModel, not the block itself.
                            if(treeView.GetSelection()[0] is TaskBuildingBlock)
                            {
                                TaskBuildingBlock plugin = treeView.GetSelection()[0] as TaskBuildingBlock;
                                System.Windows.DragDrop.DoDragDrop(treeView, plugin.PluginConfigurationModel, System.Windows.DragDropEffects.Move);
                            }
                        }
                        else
                        {
                            Console.WriteLine("no treeviewitem :(");
                        }
                    }
                    
                    else if (sender is FileBrowser)
                    {
                        FileBrowser treeView = sender as FileBrowser;
                        System.Windows.Media.HitTestResult hit = System.Windows.Media.VisualTreeHelper.HitTest(treeView, this.startPoint);
                        FrameworkElement treeViewItem = HelperMethods.FindAnchestor<TreeViewItem>(hit.VisualHit);
                        // Collects URLs for the drag, with this window passed to the collection's
                        // constructor.
                        FileBrowserItemCollection collection = new FileBrowserItemCollection(this);
                        if (treeViewItem != null)
                        {
                            TreeViewItem item = treeViewItem as TreeViewItem;
                            // A folder node under the press point contributes its own URL.
                            FileBrowserFolderViewModel folderViewModel = item.DataContext as FileBrowserFolderViewModel;
                            if (folderViewModel != null)
                            {
                                collection.Items.Add(folderViewModel.Url);
                            }
                        }
                        // The same hit is checked again for a data grid cell, so a file list row
                        // can add to what was collected from the tree.
                        treeViewItem = HelperMethods.FindAnchestor<DataGridCell>(hit.VisualHit);
                        if (treeViewItem != null)
                        {
                            DataGridCell item = treeViewItem as DataGridCell;
                            DataGrid parent = HelperMethods.FindAnchestor<DataGrid>(item);
                            FileBrowserFileViewModel viewModel = null;
                            // Walks the grid's selected cells in order. Each not-yet-loaded file
                            // adds its URL, and the first file whose data is loaded supplies that
                            // data and ends the loop.
                            foreach (DataGridCellInfo info in parent.SelectedCells)
                            {
                                viewModel = info.Item as FileBrowserFileViewModel;
                                if (viewModel != null)
                                {
                                    if (viewModel.FileBrowserFileModel.Data.IsLoaded == true)
                                    {
                                        returnValue = viewModel.FileBrowserFileModel.Data.Data;
                                        break;
                                    }
                                    else
                                    {
                                        collection.Items.Add(viewModel.Url);
                                    }
                                }
                            }
                        }
                        // URLs take precedence: loaded file data is dragged only when no URL was
                        // collected.
                        if (collection.Items.Count > 0)
                        {
                            System.Windows.DragDrop.DoDragDrop(treeView, collection, System.Windows.DragDropEffects.Move);
                        }
                        else if (returnValue != null)
                        {
                            System.Windows.DragDrop.DoDragDrop(treeView, returnValue, System.Windows.DragDropEffects.Move);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rejects a dragged FileBrowserItemCollection if any of its URLs already belongs to a
        /// top-level folder of the source tree, matched with List.Contains. Any other data, such as
        /// an OS file drop, passes this check.
        /// </summary>
        bool CanDrop(object sender, DragEventArgs e)
        {
            bool returnValue = true;
            DataObject dataObject = (e.Data as DataObject);
            if (dataObject.GetDataPresent(typeof(FileBrowserItemCollection)))
            {
                FileBrowserItemCollection collection = dataObject.GetData(typeof(FileBrowserItemCollection)) as FileBrowserItemCollection;
                List<UrlModel> urlModels = collection.Items.OfType<UrlModel>().ToList();
                if (urlModels != null)
                {
                    IEnumerable<FileBrowserFolderViewModel> children = sourceFileBrowser.treeView.ItemsSource as IEnumerable<FileBrowserFolderViewModel>;
                    List<FileBrowserFolderViewModel> matches = children.Where(viewModel => urlModels.Contains(viewModel.Url)).ToList();
                    if (matches != null && matches.Count > 0)
                        returnValue = false;
                    
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Marks the event handled in both branches, so the tree view's own drag handling does not
        /// replace the effect set here.
        /// </summary>
        private void sourceFileBrowser_treeView_DragOver(object sender, DragEventArgs e)
        {
            if (CanDrop(sender, e))
            {
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }
            else
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only OS file drops are acted on. A FileBrowserItemCollection can pass CanDrop, but
        /// nothing here adds it.
        /// </summary>
        private void sourceFileBrowser_treeView_Drop(object sender, DragEventArgs e)
        {
            if (!CanDrop(sender, e))
                return;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                Array array = (Array)e.Data.GetData(DataFormats.FileDrop);
                foreach (string file in array)
                {
                    // Plain files are skipped; each dropped folder becomes a bookmark named after
                    // its UrlModel.
                    if (FileUtilities.Instance.IsFolder(file))
                    {
                        UrlModel urlModel = new UrlModel();
                        urlModel.LocalPath = file;
                        FileBrowserFolderViewModel fileBrowserViewModel = LibraryWindow.CreateBookmarkViewModel(urlModel, urlModel.Name);
                        (sourceFileBrowser.DataContext as FileBrowserViewModel).AddTopFolder(fileBrowserViewModel);
                        // Moves keyboard focus to the new node's container and selects it.
                        Keyboard.Focus(sourceFileBrowser.treeView.ItemContainerGenerator.ContainerFromItem(fileBrowserViewModel) as TreeViewItem);
                        fileBrowserViewModel.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether the drag may enter the source tree. An OS drop qualifies if at least one
        /// path is a folder. A collection qualifies if it came from the source browser's view model
        /// or the library view model and holds at least one directory.
        /// </summary>
        private void sourceFileBrowser_treeView_DragEnter(object sender, DragEventArgs e)
        {
            bool isOk = false;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                Array array = (Array)e.Data.GetData(DataFormats.FileDrop);
                foreach (string file in array)
                {
                    if (FileUtilities.Instance.IsFolder(file))
                    {
                        isOk = true;
                        break;
                    }
                }
            }
            else if (e.Data.GetDataPresent(typeof(FileBrowserItemCollection)))
            {
                FileBrowserItemCollection collection = (FileBrowserItemCollection)e.Data.GetData(typeof(FileBrowserItemCollection));
                if (collection.Sender == this.sourceFileBrowser.DataContext || collection.Sender == this.libraryViewModel)
                {
                    foreach (UrlModel urlModel in collection.Items)
                    {
                        // A URL of unknown type is classified by its extension, and the result is
                        // written back onto the shared UrlModel. For example, "C:\Media\clips" has
                        // no extension and becomes a Directory, while "clip.mov" becomes a File.
                        if (urlModel.FileType == UrlModel.FileTypes.Unknown)
                        {
                            if (System.IO.Path.GetExtension(urlModel.Url) == String.Empty)
                                urlModel.FileType = UrlModel.FileTypes.Directory;
                            else
                                urlModel.FileType = UrlModel.FileTypes.File;
                        }

                        if (urlModel.FileType == UrlModel.FileTypes.Directory)
                        {
                            isOk = true;
                            break;
                        }
                    }
                }
            }

            // Move is set first and replaced with None only on rejection; an accepted drag is left
            // unhandled.
            e.Effects = DragDropEffects.Move;
            if (!isOk)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }
    }
}
