/*
 * Binds the Delete command on a source node to removing the selected entries from its
 * configuration model's file list. The constructor stores the model and registers the binding. The
 * command is always enabled, and running it walks a snapshot of the list and removes each item
 * whose IsSelected is set.
 */
namespace Obratia.Ico.Editor
{
    using System.Linq;
    using System.Windows.Input;

    /// <summary>
    /// View model for a file list source node. Handles deleting the selected files from the
    /// node's file list.
    /// </summary>
    public class SourceNodeViewModel : EditorNodeViewModel
    {
        private DataModel.SourcePluginConfigurationModel sourcePluginConfigurationModel;

        public DataModel.SourcePluginConfigurationModel SourcePluginConfigurationModel
        {
            get { return this.sourcePluginConfigurationModel; }
            set { this.sourcePluginConfigurationModel = value; }
        }

        public SourceNodeViewModel(DataModel.SourcePluginConfigurationModel sourcePluginConfigurationModel)
        {
            this.SourcePluginConfigurationModel = sourcePluginConfigurationModel;

            CommandBinding commandBindingForNodeExecuteFile = new CommandBinding(ApplicationCommands.Delete, this.OnExecute, this.OnQueryEnabled);
            this.CommandBindings.Add(commandBindingForNodeExecuteFile);
        }

        public void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Delete is offered whatever the selection; with nothing selected, OnExecute removes
            // nothing.
            e.CanExecute = true;
            e.Handled = true;
        }

        public void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Iterates a copy made by ToArray, so removals don't change the collection being
            // enumerated.
            foreach (var selectedItem in this.SourcePluginConfigurationModel.FileList.ToArray())
            {
                if (selectedItem.IsSelected)
                {
                    this.SourcePluginConfigurationModel.FileList.Remove(selectedItem);
                }
            }
        }
    }
}
