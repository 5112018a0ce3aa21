using Obratia.Outrun;

namespace Obratia.Soa.Extensions
{
    /// <summary>
    /// One event of a task's progress ("events" of its progress info). Nothing reads its fields.
    /// </summary>
    public class EventInfo
    {
        public EventInfo(Properties props)
        {
        }
    }

    /// <summary>
    /// A task's status log ("status-log"). Nothing reads its entries.
    /// </summary>
    public class StatusLogEntry
    {
        public StatusLogEntry(Properties props)
        {
        }
    }
}
