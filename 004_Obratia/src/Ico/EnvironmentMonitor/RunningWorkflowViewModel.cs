/*
 * Declares a view model with only a parameterless constructor, adding no members to ViewModelBase.
 */
using System.Windows;
using Obratia.Ico.DataModel;
using Obratia.Outrun;
using Obratia.Ico.EnvironmentMonitor;

namespace Obratia.Ico.EnvironmentMonitor
{
    public class RunningWorkflowViewModel : ViewModelBase
    {
        public RunningWorkflowViewModel()
        {
        }

    }

}
