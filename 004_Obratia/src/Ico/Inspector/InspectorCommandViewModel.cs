/*
 * Pairs a CommandModelBase with a display name and tooltip text for the inspector's command list,
 * which InspectorManager fills from the inspected item's GetInspectorCommands.
 */
using System;

namespace Obratia.Ico.Inspector
{
    public class InspectorCommandViewModel : ViewModelBase
    {
        #region private fields
        private CommandModelBase commandModel;
        private string name = String.Empty;
        private string tooltip = String.Empty;
        #endregion

        #region ctor

        public InspectorCommandViewModel(CommandModelBase commandModel)
        {
            this.commandModel = commandModel;
        }

        #endregion ctor

        #region public properties
        /// <summary>
        /// Raises the change notification only when the new value differs, so setting the same name
        /// twice notifies once.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { 
                    if (name != value) {
                        name = value;
                        SendPropertyChanged("Name");
                    }
                }
        }

        public string ToolTipText
        {
            get { return tooltip; }
            set { 
                    if (tooltip != value) {
                        tooltip = value;
                    }
                }
        }

        /// <summary>
        /// The setter is private and the constructor writes the field directly, so the command is
        /// fixed once the object is built.
        /// </summary>
        public CommandModelBase CommandModel
        {
            get { return commandModel; }
            private set
            {
                if (commandModel != value)
                {
                    commandModel = value;
                    SendPropertyChanged("CommandModel");
                }
            }
        }
#endregion public properties

    }
}
