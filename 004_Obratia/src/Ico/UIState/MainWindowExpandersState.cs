/*
 * Restores and stores the expanded state of the main window's workflow area expander and its
 * status (monitor) expander through the application settings, keeping at least one of them open on
 * load.
 */
using System.Windows.Controls;
using System.Windows;
using Obratia.Ico.Properties;

namespace Obratia.Ico.UIState
{
    public class MainWindowExpandersState : UIState<MainApplicationWindow>
    {
        public MainWindowExpandersState(MainApplicationWindow window) : base(window) {}

        public override void Load()
        {
            Settings settings = Settings.Default;
            bool isMainAreaExpanded = settings.IsWorkflowExpanderExpanded;
            bool isStatusExpanderExpanded = settings.IsStatusExpanderExpanded;
            // If both were saved as collapsed, the main area is forced open so the window never
            // starts with both panes closed. The saved status expander value is still applied as
            // is.
            if(false == isMainAreaExpanded && false == isStatusExpanderExpanded)
            {
                isMainAreaExpanded = true;
            }
            Element.MainAreaExpander.IsExpanded = isMainAreaExpanded;
            Element.monitorExpander.IsExpanded = isStatusExpanderExpanded;
        }

        public override void Save()
        {
            Settings settings = Settings.Default;
            settings.IsWorkflowExpanderExpanded = Element.MainAreaExpander.IsExpanded;
            settings.IsStatusExpanderExpanded = Element.monitorExpander.IsExpanded;
        }
    }
}
