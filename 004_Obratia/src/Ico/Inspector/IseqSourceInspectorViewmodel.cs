/*
 * Inspector view model for an image sequence source configuration: it keeps the model it was
 * given, plus a copy made at construction.
 */
using Obratia.Ico.FileBrowsing;
using Obratia.Ico.DataModel;

namespace Obratia.Ico.Inspector
{
    public class IseqSourceInspectorViewModel : InspectorViewModelBase
    {
        private ImageSequenceSourcePluginConfigurationModel pluginConfigurationModel;

        public ImageSequenceSourcePluginConfigurationModel ImageSequenceSourcePluginConfigurationModel
        {
            get
            {
                return pluginConfigurationModel;
            }

            set
            {
                pluginConfigurationModel = value;
            }
        }

        public IseqSourceInspectorViewModel(ImageSequenceSourcePluginConfigurationModel pluginConfigurationModel)
        {
            this.ImageSequenceSourcePluginConfigurationModel = pluginConfigurationModel;
            // CreateCopy is called on the argument, so a null model makes this constructor throw.
            this.DataObjectCopy = pluginConfigurationModel.CreateCopy();
        }

        /// <summary>
        /// Passes straight through to the wrapped model rather than the copy, so changes land on
        /// the original.
        /// </summary>
        public TreeViewItemGraphics Graphics
        {
            get { return pluginConfigurationModel.Graphics; }
            set { pluginConfigurationModel.Graphics = value; }
        }
    }
}
