using System.ComponentModel;
using System.Diagnostics;
using System;

namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
    /// <summary>
    /// Serializable base for configurations. The handler field is NonSerialized, so binary
    /// serialization does not copy subscribers.
    /// </summary>
    [Serializable]
    public class ConfigurationBase : INotifyPropertyChanged
    {
        [NonSerialized]
        private PropertyChangedEventHandler propertyChanged;
        /// <summary>
        /// Explicit accessors route subscriptions to the NonSerialized field.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { this.propertyChanged += value; }
            remove { this.propertyChanged -= value; }
        }

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        protected void SendPropertyChanged(String propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="e">Arguments of the event being raised.</param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // With no subscribers, including just after deserialization, nothing is raised.
            if (this.propertyChanged != null)
            {
                this.propertyChanged(this, e);
            }
        }

        /// <summary>
        /// Warns the developer if this object does not have a public property with the specified name. This method does not exist in a Release build.
        /// </summary>
        [Conditional("DEBUG")]
        private void CheckPropertyName(String propertyName)
        {
            // Verify that the property name matches a real, public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                throw new System.InvalidOperationException(string.Format(null, "The property with the propertyName '{0}' doesn't exist.", propertyName));
            }
        }

    }
}
