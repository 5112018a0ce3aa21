/*
 * Inspector view model for a plugin configuration model. On construction, and on every
 * UpdateDataObjectCopy call, it keeps a fresh copy of the model in DataObjectCopy, and Graphics
 * reads and writes the model directly.
 */
using Obratia.Ico.DataModel;
using Obratia.Ico.FileBrowsing;
using Obratia.Outrun.Ico.ConfigurationLibrary;

namespace Obratia.Ico.Inspector
{
	public class PluginConfigurationViewModel : InspectorViewModelBase
	{
		private PluginConfigurationModel pluginConfigurationModel;
		public PluginConfigurationModel PluginConfigurationModel
		{
			get { return pluginConfigurationModel; }
			set { pluginConfigurationModel = value; }
		}

		public PluginConfigurationViewModel(PluginConfigurationModel pluginConfigurationModel)
		{
			PluginConfigurationModel = pluginConfigurationModel;
			UpdateDataObjectCopy();
		}

		public override void UpdateDataObjectCopy()
		{
			// Each call replaces the earlier copy with a new one built from the model as it is at
			// that moment.
			DataObjectCopy = pluginConfigurationModel.CreateCopy();
		}

		public TreeViewItemGraphics Graphics
		{
			get { return pluginConfigurationModel.Graphics; }
			set { pluginConfigurationModel.Graphics = value; }
		}

	}
}
