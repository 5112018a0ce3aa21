namespace Obratia.Ico
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// Base class for all Commands defined with the Model View ViewModel pattern.
    /// </summary>
    public abstract class CommandModelBase
    {
        /// <summary>
        /// The view model that the command belongs to
        /// </summary>
        protected ViewModelBase _viewModel;

		/// <summary>
		/// The routed command that will be used by this object
		/// </summary>
		private RoutedCommand _routedCommand;

        /// <summary>
        /// Creates a new instance of a model for the defined command
        /// </summary>
        /// <param name="viewModel">the viewmodel containing the datamodel that will be modified by the viewmodel and the command supporting it.</param>
        public CommandModelBase(ViewModelBase viewModel)
        {
            this._viewModel = viewModel;
			// Each model gets its own RoutedCommand, so a binding made from it matches only this
			// model's command.
			this._routedCommand = new RoutedCommand();
        }

        /// <summary>
        /// Getter for the command this object models
        /// </summary>
        public RoutedCommand Command
        {
            get { return this._routedCommand; }
        }

        /// <summary>
        /// Method is called by the WPF framework to query if the command can execute
        /// </summary>
        /// <param name="sender">the object</param>
        /// <param name="e">the event</param>
        public virtual void OnQueryEnabled(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Enabled by default, and subclasses override this to add conditions. Setting Handled
            // stops the query from routing further.
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Method is called by the WPF frame work to execute the command
        /// </summary>
        /// <param name="sender">The object that sent the command</param>
        /// <param name="e">The executed command event</param>
        public abstract void OnExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e);

        /// <summary>
        /// Method creates the command binding for a view model
        /// </summary>
        /// <param name="type">The type of command to register</param>
        public CommandBinding Register(Type type)
        {
            CommandBinding binding = new CommandBinding(this.Command, this.OnExecute, this.OnQueryEnabled);
            // Class-level registration applies to every instance of the given type. The same
            // binding is also returned, for example to add to an instance's CommandBindings.
            CommandManager.RegisterClassCommandBinding(type, binding);
            return binding;
        }
    }
}
