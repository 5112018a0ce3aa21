using System.Collections.Generic;

namespace Obratia.Ico.Inspector
{
    /// <summary>
    /// Something the inspector can show: it hands out the object to inspect, the commands offered
    /// with it, and takes back an edited object.
    /// </summary>
    public interface IInspectable
    {
        object GetDataForInspection();
        List<InspectorCommandViewModel> GetInspectorCommands();
        void SetInspectableData(object data);
    }
}
