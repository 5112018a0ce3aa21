/*
 * Builds and holds the view models behind the library's file trees. These are a media source
 * browser restored from saved state, plus sources, encodings, destinations and workspace browsers
 * that each pair a system template folder beside the executable with a per-user folder from
 * FileManager. The constructor creates the browsers, InitBrowsers fills them, and only then is the
 * add-bookmark command built on the loaded source browser. SerializeMediaBrowser saves the source
 * browser with BinaryFormatter into two files, and LoadMediaBrowserFolders reads them back and
 * merges saved entries into freshly built system folders. A drag-start command binding hands the
 * selected source folder's URL to WPF drag-and-drop as a move.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Obratia.Ico.DataModel;
using Obratia.Ico.FileBrowsing;
using Obratia.Ico.FileBrowsing.ViewModel;

namespace Obratia.Ico.Library
{
    /// <summary>
    /// Holds six FileBrowserViewModel instances for binding. Three properties have private setters
    /// that raise PropertyChanged on replacement. The other three have public setters that raise
    /// nothing, so a view bound to them would not see a swap. The static helpers reach the live
    /// source browser through MainApplicationWindow.libraryWindow rather than through an instance
    /// field.
    /// </summary>
    public class LibraryViewModel : ViewModelBase
    {
        /// <summary>
        /// Built once in the constructor and exposed through AddBookmarkCommandModel; it adds
        /// bookmarks to the source browser it was given.
        /// </summary>
        AddBookmarkCommand addBookmarkCommand;
        FileBrowserViewModel destinationsFileBrowserViewModel;
        FileBrowserViewModel encodingsFileBrowserViewModel;
        FileBrowserViewModel sourceFileBrowserViewModel;
        FileBrowserViewModel sourcesFileBrowserViewModel;
        /// <summary>
        /// Created in the constructor but given no top folders by InitBrowsers, so it starts empty.
        /// </summary>
        FileBrowserViewModel taskFileBrowserViewModel;
        FileBrowserViewModel workspaceFileBrowserViewModel;

        public LibraryViewModel(FileBrowser browser)
        {
            sourceFileBrowserViewModel = new FileBrowserViewModel( new ObservableCollection<FileBrowserFolderModel>(), false, true);
            workspaceFileBrowserViewModel = new FileBrowserViewModel(new ObservableCollection<FileBrowserFolderModel>(), true, false);
            taskFileBrowserViewModel      = new FileBrowserViewModel(new ObservableCollection<FileBrowserFolderModel>(), true, false);
            sourcesFileBrowserViewModel      = new FileBrowserViewModel(new ObservableCollection<FileBrowserFolderModel>(), true, false);
            destinationsFileBrowserViewModel = new FileBrowserViewModel(new ObservableCollection<FileBrowserFolderModel>(), true, false);
            encodingsFileBrowserViewModel    = new FileBrowserViewModel(new ObservableCollection<FileBrowserFolderModel>(), true, false);
            // InitBrowsers must run before the command is built: it assigns a new, loaded source
            // browser to sourceFileBrowserViewModel, and the command captures whatever that field
            // holds at this point.
            InitBrowsers();
            addBookmarkCommand = new AddBookmarkCommand(browser, sourceFileBrowserViewModel);

            // One binding routes OnMouseDragStartCommand to the drag handlers below; it is
            // registered at class level for FileBrowserViewModel and also added to this view
            // model's own CommandBindings.
            CommandBinding cb = new CommandBinding(IcoCommands.OnMouseDragStartCommand, DragStartOnExecute, DragStartOnQueryEnabled);
            CommandManager.RegisterClassCommandBinding( typeof(FileBrowserViewModel), cb);

            CommandBindings.Add(cb);
        }

        /// <summary>
        /// Returns the command as its base type so a view can bind to it without knowing the nested
        /// class.
        /// </summary>
        public CommandModelBase AddBookmarkCommandModel
        {
            get { return addBookmarkCommand; }
        }

        /// <summary>
        /// Unlike SourceFileBrowserViewModel, this setter raises no change notification, so
        /// replacing the instance after a view has bound to it leaves the view on the old one.
        /// </summary>
        public FileBrowserViewModel DestinationsFileBrowserViewModel
        {
            get { return destinationsFileBrowserViewModel; }
            set { destinationsFileBrowserViewModel = value; }
        }

        /// <summary>
        /// Setter raises no change notification; see DestinationsFileBrowserViewModel.
        /// </summary>
        public FileBrowserViewModel EncodingsFileBrowserViewModel
        {
            get { return encodingsFileBrowserViewModel; }
            set { encodingsFileBrowserViewModel = value; }
        }

        /// <summary>
        /// The setter is private and raises PropertyChanged only when a different instance is
        /// assigned; assigning the same reference does nothing.
        /// </summary>
        public FileBrowserViewModel SourceFileBrowserViewModel
        {
            get { return sourceFileBrowserViewModel; }
            private set
            {
                if (sourceFileBrowserViewModel != value)
                {
                    sourceFileBrowserViewModel = value;
                    SendPropertyChanged("SourceFileBrowserViewModel");
                }
            }
        }

        /// <summary>
        /// Setter raises no change notification, like the destinations and encodings properties.
        /// </summary>
        public FileBrowserViewModel SourcesFileBrowserViewModel
        {
            get { return sourcesFileBrowserViewModel; }
            set { sourcesFileBrowserViewModel = value; }
        }

        /// <summary>
        /// Private setter that notifies only on a real change of instance.
        /// </summary>
        public FileBrowserViewModel TaskFileBrowserViewModel
        {
            get { return taskFileBrowserViewModel; }
            private set
            {
                if (taskFileBrowserViewModel != value)
                {
                    taskFileBrowserViewModel = value;
                    SendPropertyChanged("TaskFileBrowserViewModel");
                }
            }
        }

        /// <summary>
        /// Private setter that notifies only on a real change of instance; the workspace browser
        /// shows the workflow folders.
        /// </summary>
        public FileBrowserViewModel WorkspaceFileBrowserViewModel
        {
            get { return workspaceFileBrowserViewModel; }
            private set
            {
                if (workspaceFileBrowserViewModel != value)
                {
                    workspaceFileBrowserViewModel = value;
                    SendPropertyChanged("WorkspaceFileBrowserViewModel");
                }
            }
        }

        /// <summary>
        /// Adds a URL bookmark as a top folder of the source browser. The view model passed to the
        /// base constructor is read back through _viewModel and cast to FileBrowserViewModel. After
        /// adding, it saves the whole browser and rebuilds the tree from the saved files.
        /// </summary>
        public class AddBookmarkCommand : CommandModelBase
        {
            /// <summary>
            /// Window whose treeView is searched for the new bookmark's item so keyboard focus can
            /// be moved to it.
            /// </summary>
            private FileBrowser browser;

            public AddBookmarkCommand(FileBrowser browser, FileBrowserViewModel sourceFileBrowserViewModel) : base(sourceFileBrowserViewModel)
            {
                this.browser = browser;
            }

            public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
            {
                // The bookmark starts with an empty UrlModel and the name "New bookmark", and that
                // name is kept if the picker returns an empty name.
                FileBrowserFolderViewModel bookmarkVM = LibraryWindow.CreateBookmarkViewModel(new UrlModel(), "New bookmark");
                bookmarkVM.IsSelected = true;
                UrlPicker UrlPicker = new UrlPicker(bookmarkVM.Url);
                // ShowDialog blocks until the picker closes; nothing is added unless OkSelected is
                // set.
                UrlPicker.ShowDialog();
                if (UrlPicker.OkSelected)
                {
                    bookmarkVM.Url.Url = UrlPicker.SelectedUrl.Url;
                    // Only a non-empty name from the dialog renames the folder; null or "" keeps
                    // the placeholder.
                    if (!String.IsNullOrEmpty(UrlPicker.BookmarkName))
                    {
                        bookmarkVM.Folder.FolderName = UrlPicker.BookmarkName;
                    }
                    bookmarkVM.Folder.ResetLoadedStatus();
                    ((FileBrowserViewModel)_viewModel).AddTopFolder(bookmarkVM);
                    // The bookmark is added, then the whole browser is written to disk, then the
                    // tree is cleared and rebuilt from those files. This keeps the saved state and
                    // the displayed tree in step. SerializeMediaBrowser swallows its own errors,
                    // so the reload then reads whatever the state files hold.
                    SerializeMediaBrowser();
                    ((FileBrowserViewModel)_viewModel).TopFolders.Clear();
                    LoadMediaBrowserFolders((FileBrowserViewModel)_viewModel);
                    // Looks up the tree item generated for the bookmark view model; the 'as' cast
                    // yields null when no TreeViewItem container is found for it.
                    Keyboard.Focus(browser.treeView.ItemContainerGenerator.ContainerFromItem(bookmarkVM) as TreeViewItem);
                }
            }

            public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
            {
                // Always enabled; Handled stays false so the CanExecute query keeps routing to
                // other handlers.
                e.CanExecute = true;
                e.Handled = false;
            }
        }

        /// <summary>
        /// Starts a move drag of the source browser's selected folder. This happens only when the
        /// command parameter sits inside a TreeViewItem. A parameter outside a tree item, no
        /// selected folder, or a folder without a URL starts nothing.
        /// </summary>
        public void DragStartOnExecute(Object sender, ExecutedRoutedEventArgs e)
        {
            if (HelperMethods.FindAnchestor<TreeViewItem>(e.Parameter as DependencyObject) != null)
            {
                FileBrowserFolderViewModel fbvm = sourceFileBrowserViewModel.SelectedFolderViewModel;

                if (fbvm == null || fbvm.Url == null) return;

                // Sets FileType to Directory on the selected folder's Url before it is packed into
                // the drag data.
                fbvm.Url.FileType = (UrlModel.FileTypes.Directory);
                // The drag data is a FileBrowserItemCollection created with this view model and
                // holding the selected URL, so drop targets receive this collection.
                FileBrowserItemCollection fbic = new FileBrowserItemCollection(this);
                if (fbvm != null) fbic.Items.Add(fbvm.Url);
                if (fbic.Items.Count > 0)
                {
                    // DoDragDrop blocks until the drop completes or is cancelled; Move is the only
                    // effect offered.
                    DragDrop.DoDragDrop(sender as UIElement, fbic, DragDropEffects.Move);
                    return;
                }
                if (fbvm != null) DragDrop.DoDragDrop(sender as UIElement, fbvm, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Always enabled; Handled is true so the query stops here, unlike the bookmark command's
        /// query, which lets it keep routing.
        /// </summary>
        public void DragStartOnQueryEnabled(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Icon set for deployment folders. The category PNG is used for the folder and its child
        /// folders, and the vector upload glyph for leaves and the current item's vector slot. All
        /// three IconPaths arguments name the same file.
        /// </summary>
        public static TreeViewItemGraphics CreateSystemDestinationsGraphics()
        {
            TreeViewItemGraphics graphics = new TreeViewItemGraphics();
            graphics.CurrentFormat = TreeViewItemGraphics.Format.Raster;
            graphics.ChildrensFormat = TreeViewItemGraphics.Format.Raster;
            graphics.LeafFormat = TreeViewItemGraphics.Format.Vector;
            graphics.CurrentRasterGraphics = new IconPaths("../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png");
            graphics.ChildrensRasterGraphics = new IconPaths("../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png");
            graphics.LeafVectorGraphics = GetIcon("ICON_glossyUpload");
            graphics.CurrentVectorGraphics = GetIcon("ICON_glossyUpload");
            return graphics;
        }

        /// <summary>
        /// Builds the "System Deployments" top folder over the deployment templates shipped beside
        /// the executable. For example, an assembly in C:\App gives
        /// C:\App\resources\templates\tasks\deployments. File extensions are hidden, and Add as
        /// Source and Save as Tree Item menu items are shown.
        /// </summary>
        public FileBrowserFolderViewModel CreateSystemDestinationsFolder()
        {
            // GetDirectoryName drops the assembly file name; a separator is appended before the
            // fixed relative folder.
            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar
                + "resources\\templates\\tasks\\deployments";
            UrlModel url = new UrlModel();
            url.LocalPath = directory;
            TreeViewItemGraphics graphics = CreateSystemDestinationsGraphics();
            FileBrowserFolderModel model = new FileBrowserFolderModel("System Deployments", url, false);
            FileBrowserFolderViewModel folder = new FileBrowserFolderViewModel(model, null, graphics)
            {
                ShowExtensions = false, MenuItemAddAsSourceVisibility = System.Windows.Visibility.Visible,
                MenuItemSaveAsTreeViewItemVisibility = System.Windows.Visibility.Visible
            };
            return folder;
        }

        /// <summary>
        /// Same layout as the deployments icon set, but with the encoder glyph for leaves and the
        /// current item's vector slot.
        /// </summary>
        public static TreeViewItemGraphics CreateSystemEncodersGraphics()
        {
            TreeViewItemGraphics graphics = new TreeViewItemGraphics();
            graphics.CurrentFormat = TreeViewItemGraphics.Format.Raster;
            graphics.ChildrensFormat = TreeViewItemGraphics.Format.Raster;
            graphics.LeafFormat = TreeViewItemGraphics.Format.Vector;
            graphics.CurrentRasterGraphics = new IconPaths("../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png");
            graphics.ChildrensRasterGraphics = new IconPaths("../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png");
            graphics.LeafVectorGraphics = GetIcon("ICON_glossyEncoder");
            graphics.CurrentVectorGraphics = GetIcon("ICON_glossyEncoder");
            return graphics;
        }

        /// <summary>
        /// Built like CreateSystemDestinationsFolder over resources\templates\tasks\encodings, and
        /// additionally shows the Open in Preview menu item.
        /// </summary>
        public FileBrowserFolderViewModel CreateSystemEncodersFolder()
        {
            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar
                + "resources\\templates\\tasks\\encodings";
            UrlModel url = new UrlModel();
            url.LocalPath = directory;
            TreeViewItemGraphics graphics = CreateSystemEncodersGraphics();
            FileBrowserFolderModel model = new FileBrowserFolderModel("System Encoders", url, false);
            FileBrowserFolderViewModel folder = new FileBrowserFolderViewModel(model, null, graphics)
            {
                ShowExtensions = false, MenuItemAddAsSourceVisibility = System.Windows.Visibility.Visible,
                MenuItemOpenInPreviewVisibility = System.Windows.Visibility.Visible,
                MenuItemSaveAsTreeViewItemVisibility = System.Windows.Visibility.Visible
            };
            return folder;
        }

        /// <summary>
        /// Same layout as the other system icon sets, with the document glyph for leaves and the
        /// current item's vector slot.
        /// </summary>
        public static TreeViewItemGraphics CreateSystemSourcesGraphics()
        {
            TreeViewItemGraphics graphics = new TreeViewItemGraphics();
            graphics.CurrentFormat = TreeViewItemGraphics.Format.Raster;
            graphics.ChildrensFormat = TreeViewItemGraphics.Format.Raster;
            graphics.LeafFormat = TreeViewItemGraphics.Format.Vector;
            graphics.CurrentRasterGraphics = new IconPaths("../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png");
            graphics.ChildrensRasterGraphics = new IconPaths("../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png");
            graphics.LeafVectorGraphics = GetIcon("ICON_glossyDocument");
            graphics.CurrentVectorGraphics = GetIcon("ICON_glossyDocument");
            return graphics;
        }

        /// <summary>
        /// Built like CreateSystemDestinationsFolder over resources\templates\tasks\sources, named
        /// "System Sources".
        /// </summary>
        public FileBrowserFolderViewModel CreateSystemSourcesFolder()
        {
            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar
                + "resources\\templates\\tasks\\sources";
            UrlModel url = new UrlModel();
            url.LocalPath = directory;
            TreeViewItemGraphics graphics = CreateSystemSourcesGraphics();
            FileBrowserFolderModel model = new FileBrowserFolderModel("System Sources", url, false);
            FileBrowserFolderViewModel folder = new FileBrowserFolderViewModel(model, null, graphics)
            {
                ShowExtensions = false, MenuItemAddAsSourceVisibility = System.Windows.Visibility.Visible,
                MenuItemSaveAsTreeViewItemVisibility = System.Windows.Visibility.Visible
            };
            return folder;
        }

        /// <summary>
        /// Unlike the other factories, leaves are raster too, using WorkflowIcon.png, so no vector
        /// template is loaded.
        /// </summary>
        public static TreeViewItemGraphics CreateSystemWorkflowsGraphics()
        {
            TreeViewItemGraphics graphics = new TreeViewItemGraphics();
            graphics.CurrentFormat = TreeViewItemGraphics.Format.Raster;
            graphics.ChildrensFormat = TreeViewItemGraphics.Format.Raster;
            graphics.LeafFormat = TreeViewItemGraphics.Format.Raster;
            graphics.CurrentRasterGraphics = new IconPaths("../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png");
            graphics.ChildrensRasterGraphics = new IconPaths("../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png");
            graphics.LeafRasterGraphics = new IconPaths("../Library/Images/WorkflowIcon.png", "../Library/Images/WorkflowIcon.png", "../Library/Images/WorkflowIcon.png");
            return graphics;
        }

        /// <summary>
        /// Uses resources\templates\workflows, directly under templates rather than under the tasks
        /// folder the other system factories use.
        /// </summary>
        public FileBrowserFolderViewModel CreateSystemWorkflowsFolder()
        {
            TreeViewItemGraphics graphics = CreateSystemWorkflowsGraphics();
            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar
                + "resources\\templates\\workflows";
            UrlModel url = new UrlModel();
            url.LocalPath = directory;
            FileBrowserFolderModel model = new FileBrowserFolderModel("System Workflows", url, false);
            FileBrowserFolderViewModel folder = new FileBrowserFolderViewModel(model, null, graphics)
            {
                ShowExtensions = false, MenuItemAddAsSourceVisibility = System.Windows.Visibility.Visible,
                MenuItemSaveAsTreeViewItemVisibility = System.Windows.Visibility.Visible
            };
            return folder;
        }

        /// <summary>
        /// Wraps FileManager's user destinations folder model instead of a path beside the
        /// executable, and also shows the Organize menu item. The graphics are built inline, and
        /// CurrentVectorGraphics is not set, unlike the system icon set.
        /// </summary>
        public FileBrowserFolderViewModel CreateUserDestinationsFolder()
        {
            TreeViewItemGraphics graphics = new TreeViewItemGraphics();
            graphics.CurrentFormat       = TreeViewItemGraphics.Format.Raster;
            graphics.ChildrensFormat     = TreeViewItemGraphics.Format.Raster;
            graphics.LeafFormat          = TreeViewItemGraphics.Format.Vector;
            graphics.CurrentRasterGraphics = new IconPaths("../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png");
			graphics.ChildrensRasterGraphics = new IconPaths("../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png");
            graphics.LeafVectorGraphics = GetIcon("ICON_glossyUpload");
            // The nested "Folder = { ... }" initializer has no 'new', so it sets
            // IsChildrenSystemDeleteEnabled on the object Folder already returns instead of
            // replacing it.
            FileBrowserFolderViewModel folder = new FileBrowserFolderViewModel(FileManager.Instance[FileManager.Folders.userDestinationsTaskFolder], null, graphics)
            {
                Folder =
                {
                    IsChildrenSystemDeleteEnabled = true
                },
                ShowExtensions = false, MenuItemAddAsSourceVisibility = System.Windows.Visibility.Visible,
                MenuItemOrganizeVisibility = System.Windows.Visibility.Visible,
                MenuItemSaveAsTreeViewItemVisibility = System.Windows.Visibility.Visible
            };
            return folder;
        }

        /// <summary>
        /// Same shape as CreateUserDestinationsFolder over the user encodings folder model, with
        /// the encoder glyph and the Open in Preview menu item added.
        /// </summary>
        public  FileBrowserFolderViewModel CreateUserEncodersFolder()
        {
            TreeViewItemGraphics graphics = new TreeViewItemGraphics();
            graphics.CurrentFormat       = TreeViewItemGraphics.Format.Raster;
            graphics.ChildrensFormat     = TreeViewItemGraphics.Format.Raster;
            graphics.LeafFormat          = TreeViewItemGraphics.Format.Vector;
            graphics.CurrentRasterGraphics = new IconPaths("../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png");
			graphics.ChildrensRasterGraphics = new IconPaths("../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png");
            graphics.LeafVectorGraphics = GetIcon("ICON_glossyEncoder");
            FileBrowserFolderViewModel folder = new FileBrowserFolderViewModel(FileManager.Instance[FileManager.Folders.userEncodingsTaskFolder], null, graphics)
            {
                Folder =
                {
                    IsChildrenSystemDeleteEnabled = true
                },
                ShowExtensions = false,
                MenuItemAddAsSourceVisibility = System.Windows.Visibility.Visible,
                MenuItemOrganizeVisibility = System.Windows.Visibility.Visible,
                MenuItemOpenInPreviewVisibility = System.Windows.Visibility.Visible,
                MenuItemSaveAsTreeViewItemVisibility = System.Windows.Visibility.Visible
            };
            return folder;
        }

        /// <summary>
        /// Same shape as CreateUserDestinationsFolder over the user sources folder model, with the
        /// document glyph for leaves.
        /// </summary>
        public FileBrowserFolderViewModel CreateUserSourcesFolder()
        {
            TreeViewItemGraphics graphics = new TreeViewItemGraphics();
            graphics.CurrentFormat = TreeViewItemGraphics.Format.Raster;
            graphics.ChildrensFormat = TreeViewItemGraphics.Format.Raster;
            graphics.LeafFormat = TreeViewItemGraphics.Format.Vector;
            graphics.CurrentRasterGraphics = new IconPaths("../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png");
            graphics.ChildrensRasterGraphics = new IconPaths("../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png");
            graphics.LeafVectorGraphics = GetIcon("ICON_glossyDocument");
            FileBrowserFolderViewModel folder = new FileBrowserFolderViewModel(FileManager.Instance[FileManager.Folders.userSourcesTaskFolder], null, graphics)
            {
                Folder =
                {
                    IsChildrenSystemDeleteEnabled = true
                },
                ShowExtensions = false,
                MenuItemAddAsSourceVisibility = System.Windows.Visibility.Visible,
                MenuItemOrganizeVisibility = System.Windows.Visibility.Visible,
                MenuItemSaveAsTreeViewItemVisibility = System.Windows.Visibility.Visible
            };
            return folder;
        }

        /// <summary>
        /// Returns a view model over FileManager's user workspace folder model with raster workflow
        /// icons. It shows Add as Source and Organize, but not Save as Tree Item, unlike the system
        /// workflows folder.
        /// </summary>
        public FileBrowserFolderViewModel CreateUserWorkflowsFolder()
        {
            TreeViewItemGraphics graphics = new TreeViewItemGraphics();
            graphics.CurrentFormat = TreeViewItemGraphics.Format.Raster;
            graphics.ChildrensFormat = TreeViewItemGraphics.Format.Raster;
            graphics.LeafFormat = TreeViewItemGraphics.Format.Raster;
            graphics.CurrentRasterGraphics = new IconPaths("../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png");
            graphics.ChildrensRasterGraphics = new IconPaths("../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png", "../Library/Images/IBLibraryCategory16.png");
            graphics.LeafRasterGraphics = new IconPaths("../Library/Images/WorkflowIcon.png", "../Library/Images/WorkflowIcon.png", "../Library/Images/WorkflowIcon.png");

            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar
                + "resources\\templates\\workflows";
            UrlModel url = new UrlModel();
            url.LocalPath = directory;

            FileBrowserFolderModel model = FileManager.Instance[FileManager.Folders.userWorkspaceFolder];
            FileBrowserFolderViewModel folder = new FileBrowserFolderViewModel(model, null, graphics)
            {
                Folder =
                {
                    IsChildrenSystemDeleteEnabled = true
                },
                ShowExtensions = false,
                MenuItemAddAsSourceVisibility = System.Windows.Visibility.Visible,
                MenuItemOrganizeVisibility = System.Windows.Visibility.Visible
            };
            return folder;
        }

        /// <summary>
        /// Loads Icons.xaml into a new ResourceDictionary on every call, so nothing is cached
        /// between calls. It returns the entry for resourceKey as a ControlTemplate, or null when
        /// the key is missing or holds another type.
        /// </summary>
        public static ControlTemplate GetIcon(string resourceKey)
        {
            ResourceDictionary resources = new ResourceDictionary();
            resources.Source = new Uri("ResourceDictionaries/Icons.xaml", UriKind.RelativeOrAbsolute);
            return resources[resourceKey] as ControlTemplate;
        }

        /// <summary>
        /// Writes the source browser to two BinaryFormatter files. The whole FileBrowserViewModel
        /// goes to MediaBrowerStatePath. If a top folder's Name equals the Computer name resource,
        /// that folder's ChildrenFolders go to the same path with "1" appended, so state.dat
        /// becomes state.dat1. The library window must already exist, since the browser is read
        /// through it.
        /// </summary>
        public static void SerializeMediaBrowser()
        {
            Stream stream = null;
            try
            {
                // FileMode.Create overwrites an existing file; errors from opening or serializing
                // are swallowed, leaving the file as far as it got written.
                stream = File.Open(FileManager.Instance.MediaBrowerStatePath, FileMode.Create);
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(stream, MainApplicationWindow.libraryWindow.ViewModel.SourceFileBrowserViewModel);
            }
            catch
            {
            }
            finally
            {
                // Closing in finally releases the file even when serialization threw.
                if (stream != null) stream.Close();
            }
            FileBrowserFolderViewModel computer = null;
            // Linear search by display name where the first match wins; if none matches, any
            // earlier children file is left as it was.
            foreach (FileBrowserFolderViewModel fbvm in MainApplicationWindow.libraryWindow.ViewModel.SourceFileBrowserViewModel.TopFolders)
            {
                if (fbvm.Name == Properties.Resources.MediaBrowserComputerName)
                {
                    computer = fbvm;
                    break;
                }
            }
            if (computer != null)
            {
                try
                {
                    // If this open throws, stream still refers to the first, already closed
                    // stream, and closing it again in finally does nothing.
                    stream = File.Open(FileManager.Instance.MediaBrowerStatePath + "1", FileMode.Create);
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(stream, computer.ChildrenFolders);
                }
                catch
                {
                }
                finally
                {
                    if (stream != null) stream.Close();
                }
            }
        }

        /// <summary>
        /// Reads back both files written by SerializeMediaBrowser, one per out parameter; each
        /// output stays null when its file is missing or its contents cannot be deserialized or
        /// cast.
        /// </summary>
        public static void DeserializedMediaBrowser
            ( out FileBrowserViewModel fileBrowserViewModel
            , out List<TreeViewItemViewModel> computer
            )
        {
            // Set first because out parameters must be assigned on every path, and callers test
            // them for null.
            fileBrowserViewModel = null;
            computer = null;
            if (File.Exists(FileManager.Instance.MediaBrowerStatePath))
            {
                // File.Open sits outside the try, so an error opening an existing file reaches the
                // caller; only deserialization and cast failures are swallowed.
                Stream openFileStream = File.Open(FileManager.Instance.MediaBrowerStatePath, FileMode.Open);
                BinaryFormatter bf = new BinaryFormatter();
                try
                {
                    fileBrowserViewModel = (FileBrowserViewModel)bf.Deserialize(openFileStream);
                }
                catch
                {
                }
                finally
                {
                    openFileStream.Close();
                }
            }

            if (File.Exists(FileManager.Instance.MediaBrowerStatePath + "1"))
            {
                Stream openFileStream = File.Open(FileManager.Instance.MediaBrowerStatePath + "1", FileMode.Open);
                BinaryFormatter bf = new BinaryFormatter();
                try
                {
                    // The cast expects List<TreeViewItemViewModel>; content of another type throws
                    // inside the try and leaves computer null.
                    computer = (List<TreeViewItemViewModel>)bf.Deserialize(openFileStream);
                }
                catch
                {
                }
                finally
                {
                    openFileStream.Close();
                }
            }
        }

        /// <summary>
        /// Fills fbvm from saved state and freshly built system folders. It restores saved editable
        /// top folders, rebuilds the Computer folder and swaps in saved copies of its matching
        /// children. It then sorts the top folders by name and adds Computer, My Videos and Desktop
        /// after the sort.
        /// </summary>
        public static void LoadMediaBrowserFolders(FileBrowserViewModel fbvm)
        {
            // try to deserialize
            FileBrowserViewModel old_fbvm = null;
            List<TreeViewItemViewModel> computer = null;
            DeserializedMediaBrowser(out old_fbvm, out computer);

            // Saved top folders that are not editable are dropped here; the system folders are
            // created fresh below instead of restored.
            if (old_fbvm != null)
            {
                foreach (FileBrowserFolderViewModel fb in old_fbvm.TopFolders)
                {
                    if (fb.Folder.IsEditable)
                    {
                        fbvm.AddTopFolder(fb);
                    }
                }
            }

            // get computer
            FileBrowserFolderViewModel folder_computer = fbvm.CreateComputerFolder(true);

            // proccess it if old ones exist
            if (computer != null && folder_computer.ChildrenFolders != null)
            {
                // Changes are collected first and applied after the loop, since adding to or
                // removing from a collection while foreach enumerates it throws for the standard
                // collection types.
                List<FileBrowserFolderViewModel> toRemove = new List<FileBrowserFolderViewModel>();
                List<FileBrowserFolderViewModel> newFolders = new List<FileBrowserFolderViewModel>();

                foreach (FileBrowserFolderViewModel fb in folder_computer.ChildrenFolders)
                {
                    if (fb.Folder.IsEditable)
                    {
                        // The foreach casts each saved TreeViewItemViewModel to
                        // FileBrowserFolderViewModel, so an element of another type throws
                        // InvalidCastException here.
                        foreach (FileBrowserFolderViewModel fb_old in computer)
                        {
                            if (fb.Folder != null && fb.Folder.Url != null && fb_old.Folder != null && fb_old.Folder.Url != null)
                            {
                                String host1 = UrlModel.UrlHost(fb.Folder.Url.Url);
                                String path1 = UrlModel.UrlPath(fb.Folder.Url.Url);
                                String host2 = UrlModel.UrlHost(fb_old.Folder.Url.Url);
                                String path2 = UrlModel.UrlPath(fb_old.Folder.Url.Url);
                                // A fresh child and a saved one match when UrlHost and UrlPath
                                // both return equal strings; the saved copy then replaces the
                                // fresh one. If several saved entries match one fresh child, each
                                // is queued and all are added.
                                if (host1 == host2 && path1 == path2)
                                {
                                    toRemove.Add(fb);
                                    newFolders.Add(fb_old);
                                }
                            }
                        }
                    }
                }
                foreach (FileBrowserFolderViewModel fb in toRemove)
                {
                    folder_computer.ChildrenFolders.Remove(fb);
                }
                // Restored folders are appended, so they follow the unmatched fresh children in
                // the order they were matched.
                foreach (FileBrowserFolderViewModel fb in newFolders)
                {
                    folder_computer.ChildrenFolders.Add(fb);
                }
            }

            // Sorts the top folders ascending by Name, so "Zeta", "Alpha" becomes "Alpha", "Zeta".
            // The result is installed as a new ObservableCollection rather than reordering the
            // existing one.
            List<FileBrowserFolderViewModel> newTopFolders = fbvm.TopFolders.ToList();
            List<FileBrowserFolderViewModel> sortedObservableCollection = newTopFolders.OrderBy(o => o.Name).ToList();
            newTopFolders = sortedObservableCollection.ToList();
            fbvm.TopFolders = new ObservableCollection<FileBrowserFolderViewModel>(newTopFolders);
            // Computer, My Videos and Desktop are added after the sort, so they stay outside the
            // alphabetical order; their relative placement follows this call order.
            fbvm.AddTopFolderTop(folder_computer);
            fbvm.AddTopFolderTop(fbvm.GetWindowsMyVideosFolder(true));
            fbvm.AddTopFolderTop(fbvm.GetWindowsDesktopFolder(true));
        }

        /// <summary>
        /// Replaces the source browser with a new one loaded from the saved files. It then gives
        /// the sources, encodings, destinations and workspace browsers a system folder followed by
        /// a user folder. Each of those browsers is expanded and shows the Organize menu item.
        /// </summary>
        void InitBrowsers()
        {
            // Assigns the field directly, bypassing the property setter, so no PropertyChanged is
            // raised for this replacement.
            sourceFileBrowserViewModel = new FileBrowserViewModel(new ObservableCollection<FileBrowserFolderModel>(), false, true);
            LoadMediaBrowserFolders(sourceFileBrowserViewModel);

            // The same four steps repeat for each browser; the system folder is added before the
            // user folder, which fixes their order in the tree.
            sourcesFileBrowserViewModel.SortListedItemsFiltered = true;
            sourcesFileBrowserViewModel.AddTopFolder(CreateSystemSourcesFolder());
            sourcesFileBrowserViewModel.AddTopFolder(CreateUserSourcesFolder());
            sourcesFileBrowserViewModel.ExpandFoldersRecursively(1);
            sourcesFileBrowserViewModel.MenuItemOrganizeVisibility = System.Windows.Visibility.Visible;

            encodingsFileBrowserViewModel.SortListedItemsFiltered = true;
            encodingsFileBrowserViewModel.AddTopFolder(CreateSystemEncodersFolder());
            encodingsFileBrowserViewModel.AddTopFolder(CreateUserEncodersFolder());
            encodingsFileBrowserViewModel.ExpandFoldersRecursively(1);
            encodingsFileBrowserViewModel.MenuItemOrganizeVisibility = System.Windows.Visibility.Visible;

            destinationsFileBrowserViewModel.SortListedItemsFiltered = true;
            destinationsFileBrowserViewModel.AddTopFolder(CreateSystemDestinationsFolder());
            destinationsFileBrowserViewModel.AddTopFolder(CreateUserDestinationsFolder());
            destinationsFileBrowserViewModel.ExpandFoldersRecursively(1);
            destinationsFileBrowserViewModel.MenuItemOrganizeVisibility = System.Windows.Visibility.Visible;

            workspaceFileBrowserViewModel.SortListedItemsFiltered = true;
            // The workspace browser receives the workflow folders, not task folders like the other
            // three.
            workspaceFileBrowserViewModel.AddTopFolder(CreateSystemWorkflowsFolder());
            workspaceFileBrowserViewModel.AddTopFolder(CreateUserWorkflowsFolder());
            workspaceFileBrowserViewModel.ExpandFoldersRecursively(1);
            workspaceFileBrowserViewModel.MenuItemOrganizeVisibility = System.Windows.Visibility.Visible;
        }
    }
}
