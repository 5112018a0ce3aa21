/*
 * Configuration model that only fixes PluginType to mail.
 */
using System.Windows;
using Obratia.Ico.DataModel;

namespace Obratia.Ico.DataModel
{
	public class MailPluginConfigurationModel : PluginConfigurationModel
	{
		public MailPluginConfigurationModel()
		{
			this.PluginType = PluginTypes.mail;
		}
	}
}
