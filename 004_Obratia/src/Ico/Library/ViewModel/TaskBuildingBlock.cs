/*
 * Library item backed by a plugin configuration instead of a task: it passes null to the base so
 * no task is set, fixes its node type to encoder, and reads and writes its name through the
 * configuration. For the inspector it hands out the configuration object itself and offers no
 * commands.
 */
using System;
using System.Collections.Generic;
using Obratia.Ico.DataModel;
using static Obratia.Ico.Editor.GraphNode;
using Obratia.Ico.Inspector;

namespace Obratia.Ico.Library.ViewModel
{
    public class TaskBuildingBlock : BuildingBlock, IInspectable
    {
        PluginConfigurationModel pluginConfigurationModel;

        #region Constructors
        public TaskBuildingBlock(PluginConfigurationModel pluginConfigurationModel) : base(null)
        {
            this.pluginConfigurationModel = pluginConfigurationModel;
            NodeType = NodeTypes.encoder;
        }
        #endregion

        public PluginConfigurationModel PluginConfigurationModel
        {
            get { return pluginConfigurationModel; }
            set 
            { 
                pluginConfigurationModel = value;
                // Only replacing the whole configuration raises a change notification; renaming
                // through Name does not.
                this.SendPropertyChanged("PluginConfigurationModel"); 
            }
        }

        public override string Name
        {
            get
            {
                return PluginConfigurationModel.Name;
            }
            set
            {
                PluginConfigurationModel.Name = value;
            }
        }

        public object GetDataForInspection()
        {
            return PluginConfigurationModel;
        }

        public List<InspectorCommandViewModel> GetInspectorCommands()
        {
            return null;
        }

        public void SetInspectableData(object data)
        {
            throw new NotImplementedException();
        }
    }
}
