using System.Windows.Input;

namespace Obratia.Ico
{
    /// <summary>
    /// Base for a command that owns its RoutedCommand; subclasses supply the execute handler.
    /// </summary>
    public abstract class CommandModel
    {
        private RoutedCommand _routedCommand;

        
        public abstract void OnExecute(object sender, ExecutedRoutedEventArgs e);

        /// <summary>Contructor</summary>
        public CommandModel()
        {
            _routedCommand = new RoutedCommand();
        }

        /// <summary>Returns a reference to routed command this model provides
        /// </summary>
        public RoutedCommand Command
        {
            get { return _routedCommand; }
        }

        /// <summary>Default CanExecuteRoutedEventHandler for this model
        /// </summary>
        public virtual void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled by default; subclasses override this to disable the command.
            e.CanExecute = true;
            e.Handled = true;
        }

    }
}
