/*
 * Holds an encoder plugin configuration model for the workflow editor as an EditorNodeViewModel;
 * setting the model only stores the reference and raises no change notification.
 */
using System.ComponentModel;

namespace Obratia.Ico.Editor
{
    public class EncoderNodeViewModel : EditorNodeViewModel
    {
        // properties
        private DataModel.EncoderPluginConfigurationModel encoderPluginConfigurationModel;
        public DataModel.EncoderPluginConfigurationModel EncoderPluginConfigurationModel
        {
            get { return encoderPluginConfigurationModel; }
            set { encoderPluginConfigurationModel = value; }
        }

        public EncoderNodeViewModel(DataModel.EncoderPluginConfigurationModel encoderPluginConfigurationModel)
        {
            EncoderPluginConfigurationModel = encoderPluginConfigurationModel;
        }
    }
}
