/*
 * Formats events from the semantic logging listener as one console line each; ConsoleLogger uses
 * it with the "d" date format.
 */
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging;
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Formatters;
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Schema;
using System.IO;
using System.Text;

namespace DataCollection.Agent.Core.Common.Instrumentation
{
    public class ConsoleLogFormatter : IEventTextFormatter
    {
        public ConsoleLogFormatter(string dateTimeFormat)
        {
            DateTimeFormat = dateTimeFormat;
        }

        public string DateTimeFormat { get; set; }

        public void WriteEvent(EventEntry eventEntry, TextWriter writer)
        {
            // Fields are joined by dashes in the order timestamp, level, event id, message, so a
            // Failure event gives date-Critical-1-Application Failure: text.
            writer.WriteLine("{0}-{1}-{2}-{3}", eventEntry.GetFormattedTimestamp(DateTimeFormat), eventEntry.Schema.Level, eventEntry.EventId, eventEntry.FormattedMessage);
        }

        private static string FormatPayload(EventEntry entry)
        {
            EventSchema schema = entry.Schema;
            StringBuilder stringBuilder = new StringBuilder();
            // Pairs each payload value with the schema name at the same index, giving " [name :
            // value]" for each argument.
            for (int i = 0; i < entry.Payload.Count; i++)
            {
                stringBuilder.AppendFormat(" [{0} : {1}]", schema.Payload[i], entry.Payload[i]);
            }

            return stringBuilder.ToString();
        }
    }
}
