/*
 * Base class for view models that raises INotifyPropertyChanged through a private handler field
 * marked NonSerialized, so serializing a derived view model leaves its subscribers out. Subclasses
 * store a new value and then call SendPropertyChanged with the property's name. The class also
 * carries a command binding collection and looks up a dialog notification on demand.
 */
namespace Obratia.Ico
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Obratia.Outrun.Utilities.Notifications;
    using Obratia.Soa.Application.Notifications;
    using Obratia.Ico.Properties;
    using Obratia.Ico.DataModel;
    using System.Reflection;
    using System.Resources;

    [Serializable]
    public class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Explicit add and remove accessors route the event to this field, which can carry the
        /// NonSerialized attribute.
        /// </summary>
        [NonSerialized]
        private PropertyChangedEventHandler propertyChanged = null;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { this.propertyChanged += value; }
            remove { this.propertyChanged -= value; }
        }

        protected void SendPropertyChanged(String propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Virtual, so a subclass can intercept every notification. With no subscribers, nothing
        /// happens.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.propertyChanged != null)
            {
                this.propertyChanged(this, e);
            }
        }


       
        /// <summary>
        /// Calls to this method are removed unless DEBUG is defined. It throws when the name does
        /// not match any property of the instance.
        /// </summary>
        [Conditional("DEBUG")]
        private void CheckPropertyName(string propertyName)
        {
            PropertyDescriptor property = TypeDescriptor.GetProperties(this)[propertyName];
            if (property == null)
            {
                throw new InvalidOperationException(String.Format(null, "The property with the propertyName '{0}' doesn't exist.", propertyName));
            }
        }

        /// <summary>
        /// Not serialized, so after deserialization it holds no bindings until it is set again.
        /// </summary>
        [NonSerialized]
        private CommandBindingCollection commandBindings = new CommandBindingCollection();

        public System.Windows.Input.CommandBindingCollection CommandBindings
        {
            get { return commandBindings; }
            set { commandBindings = value; }
        }

        /// <summary>
        /// Fetched from the NotificationManager singleton on every read, not cached.
        /// </summary>
        public IDialogNotification Dialog
        {
            get
            {
                return NotificationManager.Instance.GetNotification<IDialogNotification>();
            }
        }
    }
}
