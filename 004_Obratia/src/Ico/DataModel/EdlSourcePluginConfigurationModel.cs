/*
 * Plugin model adding nothing to its base; PluginType keeps its default enum value.
 */
using Obratia.Outrun;

namespace Obratia.Ico.DataModel
{
    public class EdlSourcePluginConfigurationModel : PluginConfigurationModel
    {
        public EdlSourcePluginConfigurationModel()
        {
        }
    }
}
