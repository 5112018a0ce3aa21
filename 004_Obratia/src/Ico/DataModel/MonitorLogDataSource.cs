/*
 * Collects log entries for one monitor, identified by MonitorID, behind a single lock. Each
 * addition and each clear is announced through an event. Entries can be added directly or built
 * from a property set, and are read back as a copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obratia.Ico.DataModel
{
    public class MonitorLogDataSource
    {
        public delegate void MonitorLogClearedHandler(MonitorLogDataSource log);
        public delegate void NewMonitorLogEntryHandler(MonitorLogDataSource log, MonitorLogEntry newEntry);

        public event MonitorLogClearedHandler        OnMonitorLogCleared;
        public event NewMonitorLogEntryHandler    OnNewMonitorLogEntry;

        #region members

        private List<MonitorLogEntry> _logEntries = new List<MonitorLogEntry>();

        private object _logLock = new object();
        #endregion members


        public MonitorLogDataSource(String id)
        {
            MonitorID = id;
        }

        public String MonitorID { get; set; }

        public void AddLogEntry(MonitorLogEntry entry)
        {
            // The event is raised inside the lock, so handlers run before any other thread can
            // add, clear or read, and a slow handler delays all of them.
            lock (_logLock)
            {
                _logEntries.Add(entry);
                if (this.OnNewMonitorLogEntry != null)
                {
                    this.OnNewMonitorLogEntry(this, entry);
                }
            }
        }

        public void AddLogEntry(Outrun.Properties aProps)
        {
            try
            {
                // A missing "kind" or "severity" becomes 0 and a missing "msg" becomes empty text;
                // any exception is swallowed, including one thrown by an OnNewMonitorLogEntry
                // handler after the entry was already stored.
                long type = 0;
                if (aProps.hasProperty("kind"))
                {
                    type = aProps.getInt("kind", 0);
                }

                long severity = 0;
                if (aProps.hasProperty("severity"))
                {
                    severity = aProps.getInt("severity", 0);
                }

                String message = String.Empty;
                if (aProps.hasProperty("msg"))
                {
                    message = aProps.getString("msg", String.Empty);
                }

                AddLogEntry(new MonitorLogEntry(type, severity, message));
            }
            catch
            {}
        }

        public void ClearLog()
        {
            lock (_logLock)
            {
                _logEntries.Clear();
                if (this.OnMonitorLogCleared != null)
                {
                    this.OnMonitorLogCleared(this);
                }
            }
        }

        public List<MonitorLogEntry> GetAllEntries()
        {
            List<MonitorLogEntry> resultEntries = null;

            lock (_logLock)
            {
                // ToList copies the list under the lock, so callers can enumerate the result while
                // new entries arrive; the entry objects themselves are shared.
                resultEntries = _logEntries.ToList();
            }

            return resultEntries;
        }

    }
}
