/*
 * Persists the workflow browser's selected folder name, selected workflow name and search string
 * in the application settings, and restores the selection and search string on load. Saving stores
 * an empty string when there is no view model or no selection. Loading matches the saved workflow
 * by name against the currently listed file items, so nothing is selected until the list contains
 * it.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obratia.Ico.FileBrowsing;
using Obratia.Ico.FileBrowsing.ViewModel;
using Obratia.Ico.Properties;

namespace Obratia.Ico.UIState
{
    public class WorkflowBrowserState : FileBrowserState
    {
        public WorkflowBrowserState(FileBrowser workflowBrowser) : base(workflowBrowser){}

        protected override void SaveSettings()
        {
            string currentFolderName = string.Empty;
            // An empty name is stored when nothing is selected, replacing any earlier value.
            if (FileBrowserViewModel != null && FileBrowserViewModel.SelectedFolderViewModel != null)
            {
                currentFolderName = FileBrowserViewModel.SelectedFolderViewModel.Name;
            }
            Settings.Default.WorkflowBrowserSelectedFolder = currentFolderName;

            string currentWorkflowName = string.Empty;
            if (FileBrowserViewModel != null && FileBrowserViewModel.SelectedFileViewModel != null)
            {
                currentWorkflowName = FileBrowserViewModel.SelectedFileViewModel.Name;
            }
            Settings.Default.WorkflowBrowserSelectedWorkflow= currentWorkflowName;

           // Without a view model the stored search string is kept as it was.
           if(null != FileBrowserViewModel)
           {
               Settings.Default.WorkflowBrowserSearchString = FileBrowserViewModel.SearchString;
           }
        }

        protected override void LoadSettings()
        {
            LoadSelectedFolder();
            LoadSelectedWorkflow();
            LoadSearchString();
        }

        private void LoadSelectedFolder()
        {
        }

        private void LoadSelectedWorkflow()
        {
            string selectedWorkflow = Obratia.Ico.Properties.Settings.Default.WorkflowBrowserSelectedWorkflow;
            // FileBrowserViewModel must be non-null here, as it is used without a check. Folder
            // items are skipped, and of several files with the same Name the first is chosen.
            FileBrowserFileViewModel viewModel = FileBrowserViewModel.FileBrowserListedItems.OfType<FileBrowserFileViewModel>().
                                                 Where(viewModel1 => viewModel1.Name == selectedWorkflow).FirstOrDefault();

            if(null != viewModel)
            {
                // Grid and list box receive the same item so both presentations agree; if no match
                // is found neither selection is touched.
                Element.fileDataGrid.Focus();
                Element.fileDataGrid.SelectedItem = viewModel;
                Element.fileListBoxControl.SelectedItem = viewModel;
            }
        }

        private void LoadSearchString()
        {
            FileBrowserViewModel.SearchString = Obratia.Ico.Properties.Settings.Default.WorkflowBrowserSearchString;
        }
    }
}
