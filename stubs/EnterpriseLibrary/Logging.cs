// Stand-in for Enterprise Library Logging (Microsoft.Practices.EnterpriseLibrary.Logging), which
// no registry here serves. Only the members that HcUtility calls; each entry is written as one
// line through System.Diagnostics.Trace, so the app's config chooses where it goes.
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class LogEntry
    {
        public int EventId { get; set; }
        public string Message { get; set; }
        public ICollection<string> Categories { get; set; } = new List<string>();
        public TraceEventType Severity { get; set; } = TraceEventType.Information;
        public int Priority { get; set; }
    }

    public static class Logger
    {
        public static void Write(LogEntry log)
        {
            Trace.WriteLine(log.Severity + " " + log.EventId + " priority " + log.Priority + ": " + log.Message,
                string.Join(",", log.Categories));
        }
    }
}
