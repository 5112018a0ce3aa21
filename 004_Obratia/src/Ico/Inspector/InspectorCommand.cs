/*
 * Provides the inspector's Save, Revert and Save As commands, which act on the shared state of the
 * InspectorManager singleton rather than on the view model passed to them. Save writes the edited
 * plugin configuration to the local path of the inspected file-browser item. Revert puts the view
 * model's stored copy back into the inspected item and queues a reload. Save As always opens a
 * save dialog for the current data object. Save and Revert are enabled only while
 * InspectorManager.UserHasEdited is set, and they clear that flag, which the manager's
 * option-change handler sets again on the next edit.
 */
using System.Windows.Input;
using Obratia.Ico.DataModel;
using Obratia.Ico.Library;
using Obratia.Ico.FileBrowsing.ViewModel;
using Obratia.Ico.Editor;

namespace Obratia.Ico.Inspector
{
    /// <summary>
    /// Shared base for the inspector commands; it only passes the view model on to
    /// CommandModelBase.
    /// </summary>
    public abstract class InspectorCommand : CommandModelBase
    {
        public InspectorCommand(ViewModelBase viewModel)
            : base(viewModel)
        {
        }

    }



    #region EditCommands -> Save, Revert, Save As...
    public class InspectorCommandSave : InspectorCommand
    {
        public InspectorCommandSave(ViewModelBase viewModel)
            : base(viewModel)
        {
        }

        /// <summary>
        /// Saves only when the current item is a file-browser item holding a PluginConfigurationModel;
        /// after saving, the copy is refreshed so a later revert returns to the saved state.
        /// </summary>
        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Only a file-browser item has a path to save to; when a workflow editor is inspected,
            // nothing is written and the edited flag stays set.
            if (InspectorManager.Instance.UserHasEdited == true && InspectorManager.Instance.CurrentInspectable is FileBrowserFileViewModel)
            {
                LibraryManager.Instance.SavePluginConfiguration((InspectorManager.Instance.CurrentDataObject as PluginConfigurationModel), (InspectorManager.Instance.CurrentInspectable as FileBrowserFileViewModel).Url.LocalPath);
                InspectorManager.Instance.CurrentViewModelBase.UpdateDataObjectCopy();
                // Clearing the flag makes OnQueryEnabled disable both Save and Revert until the
                // next option change sets it again.
                InspectorManager.Instance.UserHasEdited = false;
            }
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = InspectorManager.Instance.UserHasEdited;
            e.Handled = true;
        }
    }

    public class InspectorCommandRevert : InspectorCommand
    {
        public InspectorCommandRevert(ViewModelBase viewModel)
            : base(viewModel)
        { 
        }

        /// <summary>
        /// Puts the copy held by the inspector view model back into the inspected object: for a
        /// file-browser item, into its file model's data; for the workflow editor, into the
        /// DataContext of the first selected node.
        /// </summary>
        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            if (InspectorManager.Instance.UserHasEdited == true)
            {
                if (InspectorManager.Instance.CurrentInspectable is FileBrowserFileViewModel)
                {
                    (InspectorManager.Instance.CurrentInspectable as FileBrowserFileViewModel).FileBrowserFileModel.Data.Data = InspectorManager.Instance.CurrentViewModelBase.DataObjectCopy as PluginConfigurationModel;
                }
                else if (InspectorManager.Instance.CurrentInspectable is WorkflowEditorViewModel)
                {
                    (InspectorManager.Instance.CurrentInspectable as WorkflowEditorViewModel).EditorCanvas.SelectedNodes[0].DataContext = InspectorManager.Instance.CurrentViewModelBase.DataObjectCopy as PluginConfigurationModel;
                }

                // The reload is queued on the dispatcher at Loaded priority, so the flag below is
                // already false when Inspect runs again for the same item.
                InspectorManager.Instance.ReloadCurrentInspectabel();
                InspectorManager.Instance.UserHasEdited = false;
            }
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = InspectorManager.Instance.UserHasEdited;
            e.Handled = true;
        }
    }

    public class InspectorCommandSaveAs : InspectorCommand
    {
        public InspectorCommandSaveAs(ViewModelBase viewModel)
            : base(viewModel)
        {
        }

        /// <summary>
        /// Needs no edit to run: the current data object is passed to the dialog-based save whether
        /// or not anything has changed.
        /// </summary>
        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            LibraryManager.Instance.SavePluginConfigurationWithDialog((InspectorManager.Instance.CurrentDataObject as PluginConfigurationModel), true);
        }

        /// <summary>
        /// Always enabled, unlike Save and Revert.
        /// </summary>
        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
    }
    #endregion EditCommands -> Save, Revert, Save As...
}
