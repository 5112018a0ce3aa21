/*
 * Declares a RoutedUICommand subclass with no members of its own, so the command has a distinct
 * type.
 */
using System.Windows.Input;

namespace Obratia.Ico.EnvironmentMonitor
{
    public class UpdateFilterCommand : RoutedUICommand
    {
        public UpdateFilterCommand()
        {
        }
    }
}
