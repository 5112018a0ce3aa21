using System;
using System.ComponentModel;
using System.Windows.Threading;

namespace Obratia.Ico.DataModel
{
    /// <summary>
    /// Base of the GUI's data models: property change notification, the dispatcher of the thread
    /// that made the model, a load state, and activation counting (a model works while at least one
    /// user has activated it).
    /// </summary>
    public class DataModelBase : INotifyPropertyChanged
    {
        public enum ModelState
        {
            Invalid,
            Fetching,
            Valid
        }

        private readonly Dispatcher dispatcher;
        private ModelState state = ModelState.Invalid;
        private int activationCount;

        public event PropertyChangedEventHandler PropertyChanged;

        public DataModelBase()
        {
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        public Dispatcher Dispatcher
        {
            get { return dispatcher; }
        }

        public ModelState State
        {
            get { return state; }
            set
            {
                if (value != state)
                {
                    state = value;
                    SendPropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// The first activation calls OnActivated.
        /// </summary>
        public void Activate()
        {
            if (++activationCount == 1)
                OnActivated();
        }

        /// <summary>
        /// The last deactivation calls OnDeactivated.
        /// </summary>
        public void Deactivate()
        {
            if (--activationCount == 0)
                OnDeactivated();
        }

        protected virtual void OnActivated()
        {
        }

        protected virtual void OnDeactivated()
        {
        }

        protected void SendPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
