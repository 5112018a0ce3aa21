/*
 * Saves and restores the task library's selected tab along with the state of its four file
 * browsers (workflows, sources, encoders, deployments). The constructor creates one browser state
 * per browser and subscribes to each browser's loaded event. Load and Save apply the tab index and
 * then forward to the four child states in a fixed order. Each loaded handler unsubscribes itself
 * and then loads its child state again, so each browser gets one extra reload after its first
 * load.
 */
using System.Windows;
using System.Windows.Controls;
using Obratia.Outrun.Utilities.WpfUtilities;

namespace Obratia.Ico.UIState
{
    public class TaskLibraryState : UIState<Library.TaskLibrary>
    {
        public TaskLibraryState(Obratia.Ico.Library.TaskLibrary  taskLibrary) : base(taskLibrary)
        {
            workflowState = new WorkflowBrowserState(taskLibrary.workspaceFileBrowser);
            sourceState = new SourceBrowserState(taskLibrary.tasksFileBrowser);
            encoderState = new EncoderBrowserState(taskLibrary.encodingsFileBrowser);
            deploymentState = new DeploymentBrowserState(taskLibrary.destinationsFileBrowser);
            //These FileBrowserState instances have some addition state loaded after the BrowserLoaded event is raised, so we need to get notified.
            taskLibrary.WorkflowBrowserLoaded += OnWorkspaceBrowserLoaded;
            taskLibrary.SourceBrowserLoaded += OnSourceBrowserLoaded;
            taskLibrary.EncoderBrowserLoaded += OnEncoderBrowserLoaded;
            taskLibrary.DeploymentBrowserLoaded += OnDeploymentBrowserLoaded;
        }

        public override void Load()
        {
            // The tab index is restored before the child states load, so the selected tab is in
            // place when the browsers restore their selections.
            Element.LibraryTabControl.SelectedIndex = Properties.Settings.Default.TaskLibrarySelectedTabIndex;
            workflowState.Load();
            sourceState.Load();
            encoderState.Load();
            deploymentState.Load();
        }

        public override void Save()
        {
            Properties.Settings.Default.TaskLibrarySelectedTabIndex = Element.LibraryTabControl.SelectedIndex;
            workflowState.Save();
            sourceState.Save();
            encoderState.Save();
            deploymentState.Save();
        }

        private void OnWorkspaceBrowserLoaded(object sender, System.EventArgs e)
        {
            // Unsubscribing before loading keeps a later raise of the same event from reloading
            // the state and overwriting the user's choices.
            Element.WorkflowBrowserLoaded -= OnWorkspaceBrowserLoaded;
            workflowState.Load();
        }

        private void OnSourceBrowserLoaded(object sender, System.EventArgs e)
        {
            Element.SourceBrowserLoaded -= OnSourceBrowserLoaded;
            sourceState.Load();
        }

        private void OnEncoderBrowserLoaded(object sender, System.EventArgs e)
        {
            Element.EncoderBrowserLoaded -= OnEncoderBrowserLoaded;
            encoderState.Load();
        }

        private void OnDeploymentBrowserLoaded(object sender, System.EventArgs e)
        {
            Element.DeploymentBrowserLoaded -= OnDeploymentBrowserLoaded;
            deploymentState.Load();
        }

        /// <summary>
        /// One state object per browser, created once in the constructor and reused for every Load
        /// and Save.
        /// </summary>
        private readonly WorkflowBrowserState workflowState;
        private readonly SourceBrowserState sourceState;
        private readonly EncoderBrowserState encoderState;
        private readonly DeploymentBrowserState deploymentState;

    }
}
