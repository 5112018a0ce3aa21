/*
 * Backs an inspector panel for a bookmark folder, with Name and Url reading and writing through to
 * the wrapped FileBrowserFolderModel and raising change notifications. The nested BrowseUrlCommand
 * opens a modal UrlPicker dialog. Only when that dialog closes with OK does it copy the picked URL
 * and bookmark name back and call ResetLoadedStatus on the folder model. The Edit and Cancel
 * routed commands bound in the constructor turn IsEditable on and off, and Edit is allowed only
 * while the folder is editable.
 */
using System;
using System.Windows.Input;
using System.Windows;
using Obratia.Ico.DataModel;
using Obratia.Ico.Inspector;

namespace Obratia.Ico.FileBrowsing.ViewModel
{
    public class BookmarkInspectorViewModel : InspectorViewModelBase
    {
        public class BrowseUrlCommand : CommandModelBase
        {
            public BrowseUrlCommand(BookmarkInspectorViewModel bookmarkInspectorViewModel)
                : base(bookmarkInspectorViewModel) { }

            /// <summary>
            /// ShowDialog blocks until the picker closes. The URL is written into the existing
            /// UrlModel's Url rather than through this view model's Url setter, so no "Url"
            /// notification is raised here, while Name goes through its setter and can notify.
            /// </summary>
            public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
            {
                UrlPicker picker = new UrlPicker(((BookmarkInspectorViewModel)this._viewModel).Url, ((BookmarkInspectorViewModel)this._viewModel).Name);
                picker.ShowDialog();
                if (picker.OkSelected)
                {
                    ((BookmarkInspectorViewModel)this._viewModel).Url.Url = picker.SelectedUrl.Url;
                    ((BookmarkInspectorViewModel)this._viewModel).Name = picker.BookmarkName;
                    ((BookmarkInspectorViewModel)this._viewModel).fileBrowserFolderModel.ResetLoadedStatus();
                }
            }

            /// <summary>
            /// Always enabled; Handled stays false so the query can keep routing.
            /// </summary>
            public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
            {
                e.CanExecute = true;
                e.Handled = false;
            }

            // Do Action, create a UI for UrlPicker to edit the existing bookmark entry
        }

        private BrowseUrlCommand browseUrlCommand;       // The differences between a command and this are subtle
        /// <summary>
        /// The wrapped folder; Name and Url are stored on it, not in this view model.
        /// </summary>
        private FileBrowserFolderModel fileBrowserFolderModel;
        private TreeViewItemGraphics graphics;
        private bool isEditable;

        public CommandModelBase BrowseUrlCommandModel 
        { 
            get
            {
                return browseUrlCommand;
            }
        }
        public FileBrowserFolderModel FileBrowserFolderModel 
        { 
            get 
            { 
                return fileBrowserFolderModel;
            }
        }

        public TreeViewItemGraphics Graphics
        {
            get
            {
                return graphics;
            }
            set
            {
                if (graphics != value)
                {
                    graphics = value;
                    this.SendPropertyChanged("Graphics");
                }
            }
        }

        public bool IsEditable
        {
            get
            {
                return isEditable;
            }
            set
            {
                if (isEditable != value)
                {
                    isEditable = value;
                    this.SendPropertyChanged("IsEditable");
                }
            }
        }

        private bool isEnabled;

        /// <summary>
        /// IsEnabled is read from the folder once, here, whereas the Edit command checks the
        /// folder's IsEditable afresh on every query.
        /// </summary>
        public BookmarkInspectorViewModel(FileBrowserFolderViewModel fileBrowserFolderViewModel)
        {

            this.isEnabled = fileBrowserFolderViewModel.Folder.IsEditable;
            this.fileBrowserFolderModel = fileBrowserFolderViewModel.Folder;
            this.graphics = fileBrowserFolderViewModel.Graphics;
            this.browseUrlCommand = new BrowseUrlCommand(this);

            CommandBinding editBookmarkCommand = new CommandBinding(IcoCommands.EditBookmark, OnEditBookmark, OnCanExecuteEditBookmark);
            CommandBindings.Add(editBookmarkCommand);

            CommandBinding editBookmarkOkCommand = new CommandBinding(IcoCommands.EditBookmarkOk, OnEditBookmarkOk, OnCanExecuteEditBookmarkOk);
            CommandBindings.Add(editBookmarkOkCommand);

            CommandBinding editBookmarkCancelCommand = new CommandBinding(IcoCommands.EditBookmarkCancel, OnEditBookmarkCancel, OnCanExecuteEditBookmarkCancel);
            CommandBindings.Add(editBookmarkCancelCommand);
        }

        private void OnCanExecuteEditBookmark(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.fileBrowserFolderModel.IsEditable;
            // Setting Handled to true stops the query from routing further once this view model
            // has answered.
            e.Handled = true;
        }

        private void OnCanExecuteEditBookmarkCancel(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void OnCanExecuteEditBookmarkOk(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Edit sets IsEditable and Cancel clears it; the setter raises a notification only on an
        /// actual change.
        /// </summary>
        private void OnEditBookmark(object sender, ExecutedRoutedEventArgs e)
        {
            IsEditable = true;
        }

        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }
            private set
            {
                if (this.isEnabled != value)
                {
                    this.isEnabled = value;
                    this.SendPropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// Passes through to the folder's FolderName; the equality check keeps repeated writes of
        /// the same name from raising notifications.
        /// </summary>
        public string Name
        {
            get
            {
                return this.fileBrowserFolderModel.FolderName;
            }
            set
            {
                if (this.fileBrowserFolderModel.FolderName != value)
                {
                    this.fileBrowserFolderModel.FolderName = value;
                    this.SendPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Passes through to the folder's Url and notifies only when the stored value differs.
        /// </summary>
        public UrlModel Url
        {
            get
            {
                return this.fileBrowserFolderModel.Url;
            }
            set
            {
                if (this.fileBrowserFolderModel.Url != value)
                {
                    this.fileBrowserFolderModel.Url = value;
                    this.SendPropertyChanged("Url");
                }
            }
        }

        private void OnEditBookmarkCancel(object sender, ExecutedRoutedEventArgs e)
        {
            IsEditable = false;
        }

        private void OnEditBookmarkOk(object sender, ExecutedRoutedEventArgs e)
        {
        }
    }
}
