/*
 * Saves and restores the deployment browser's selected deployment, by name, and its search text in
 * the application settings.
 */
using System.Linq;
using Obratia.Ico.FileBrowsing;
using Obratia.Ico.FileBrowsing.ViewModel;
using Obratia.Ico.Properties;

namespace Obratia.Ico.UIState
{
    /// <summary>
    /// Persists the deployment browser's selected deployment and search text across sessions.
    /// </summary>
    public class DeploymentBrowserState : FileBrowserState
    {
        public DeploymentBrowserState(FileBrowser deploymentBrowser) : base(deploymentBrowser){}

        protected override void SaveSettings()
        {
            // With no view model or no selection, an empty name is saved.
            string currentDeploymentName = string.Empty;
            if (FileBrowserViewModel != null && FileBrowserViewModel.SelectedFileViewModel != null)
            {
                currentDeploymentName = FileBrowserViewModel.SelectedFileViewModel.Name;
            }
            Settings.Default.DeploymentBrowserSelectedDeployment = currentDeploymentName;

            if (null != FileBrowserViewModel)
            {
                Settings.Default.DeploymentBrowserSearchString = FileBrowserViewModel.SearchString;
            }
        }

        protected override void LoadSettings()
        {
            string selectedDeployment = Settings.Default.DeploymentBrowserSelectedDeployment;
            // The saved name is matched against the listed file items only, and the first item
            // with that name is taken; with no match the selection is left as it is.
            FileBrowserFileViewModel viewModel = FileBrowserViewModel.FileBrowserListedItems.OfType<FileBrowserFileViewModel>().
                                                 Where(viewModel1 => viewModel1.Name == selectedDeployment).FirstOrDefault();

            if (null != viewModel)
            {
                // The grid and the list box both get the item, so whichever view is showing has it
                // selected.
                Element.fileDataGrid.Focus();
                Element.fileDataGrid.SelectedItem = viewModel;
                Element.fileListBoxControl.SelectedItem = viewModel;
            }

            // The search text is restored even when no saved deployment was found.
            FileBrowserViewModel.SearchString = Settings.Default.DeploymentBrowserSearchString;
        }
    }
}
