namespace Obratia.Ico.Editor
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;

    /// <summary>
    /// View model for an image sequence source node. Handles deleting the selected images
    /// from the node's file list.
    /// </summary>
    public class ImageSequenceNodeViewModel : EditorNodeViewModel
    {
        /// <summary>
        /// The datamodel for the source node view that the viewmodel will display and interact with
        /// </summary>
        private DataModel.ImageSequenceSourcePluginConfigurationModel imageSequencePluginConfigurationModel;

        public DataModel.ImageSequenceSourcePluginConfigurationModel ImageSequencePluginConfigurationModel
        {
            get { return this.imageSequencePluginConfigurationModel; }
            set { this.imageSequencePluginConfigurationModel = value; }
        }
        
        /// <summary>
        /// Creates a new instance of an image sequence node view model
        /// </summary>
        /// <param name="imageSequencePluginConfigurationModel">the datamodel that this view model will interact with</param>
        public ImageSequenceNodeViewModel(DataModel.ImageSequenceSourcePluginConfigurationModel imageSequencePluginConfigurationModel) : base()
        {
            this.ImageSequencePluginConfigurationModel = imageSequencePluginConfigurationModel;
                        
            // Add the commands to this nodes command collection
            System.Windows.Input.CommandBinding commandBindingForNodeExecuteFile = new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Delete, this.OnExecute, this.OnQueryEnabled);
            // The binding is this instance's own, in its CommandBindings.
            this.CommandBindings.Add(commandBindingForNodeExecuteFile);
        }

        /// <summary>
        /// Method is called by the WPF framework to query if the command can execute
        /// </summary>
        /// <param name="sender">the object</param>
        /// <param name="e">the event</param>
        public void OnQueryEnabled(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Delete is always enabled, even with nothing selected; OnExecute then removes
            // nothing.
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Method is called by the WPF frame work to execute the command
        /// </summary>
        /// <param name="sender">The object that sent the command</param>
        /// <param name="e">The executed command event</param>
        public void OnExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // ToArray copies the list first, so Remove can change FileList inside the loop without
            // disturbing the enumeration.
            foreach (var selectedItem in this.ImageSequencePluginConfigurationModel.FileList.ToArray())
            {
	            if(selectedItem.IsSelected)
	            {
	                this.ImageSequencePluginConfigurationModel.FileList.Remove(selectedItem);
	            }
            }
        }
    }
}
