// Stand-in for the Semantic Logging Application Block (Microsoft.Practices.EnterpriseLibrary.SemanticLogging),
// which no package registry serves. It holds only what DataCollection.Agent.Core.Common calls: an event
// listener that hands each event to its sinks, the event entry with its schema, the text formatter
// interface, a console sink, and a flat file sink that rolls at a size or at midnight.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Tracing;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Formatters;
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Schema;
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Sinks;

namespace Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Schema
{
    /// <summary>
    /// What the event source declares for an event: its level and the names of its payload items.
    /// </summary>
    public class EventSchema
    {
        public EventSchema(EventLevel level, string[] payload)
        {
            Level = level;
            Payload = payload;
        }

        public EventLevel Level { get; private set; }

        public string[] Payload { get; private set; }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Formatters
{
    public interface IEventTextFormatter
    {
        void WriteEvent(EventEntry eventEntry, TextWriter writer);
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Sinks
{
    public enum RollFileExistsBehavior
    {
        /// <summary>An archive name that is taken gets the next free sequence number.</summary>
        Increment
    }

    public enum RollInterval
    {
        /// <summary>The file also rolls at the first event after midnight.</summary>
        Midnight
    }

    /// <summary>
    /// Appends each event as one line to a file; before writing, a file that has reached the roll
    /// size, or was last written before today's midnight, is moved to an archive name made of the file
    /// name and the time in the timestamp pattern.
    /// </summary>
    public class RollingFlatFileSink
    {
        private readonly object m_Lock = new object();
        private readonly string m_FileName;
        private readonly long m_RollSizeBytes;
        private readonly string m_TimestampPattern;

        public RollingFlatFileSink(string fileName, int rollSizeKB, string timestampPattern)
        {
            m_FileName = Path.GetFullPath(fileName);
            m_RollSizeBytes = rollSizeKB * 1024L;
            m_TimestampPattern = timestampPattern;
        }

        public void Write(EventEntry entry)
        {
            lock (m_Lock)
            {
                var file = new FileInfo(m_FileName);
                if (file.Exists && (file.LastWriteTime < DateTime.Today || (m_RollSizeBytes > 0 && file.Length >= m_RollSizeBytes)))
                {
                    Roll();
                }

                using (var writer = File.AppendText(m_FileName))
                {
                    writer.WriteLine("{0} {1} {2} {3}", entry.GetFormattedTimestamp("o"), entry.Schema.Level, entry.EventId, entry.FormattedMessage);
                }
            }
        }

        private void Roll()
        {
            string archiveBase = Path.Combine(Path.GetDirectoryName(m_FileName),
                Path.GetFileNameWithoutExtension(m_FileName) + "." + DateTime.Now.ToString(m_TimestampPattern, CultureInfo.InvariantCulture));
            string extension = Path.GetExtension(m_FileName);
            string archive = archiveBase + extension;
            for (int sequence = 1; File.Exists(archive); sequence++)
            {
                archive = archiveBase + "." + sequence + extension;
            }

            File.Move(m_FileName, archive);
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.SemanticLogging
{
    /// <summary>
    /// One event as the sinks receive it.
    /// </summary>
    public class EventEntry
    {
        public EventEntry(int eventId, DateTimeOffset timestamp, string formattedMessage, ReadOnlyCollection<object> payload, EventSchema schema)
        {
            EventId = eventId;
            Timestamp = timestamp;
            FormattedMessage = formattedMessage;
            Payload = payload;
            Schema = schema;
        }

        public int EventId { get; private set; }

        public DateTimeOffset Timestamp { get; private set; }

        public string FormattedMessage { get; private set; }

        public ReadOnlyCollection<object> Payload { get; private set; }

        public EventSchema Schema { get; private set; }

        public string GetFormattedTimestamp(string format)
        {
            return Timestamp.ToString(format, CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// An event listener whose events go to every sink subscribed to it.
    /// </summary>
    public class ObservableEventListener : EventListener
    {
        private readonly List<Action<EventEntry>> m_Sinks = new List<Action<EventEntry>>();

        public void Subscribe(Action<EventEntry> sink)
        {
            lock (m_Sinks)
            {
                m_Sinks.Add(sink);
            }
        }

        protected override void OnEventWritten(EventWrittenEventArgs eventData)
        {
            var payload = eventData.Payload ?? new ReadOnlyCollection<object>(new object[0]);
            var names = eventData.PayloadNames == null ? new string[0] : eventData.PayloadNames.ToArray();
            var message = eventData.Message == null ? null : string.Format(CultureInfo.InvariantCulture, eventData.Message, payload.ToArray());
            var entry = new EventEntry(eventData.EventId, DateTimeOffset.Now, message, payload, new EventSchema(eventData.Level, names));

            Action<EventEntry>[] sinks;
            lock (m_Sinks)
            {
                sinks = m_Sinks.ToArray();
            }

            foreach (var sink in sinks)
            {
                sink(entry);
            }
        }
    }

    public static class ConsoleLog
    {
        /// <summary>
        /// Writes every event of the listener through the formatter to the console.
        /// </summary>
        public static void LogToConsole(this ObservableEventListener listener, IEventTextFormatter formatter)
        {
            listener.Subscribe(entry =>
            {
                lock (Console.Out)
                {
                    formatter.WriteEvent(entry, Console.Out);
                }
            });
        }
    }

    public static class RollingFlatFileLog
    {
        /// <summary>
        /// Writes every event of the listener to fileName, rolled at rollSizeKB kilobytes and at
        /// midnight; archive names take the time in timestampPattern and, when taken, a sequence
        /// number.
        /// </summary>
        public static void LogToRollingFlatFile(this ObservableEventListener listener, string fileName, int rollSizeKB,
            string timestampPattern, RollFileExistsBehavior rollFileExistsBehavior, RollInterval rollInterval)
        {
            listener.Subscribe(new RollingFlatFileSink(fileName, rollSizeKB, timestampPattern).Write);
        }
    }
}
