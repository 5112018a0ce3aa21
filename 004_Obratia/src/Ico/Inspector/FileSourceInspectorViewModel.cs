/*
 * Wraps a source plugin configuration model for the inspector, exposing it and its Graphics, and
 * stores the result of the model's CreateCopy in DataObjectCopy once, at construction. Graphics
 * has no field of its own: it reads and writes the wrapped model's Graphics, so setting it changes
 * the model passed in.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Obratia.Ico.DataModel;
using Obratia.Ico.FileBrowsing;
using Obratia.Ico.TranslationMarkupExtension;

namespace Obratia.Ico.Inspector
{
    public class FileSourceInspectorViewModel : InspectorViewModelBase
    {
        private SourcePluginConfigurationModel pluginConfigurationModel;
        public SourcePluginConfigurationModel SourcePluginConfigurationModel
        {
            get { return pluginConfigurationModel; }
            set { pluginConfigurationModel = value; }
        }

        public TreeViewItemGraphics Graphics
        {
            get { return pluginConfigurationModel.Graphics; }
            set { pluginConfigurationModel.Graphics = value; }
        }

        public FileSourceInspectorViewModel(SourcePluginConfigurationModel pluginConfigurationModel)
            : base()
        {
            SourcePluginConfigurationModel = pluginConfigurationModel;
            DataObjectCopy = pluginConfigurationModel.CreateCopy();
        }
    }
}
