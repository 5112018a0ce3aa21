/*
 * Plugin model whose constructor sets PluginType to execute through the base class's
 * change-notifying setter.
 */
namespace Obratia.Ico.DataModel
{
    public class ExecutePluginConfigurationModel : PluginConfigurationModel
    {
        public ExecutePluginConfigurationModel()
        {
            PluginType = PluginTypes.execute;
        }
    }
}
