/*
 * Persists the source file browser's selected folder name, selected file name and search string in
 * the application settings, and restores the selection and search string on load. Saving tolerates
 * a missing view model or missing selection by storing empty strings. Loading looks up the saved
 * file by name among the items listed at that time, so it only selects something once the browser
 * has listed its files.
 */
using System.Linq;
using Obratia.Ico.FileBrowsing;
using Obratia.Ico.FileBrowsing.ViewModel;
using Obratia.Ico.Properties;

namespace Obratia.Ico.UIState
{
    public class SourceBrowserState : FileBrowserState
    {
        public SourceBrowserState(FileBrowser sourceFileBrowser) : base(sourceFileBrowser){}

        protected override void SaveSettings()
        {
            string currentFolderName = string.Empty;
            // Missing view model or no selected folder stores an empty name rather than leaving
            // the previous setting in place.
            if (FileBrowserViewModel != null && FileBrowserViewModel.SelectedFolderViewModel != null)
            {
                currentFolderName = FileBrowserViewModel.SelectedFolderViewModel.Name;
            }
            Settings.Default.SourceBrowserSelectedFolder = currentFolderName;

            string currentSourceName = string.Empty;
            if (FileBrowserViewModel != null && FileBrowserViewModel.SelectedFileViewModel != null)
            {
                currentSourceName = FileBrowserViewModel.SelectedFileViewModel.Name;
            }
            Settings.Default.SourceBrowserSelectedSource= currentSourceName;

            // With no view model, the previously saved search string is left unchanged.
            if (null != FileBrowserViewModel)
            {
                Settings.Default.SourceBrowserSearchString = FileBrowserViewModel.SearchString;
            }
        }

        protected override void LoadSettings()
        {
            LoadSelectedFolder();
            LoadSelectedSource();
            LoadSearchString();
        }

        private void LoadSelectedFolder()
        {
        }

        private void LoadSelectedSource()
        {
            string selectedSource = Obratia.Ico.Properties.Settings.Default.SourceBrowserSelectedSource;
            // Unlike SaveSettings, this dereferences FileBrowserViewModel without a null check, so
            // it must be set before loading. Only file items are considered, and the first one
            // whose Name equals the saved name wins.
            FileBrowserFileViewModel viewModel = FileBrowserViewModel.FileBrowserListedItems.OfType<FileBrowserFileViewModel>().
                                                 Where(viewModel1 => viewModel1.Name == selectedSource).FirstOrDefault();

            if (null != viewModel)
            {
                // Both the data grid and the list box are given the same item so the two views
                // show the same selection; the grid takes focus first.
                Element.fileDataGrid.Focus();
                Element.fileDataGrid.SelectedItem = viewModel;
                Element.fileListBoxControl.SelectedItem = viewModel;
            }
        }

        private void LoadSearchString()
        {
            FileBrowserViewModel.SearchString = Obratia.Ico.Properties.Settings.Default.SourceBrowserSearchString;
        }
    }
}
