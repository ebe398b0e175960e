/*
 * Lazily created singleton that, once started, routes every event of
 * DataCollectionAgentEventSource to the console through ConsoleLogFormatter.
 */
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging;
using System;

namespace DataCollection.Agent.Core.Common.Instrumentation
{
    /// <summary>
    /// The console logger singleton used for collecting diagnostic information
    /// </summary>
    public class ConsoleLogger
    {
        private ObservableEventListener m_ObservableEventListener;

        private ConsoleLogger()
        {
        }

        private static readonly Lazy<ConsoleLogger> Instance =
            new Lazy<ConsoleLogger>(() => new ConsoleLogger());

        public static ConsoleLogger Logger
        {
            get
            {
                return Instance.Value;
            }
        }

        public void Start()
        {
            // The null check makes later Start calls do nothing, so only one listener is attached
            // however often Start runs.
            if (m_ObservableEventListener == null)
            {
                m_ObservableEventListener = new ObservableEventListener();
                m_ObservableEventListener.EnableEvents(DataCollectionAgentEventSource.Log, System.Diagnostics.Tracing.EventLevel.LogAlways, System.Diagnostics.Tracing.EventKeywords.All);

                // "d" is the short date pattern, so console timestamps carry the date but no time
                // of day.
                var formatter = new ConsoleLogFormatter("d");

                ConsoleLog.LogToConsole(m_ObservableEventListener, formatter);
            }
        }
    }
}
