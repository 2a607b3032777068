/*
 * Wraps the Enterprise Library Logger with overloads that build a LogEntry carrying a fixed
 * EventId of 100, one category and a priority.
 */
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace HcUtility.Logging
{
    public class LoggingUtil
    {
        public static void Write(string message, string category, int priority,
            System.Diagnostics.TraceEventType traceeventtype)
        {
            // The collection initializer adds category to the entry's existing Categories
            // collection instead of replacing it.
            var entry = new LogEntry()
            {
                EventId = 100,
                Message = message,
                Categories = { category },
                Severity = traceeventtype,
                Priority = priority
            };

            Logger.Write(entry);
        }
        /// <summary>
        /// Writes with the General category and Normal priority.
        /// </summary>
        public static void Write(string message)
        {
            Write(message, LoggingCategory.General, LoggingPriority.Normal);
        }
        /// <summary>
        /// Same as the four-argument overload except that Severity is never set, so the LogEntry
        /// default severity applies.
        /// </summary>
        public static void Write(string message, string category, int priority)
        {
            var entry = new LogEntry()
            {
                EventId = 100,
                Message = message,
                Categories = { category },
                Priority = priority
            };

            Logger.Write(entry);
        }
    }
}
