/*
 * Registers event log sources under a named log, either one source or a whole array, and turns any
 * failure into a false result; LogMessageInfo pairs a trace event type with a source name.
 */
using System;
using System.Diagnostics;

namespace Installer.Common.System
{
    public class EventLogging
    {
        public static void CreateEventLog(string[] sources, string logName)
        {
            foreach (string source in sources)
            {
                // The result of each call is discarded, so a failing source does not stop the
                // remaining ones.
                CreateEventLog(source, logName);
            }
        }

        /// <summary>
        /// Any exception becomes false, so false does not tell an already registered source apart
        /// from another failure.
        /// </summary>
        public static bool CreateEventLog(string source, string logName)
        {
            try
            {
                EventLog.CreateEventSource(source, logName);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    public class LogMessageInfo
    {
        /// <summary>
        /// Type of the event
        /// </summary>
        public TraceEventType EventType { get; set; }
        /// <summary>
        /// Source name of the logging
        /// </summary>
        public string Source { get; set; }

        public LogMessageInfo(TraceEventType eventType, string source)
        {
            EventType = eventType;
            Source = source;
        }
    }
}
