/*
 * Configuration model that only fixes PluginType to mbrencoder.
 */
using System.Windows;
using Obratia.Ico.DataModel;

namespace Obratia.Ico.DataModel
{
	public class MBREncoderPluginConfigurationModel : PluginConfigurationModel
	{
		public MBREncoderPluginConfigurationModel()
		{
			this.PluginType = PluginTypes.mbrencoder;
		}
	}
}
