using System.IO;
using System.Windows;
using Obratia.Ico.DataModel;
using Obratia.Ico.FileBrowsing.ViewModel;

namespace Obratia.Ico.FileBrowsing
{
    /// <summary>
    /// Save dialog over a library folder: the name is saved into the selected folder with the
    /// extension; in organize mode only the folder is browsed and managed.
    /// </summary>
    public partial class SaveDialog : Window
    {
        public enum DialogMode { save, organize }

        private readonly SaveDialogViewModel viewModel;
        private FileBrowserFolderViewModel rootFolder;

        public SaveDialog(DialogMode mode)
        {
            InitializeComponent();
            viewModel = new SaveDialogViewModel(this, saveFileBrowser);
            DataContext = viewModel;
            CommandBindings.Add(viewModel.OkCommand.Register(typeof(SaveDialogViewModel)));
            CommandBindings.Add(viewModel.CancelCommand.Register(typeof(SaveDialogViewModel)));
            if (mode == DialogMode.organize)
            {
                saveNameRow.Height = new GridLength(0);
                saveNameTextBox.Text = " ";
            }
            Owner = Application.Current != null ? Application.Current.MainWindow : null;
        }

        public string SaveName
        {
            get { return saveNameTextBox.Text.Trim(); }
            set { saveNameTextBox.Text = value; }
        }

        /// <summary>Extension without the dot, e.g. "epitask".</summary>
        public string Extension { get; set; }

        public bool OkSelected { get; set; }

        /// <summary>Shows the folder as the only top folder and selects it.</summary>
        public void SetRootFolder(FileBrowserFolderViewModel folder)
        {
            rootFolder = folder;
            viewModel.SourceFileBrowserViewModel.TopFolders.Clear();
            viewModel.SourceFileBrowserViewModel.AddTopFolder(folder);
            viewModel.SourceFileBrowserViewModel.SelectedFolderViewModel = folder;
            folder.IsExpanded = true;
            folder.IsSelected = true;
        }

        /// <summary>The file the name is saved to: in the selected folder (or the root), with the extension.</summary>
        public UrlModel SelectedUrl
        {
            get
            {
                FileBrowserFolderViewModel folder = saveFileBrowser.SelectedFolderViewModel ?? rootFolder;
                string fileName = SaveName;
                if (!string.IsNullOrEmpty(Extension) && !fileName.EndsWith("." + Extension))
                {
                    fileName += "." + Extension;
                }
                return new UrlModel { LocalPath = Path.Combine(folder.Url.LocalPath, fileName), FileType = UrlModel.FileTypes.File };
            }
        }
    }
}
