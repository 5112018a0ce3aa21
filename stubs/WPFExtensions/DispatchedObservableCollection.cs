// Stands in for WPFExtensions' DispatchedObservableCollection<T> and
// ReadOnlyDispatchedObservableCollection<T> (a library no registry serves), with the members
// 004's LicenseUpdater uses: a list changed on any thread whose change events reach handlers on
// the dispatcher of the thread that made it, and its read-only view.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace WPFExtensions.Collections.ObjectModel
{
    public class DispatchedObservableCollection<T> : ObservableCollection<T>
    {
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// The list changes at once on the calling thread; off the dispatcher's thread the event is
        /// queued to it, so a background change never waits on a blocked UI thread.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (dispatcher.CheckAccess())
            {
                base.OnCollectionChanged(e);
            }
            else
            {
                dispatcher.BeginInvoke(new Action(() => base.OnCollectionChanged(e)));
            }
        }
    }

    public class ReadOnlyDispatchedObservableCollection<T> : ReadOnlyObservableCollection<T>
    {
        public ReadOnlyDispatchedObservableCollection(DispatchedObservableCollection<T> list)
            : base(list)
        {
        }
    }
}
