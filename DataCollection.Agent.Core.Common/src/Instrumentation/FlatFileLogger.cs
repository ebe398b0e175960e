/*
 * Lazily created singleton that, once started, writes every event of
 * DataCollectionAgentEventSource to a rolling flat file at the path given to Start.
 */
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging;
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Sinks;
using System;
using System.Diagnostics.Tracing;

namespace DataCollection.Agent.Core.Common.Instrumentation
{
    /// <summary>
    /// The filelogger singleton used for collecting diagnostic information
    /// </summary>
    public class FlatFileLogger
    {
        private ObservableEventListener m_ObservableEventListener;

        private FlatFileLogger()
        {
        }

        private static readonly Lazy<FlatFileLogger> Instance =
            new Lazy<FlatFileLogger>(() => new FlatFileLogger());

        public static FlatFileLogger Logger
        {
            get
            {
                return Instance.Value;
            }
        }

        public void Start(string logfile)
        {
            // Only the first Start call attaches a listener; later calls, even with a different
            // log file path, are ignored.
            if (m_ObservableEventListener == null)
            {
                m_ObservableEventListener = new ObservableEventListener();
                // LogAlways with all keywords subscribes to every event regardless of level,
                // Failure and Informational as well as the activity events.
                m_ObservableEventListener.EnableEvents(DataCollectionAgentEventSource.Log, EventLevel.LogAlways, EventKeywords.All);

                // File, rolled at about 10MB or at midnight
                m_ObservableEventListener.LogToRollingFlatFile(logfile, 10000, "yyyy-MM-dd hh.mm.ss", RollFileExistsBehavior.Increment, RollInterval.Midnight);
            }
        }
    }
}
