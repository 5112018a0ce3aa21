/*
 * Code-behind for a control that pairs a folder tree with a file list and copies selections into
 * its own dependency properties and into the FileBrowserViewModel found in DataContext. Tree
 * selection goes through treeView_SelectedItemChanged and list selection through
 * files_SelectionChanged, while focus handlers record which area was used last. Command bindings
 * are taken from the view model and swapped whenever DataContext changes, so double clicks and
 * drag starts, sent as IcoCommands routed commands, find handlers on this control. Renaming takes
 * three steps: RequestFileRenaming opens a grid edit, the edit TextBox registers itself on Loaded,
 * and CellEditEnding hands its text to FileNameChangeRequested.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obratia.Ico.DataModel;
using Obratia.Ico.FileBrowsing.ViewModel;

namespace Obratia.Ico.FileBrowsing
{
    /// <summary>
    /// Carries one rename request. Handled starts false and subscribers may set it, but FileBrowser
    /// does not read it back.
    /// </summary>
    public class FileNameChangeRequestedEventArgs : EventArgs
    {
        public FileNameChangeRequestedEventArgs(FileBrowserFileViewModel fileToRename, string fileName)
        {
            FileToRename = fileToRename;
            FileName = fileName;
        }

        public FileBrowserFileViewModel FileToRename { get; private set; }
        public string FileName { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void FileNameChangeRequestedHandler(object sender, FileNameChangeRequestedEventArgs args);

    /// <summary>The browser's folder tree; ContainerFromItem also finds items of expanded sub-folders.</summary>
    public class FileBrowserTreeView : TreeView
    {
        /// <summary>
        /// Checks the top level first, then descends depth-first only into expanded items and
        /// returns the first container found. An item under a collapsed folder, or one with no
        /// generated container, gives null.
        /// </summary>
        public TreeViewItem ContainerFromItem(object item)
        {
            return ContainerFromItem(ItemContainerGenerator, item);
        }

        private static TreeViewItem ContainerFromItem(ItemContainerGenerator generator, object item)
        {
            TreeViewItem container = generator.ContainerFromItem(item) as TreeViewItem;
            if (container != null)
                return container;
            // Example: for an item two levels down under expanded folder A, the top generator
            // finds no container. The loop then reaches A's container, and the recursive call on
            // A's generator finds the item.
            foreach (object child in generator.Items)
            {
                TreeViewItem childItem = generator.ContainerFromItem(child) as TreeViewItem;
                if (childItem != null && childItem.IsExpanded)
                {
                    container = ContainerFromItem(childItem.ItemContainerGenerator, item);
                    if (container != null)
                        return container;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Folder tree with the listed items of the selected folder (DataContext FileBrowserViewModel),
    /// shared by the media browser, the task library tabs, the URL picker and the save dialog.
    /// </summary>
    public partial class FileBrowser : UserControl
    {
        /// <summary>Which part of the browser was focused last.</summary>
        public enum BrowserArea { WatchFolderArea, FileArea }

        /// <summary>
        /// Defaults to null and is set by the selection handlers below, so bindings on this control
        /// can follow the current file.
        /// </summary>
        public static readonly DependencyProperty SelectedFileViewModelProperty =
            DependencyProperty.Register("SelectedFileViewModel", typeof(FileBrowserFileViewModel), typeof(FileBrowser), new UIPropertyMetadata(null));

        public static readonly DependencyProperty SelectedFolderViewModelProperty =
            DependencyProperty.Register("SelectedFolderViewModel", typeof(FileBrowserFolderViewModel), typeof(FileBrowser), new UIPropertyMetadata(null));

        /// <summary>
        /// Holds the URL of the last selected folder or listed item.
        /// </summary>
        public static readonly DependencyProperty SelectedUrlProperty =
            DependencyProperty.Register("SelectedUrl", typeof(UrlModel), typeof(FileBrowser), new UIPropertyMetadata(null));

        /// <summary>
        /// Raised only by fileDataGrid_CellEditEnding for a committed edit; the control renames
        /// nothing itself.
        /// </summary>
        public event FileNameChangeRequestedHandler FileNameChangeRequested;

        private bool showFiles = true;
        /// <summary>
        /// Last mouse position seen while the left button was up; drag distance is measured from
        /// here.
        /// </summary>
        private Point dragStart;
        /// <summary>
        /// Edit TextBox of the current rename. It is set on the TextBox's Loaded event and cleared
        /// when the edit ends.
        /// </summary>
        private TextBox renameTextBox;

        public FileBrowser()
        {
            InitializeComponent();
            DataContextChanged += FileBrowser_DataContextChanged;
        }

        public FileBrowserFileViewModel SelectedFileViewModel
        {
            get { return (FileBrowserFileViewModel)GetValue(SelectedFileViewModelProperty); }
            set { SetValue(SelectedFileViewModelProperty, value); }
        }

        public FileBrowserFolderViewModel SelectedFolderViewModel
        {
            get { return (FileBrowserFolderViewModel)GetValue(SelectedFolderViewModelProperty); }
            set { SetValue(SelectedFolderViewModelProperty, value); }
        }

        public UrlModel SelectedUrl
        {
            get { return (UrlModel)GetValue(SelectedUrlProperty); }
            set { SetValue(SelectedUrlProperty, value); }
        }

        /// <summary>With false only the folder tree is shown.</summary>
        public bool ShowFiles
        {
            get { return showFiles; }
            set
            {
                showFiles = value;
                // Shown files get a column of two star shares; hidden files get zero width and a
                // collapsed grid. Only the DataGrid is toggled here, and the list box keeps its
                // visibility.
                filesColumn.Width = value ? new GridLength(2, GridUnitType.Star) : new GridLength(0);
                fileDataGrid.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool ShowToolbar
        {
            get { return toolbar.Visibility == Visibility.Visible; }
            set { toolbar.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>The media browser shows tree and files side by side with Desktop, My Videos, drives and bookmarks.</summary>
        public bool UseAsMediaBrowser { get; set; }

        public DataGrid FileDataGrid
        {
            get { return fileDataGrid; }
        }

        /// <summary>The control that shows the listed items.</summary>
        public Control CurrentFileView
        {
            // The list box is returned whenever it is visible; otherwise the DataGrid is returned,
            // even if it is collapsed.
            get { return fileListBoxControl.Visibility == Visibility.Visible ? (Control)fileListBoxControl : fileDataGrid; }
        }

        private FileBrowserViewModel ViewModel
        {
            get { return DataContext as FileBrowserViewModel; }
        }

        /// <summary>Starts editing the name of the selected file; the new name is handed on by FileNameChangeRequested.</summary>
        public void RequestFileRenaming()
        {
            if (SelectedFileViewModel == null)
                return;
            // The grid is editable only for this edit, and CellEditEnding sets it back to
            // read-only. Focus and CurrentCell are set before BeginEdit, which edits the current
            // cell: the selected file in the first column.
            fileDataGrid.IsReadOnly = false;
            fileDataGrid.Focus();
            fileDataGrid.CurrentCell = new DataGridCellInfo(SelectedFileViewModel, fileDataGrid.Columns[0]);
            fileDataGrid.BeginEdit();
        }

        private void FileBrowser_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old view model's bindings are removed before the new ones are added, so commands
            // stop reaching the previous view model.
            ViewModelBase oldViewModel = e.OldValue as ViewModelBase;
            if (oldViewModel != null)
            {
                foreach (CommandBinding binding in oldViewModel.CommandBindings)
                    CommandBindings.Remove(binding);
            }
            ViewModelBase newViewModel = e.NewValue as ViewModelBase;
            // A view model without bindings adds nothing. A DataContext that is not a
            // ViewModelBase only removes the old bindings.
            if (newViewModel != null && newViewModel.CommandBindings != null)
            {
                CommandBindings.AddRange(newViewModel.CommandBindings);
            }
        }

        private void treeView_GotFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
                ViewModel.SelectedBrowserArea = BrowserArea.WatchFolderArea;
        }

        private void files_GotFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
                ViewModel.SelectedBrowserArea = BrowserArea.FileArea;
        }

        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Selections that are not folders, including null when the selection is cleared, are
            // ignored and leave every selection property as it was.
            FileBrowserFolderViewModel folder = e.NewValue as FileBrowserFolderViewModel;
            if (folder == null)
                return;
            FileBrowserViewModel viewModel = ViewModel;
            if (viewModel != null)
            {
                // While the view model's selection is replaced, the area reads WatchFolderArea;
                // afterwards it holds its earlier value again. The file selection is cleared
                // because a new folder has been chosen.
                BrowserArea area = viewModel.SelectedBrowserArea;
                viewModel.SelectedBrowserArea = BrowserArea.WatchFolderArea;
                viewModel.SelectedFileViewModel = null;
                viewModel.SelectedTreeViewItems = new ArrayList { folder };
                viewModel.SelectedFolderViewModel = folder;
                viewModel.SelectedBrowserArea = area;
            }
            // The control's own properties follow: no file, this folder, and the folder's URL.
            SelectedFileViewModel = null;
            SelectedFolderViewModel = folder;
            SelectedUrl = folder.Url;
        }

        private void files_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The sender must be a DataGrid or a ListBox; any other sender fails the ListBox cast.
            IList selected = sender is DataGrid ? ((DataGrid)sender).SelectedItems : ((ListBox)sender).SelectedItems;
            // Only the first selected item sets the single selection, while the view model still
            // gets every selected item.
            TreeViewItemViewModel item = selected.OfType<TreeViewItemViewModel>().FirstOrDefault();
            FileBrowserViewModel viewModel = ViewModel;
            if (viewModel != null)
            {
                viewModel.SelectedTreeViewItems = new ArrayList(selected);
                // Example: if the first selected item is folder F, SelectedFileViewModel becomes
                // null and SelectedUrl becomes F.Url. With nothing selected, both file properties
                // become null and SelectedUrl keeps its old value.
                viewModel.SelectedFileViewModel = item as FileBrowserFileViewModel;
            }
            SelectedFileViewModel = item as FileBrowserFileViewModel;
            if (item != null)
            {
                SelectedUrl = item.Url;
            }
        }

        /// <summary>A double click on a folder opens it.</summary>
        private void files_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IcoCommands.OnDoubleClickCommand.CanExecute(null, this))
                IcoCommands.OnDoubleClickCommand.Execute(null, this);
        }

        private void files_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // While the button is up, the start point follows the mouse, so distance is measured
            // from the last position seen before the press.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                dragStart = e.GetPosition(this);
                return;
            }
            Vector moved = e.GetPosition(this) - dragStart;
            // Movement past the system minimum drag distance on either axis starts a drag. With a
            // minimum of 4, a move of (5, 0) qualifies and (3, 3) does not. The original source is
            // passed as the command parameter.
            if (Math.Abs(moved.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(moved.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                if (IcoCommands.OnMouseDragStartCommand.CanExecute(e.OriginalSource, (IInputElement)sender))
                    IcoCommands.OnMouseDragStartCommand.Execute(e.OriginalSource, (IInputElement)sender);
            }
        }

        private void renameTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            renameTextBox = (TextBox)sender;
            renameTextBox.Focus();
            // Selecting all the text lets typing replace the whole old name.
            renameTextBox.SelectAll();
        }

        private void fileDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Resetting IsReadOnly is deferred through the dispatcher until this handler and the
            // edit ending have run.
            Dispatcher.BeginInvoke(new Action(() => fileDataGrid.IsReadOnly = true));
            // The TextBox is taken and cleared before the checks, so a cancelled edit does not
            // leave it for the next one.
            TextBox textBox = renameTextBox;
            renameTextBox = null;
            FileBrowserFileViewModel file = e.Row.Item as FileBrowserFileViewModel;
            // Only a committed edit with a known TextBox and a file row raises the event. The text
            // is passed untrimmed, and the row's name is not changed here.
            if (e.EditAction == DataGridEditAction.Commit && textBox != null && file != null && FileNameChangeRequested != null)
            {
                FileNameChangeRequested(this, new FileNameChangeRequestedEventArgs(file, textBox.Text));
            }
        }
    }
}
