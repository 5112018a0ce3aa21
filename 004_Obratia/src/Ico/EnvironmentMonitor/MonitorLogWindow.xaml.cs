/*
 * Shows a monitor log as colored paragraphs in a rich text box. ShowWindow subscribes to the data
 * source's cleared and new-entry events, replays the existing entries and shows the window;
 * OnClosing detaches the same handlers. Event callbacks may arrive off the UI thread, so they
 * queue their work on the window's Dispatcher at Background priority.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;
using Obratia.Ico.DataModel;

namespace Obratia.Ico.EnvironmentMonitor
{
    /// <summary>
    ///  Shows the entries of a monitor log. 
    /// </summary>
    public partial class MonitorLogWindow : Window 
    {
        /// <summary>
        /// May be null; the window then shows an empty log and subscribes to nothing.
        /// </summary>
        MonitorLogDataSource _dataSource;
        #region Constructor
        public MonitorLogWindow(string title, MonitorLogDataSource dataSource)
        {
            _dataSource = dataSource;

            InitializeComponent();

            this.Title = title;

            // Starts from an empty document so only log entries appear.
            this.LogRichTextBox.Document.Blocks.Clear();
        }

        /// <summary>
        /// BeginInvoke queues the clear and returns at once; it runs in queue order with pending
        /// appends.
        /// </summary>
        public void MonitorLogWindow_OnMonitorLogCleared(MonitorLogDataSource log)
        {
            // must clear log on GUI thread
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                this.LogRichTextBox.Document.Blocks.Clear();
            }));

        }

        public void MonitorLogWindow_OnNewMonitorLogEntry(MonitorLogDataSource log, MonitorLogEntry newEntry)
        {
            // must append new text on GUI thread
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                this.AddLogEntry(newEntry);
            }));
        }

        #endregion Constructor
        #region Methods

        /// <summary>
        /// Subscribes first, then appends existing entries directly, so it must be called on the UI
        /// thread.
        /// </summary>
        public void ShowWindow()
        {
            if (_dataSource != null)
            {
                _dataSource.OnMonitorLogCleared += new MonitorLogDataSource.MonitorLogClearedHandler(this.MonitorLogWindow_OnMonitorLogCleared);
                _dataSource.OnNewMonitorLogEntry += new MonitorLogDataSource.NewMonitorLogEntryHandler(this.MonitorLogWindow_OnNewMonitorLogEntry);

                // add any already exising entries...
                var allEntries = _dataSource.GetAllEntries();
                foreach (MonitorLogEntry e in allEntries)
                {
                    this.AddLogEntry(e);
                }
            }

            this.Show();
        }


        protected override void OnClosing(CancelEventArgs e)
        {
           if (_dataSource != null)
            {
                // A new delegate for the same method and target equals the one added, so this
                // removes the handlers added in ShowWindow.
                _dataSource.OnMonitorLogCleared -= new MonitorLogDataSource.MonitorLogClearedHandler(this.MonitorLogWindow_OnMonitorLogCleared);
                _dataSource.OnNewMonitorLogEntry -= new MonitorLogDataSource.NewMonitorLogEntryHandler(this.MonitorLogWindow_OnNewMonitorLogEntry);
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// Each entry becomes one paragraph, colored by its severity and showing its ToString text.
        /// </summary>
        private void AddLogEntry(MonitorLogEntry entry)
        {
            var paragraph = new Paragraph();
            paragraph.Foreground = entry.GetSeverityColor();
            paragraph.Margin = new Thickness(1);
            paragraph.Inlines.Add(new Run(entry.ToString()));

            this.LogRichTextBox.Document.Blocks.Add(paragraph);
        }

        #endregion Methods
        #region Properties
        #endregion Properties
        #region Event Handlers
        #endregion Event Handlers

    }
}
