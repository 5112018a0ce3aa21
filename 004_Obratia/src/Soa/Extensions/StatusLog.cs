using System;
using System.Collections.Generic;
using Obratia.Outrun;

namespace Obratia.Soa.Extensions
{
    /// <summary>
    /// One event of a task's progress ("events" of its progress info).
    /// </summary>
    public class EventInfo
    {
        public EventInfo(Properties props)
        {
            Type = props.getString("type", string.Empty);
            Message = props.getString("message", string.Empty);
            Timestamp = props.getDouble("timestamp", 0);
        }

        public string Type { get; private set; }
        public string Message { get; private set; }
        public double Timestamp { get; private set; }
    }

    /// <summary>
    /// A task's status log ("status-log"): its entries by key, as text.
    /// </summary>
    public class StatusLogEntry
    {
        public StatusLogEntry(Properties props)
        {
            Entries = new List<string>();
            foreach (KeyValuePair<string, IProperty> entry in props.getDict())
                Entries.Add(entry.Key + ": " + entry.Value);
        }

        public List<string> Entries { get; private set; }

        public override string ToString()
        {
            return string.Join(Environment.NewLine, Entries.ToArray());
        }
    }
}
