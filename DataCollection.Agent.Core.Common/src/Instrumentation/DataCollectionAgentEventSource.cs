/*
 * Defines the agent's single EventSource: each public method emits one event whose id, message
 * template, level, keywords, task and opcode come from its Event attribute. Code anywhere in the
 * agent calls DataCollectionAgentEventSource.Log, and the console and flat file loggers subscribe
 * to it with all levels and keywords. Pairs of Start and Stop opcodes under one task, such as 102
 * and 103, bracket a piece of work so its duration can be read from both events.
 */
using System;
using System.Diagnostics.Tracing;

namespace DataCollection.Agent.Core.Common.Instrumentation
{
    /// <summary>
    /// Definition of the event source, containing all custom events
    /// </summary>
    [EventSource(Name = "DataCollectionAgentEventSource")]
    public class DataCollectionAgentEventSource : EventSource
    {
        /// <summary>
        /// Lazy creates the instance on first access to Log and hands the same one to every caller
        /// afterwards; its default mode makes that creation thread-safe.
        /// </summary>
        private static readonly Lazy<DataCollectionAgentEventSource> Instance =
            new Lazy<DataCollectionAgentEventSource>(() => new DataCollectionAgentEventSource());

        /// <summary>
        /// The private constructor leaves Log as the only way to obtain the source.
        /// </summary>
        private DataCollectionAgentEventSource() { }

        public static DataCollectionAgentEventSource Log
        {
            get
            {
                return Instance.Value;
            }
        }

        /// <summary>
        /// Task numbers group related events; a Start and a Stop event sharing one task, such as
        /// DataSourceItemProcessing, mark the beginning and end of one operation.
        /// </summary>
        public class Tasks
        {
            public const EventTask Page = (EventTask)1;
            public const EventTask DBQuery = (EventTask)2;
            public const EventTask RefreshTimer = (EventTask)3;
            public const EventTask DataSourceItemRefresh = (EventTask)4;
            public const EventTask DataSourceItemProcessing = (EventTask)5;
            public const EventTask DataSourceExportItemRefresh = (EventTask)6;
            public const EventTask DataSourceExportItemProcessing = (EventTask)7;
            public const EventTask DataSourceExportItemCreation = (EventTask)8;
            public const EventTask Upload = (EventTask)9;
            public const EventTask DataSourceNotChanged = (EventTask)10;
            public const EventTask DataSourceEmpty = (EventTask)11;
        }

        /// <summary>
        /// Keyword values are distinct powers of two, so they act as bits a listener can combine to
        /// filter events, Page | Diagnostic being 5.
        /// </summary>
        public class Keywords
        {
            public const EventKeywords Page = (EventKeywords)1;
            public const EventKeywords DataBase = (EventKeywords)2;
            public const EventKeywords Diagnostic = (EventKeywords)4;
            public const EventKeywords Perf = (EventKeywords)8;
        }

        /// <summary>
        /// The event id passed to WriteEvent must equal the id in the attribute, and the arguments
        /// must follow the method's parameters in order. Failure writes without an IsEnabled check,
        /// unlike most events below.
        /// </summary>
        [Event(1, Message = "Application Failure: {0}", Level = EventLevel.Critical, Keywords = Keywords.Diagnostic)]
        public void Failure(string message)
        {
            WriteEvent(1, message);
        }

        /// <summary>
        /// The message has no placeholder, so the database name travels only in the event payload
        /// and does not appear in the formatted text.
        /// </summary>
        [Event(2, Message = "Starting up.", Keywords = Keywords.Perf, Level = EventLevel.Informational)]
        public void Startup(string databaseName)
        {
            WriteEvent(2, databaseName);
        }

        /// <summary>
        /// Placeholders index the parameters by position: {0} is ID and {1} is url, so PageStart(7,
        /// "home") reads "loading page home activityID=7".
        /// </summary>
        [Event(3, Message = "loading page {1} activityID={0}", Opcode = EventOpcode.Stop,
        Task = Tasks.Page, Keywords = Keywords.Page, Level = EventLevel.Informational)]
        public void PageStart(int ID, string url)
        {
            // IsEnabled skips the WriteEvent call entirely when no listener is subscribed.
            if (IsEnabled())
                WriteEvent(3, ID, url);
        }

        [Event(4, Message = "Informational : {0}", Level = EventLevel.Informational, Keywords = Keywords.Diagnostic)]
        public void Informational(string message)
        {
            WriteEvent(4, message);
        }

        /// <summary>
        /// Event ids are grouped: 1 to 4 general, 100 to 107 the service timer and item processing,
        /// 200 to 207 upload and data load.
        /// </summary>
        [Event(100, Message = "Windows Service Refresh timer elapsed", Opcode = EventOpcode.Start,
        Task = Tasks.RefreshTimer, Keywords = Keywords.Page, Level = EventLevel.Informational)]
        public void WindowsServiceRefreshTimerElapsed()
        {
            if (IsEnabled())
                WriteEvent(100);
        }

        [Event(101, Message = "DataSource Item {0}, required a refresh, initiating required actions", Opcode = EventOpcode.Stop,
        Task = Tasks.DataSourceItemRefresh, Keywords = Keywords.Page, Level = EventLevel.Informational)]
        public void WindowsServiceDataSourceItemRequiredRefresh(string dataSourceName)
        {
            if (IsEnabled())
                WriteEvent(101, dataSourceName);
        }

        [Event(102, Message = "Starting processing of DataSource Item {0}", Opcode = EventOpcode.Start,
        Task = Tasks.DataSourceItemProcessing, Keywords = Keywords.Page, Level = EventLevel.Informational)]
        public void ProcessingOfDataSourceItemStarted(string dataSourceName)
        {
            if (IsEnabled())
                WriteEvent(102, dataSourceName);
        }

        /// <summary>
        /// {1} receives the elapsed seconds as a double, so 2.5 reads "took 2.5 second(s)".
        /// </summary>
        [Event(103, Message = "Finished processing of DataSource Item {0}, took {1} second(s)", Opcode = EventOpcode.Stop,
        Task = Tasks.DataSourceItemProcessing, Keywords = Keywords.Page, Level = EventLevel.Informational)]
        public void ProcessingOfDataSourceItemFinished(string dataSourceName, double secondsTook)
        {
            if (IsEnabled())
                WriteEvent(103, dataSourceName, secondsTook);
        }


        /// <summary>
        /// Report items use the export tasks 6 to 8, following the data source events 101 to 103
        /// with the report name as the argument.
        /// </summary>
        [Event(104, Message = "Report Item {0}, waiting for download, initiating required actions", Opcode = EventOpcode.Stop,
        Task = Tasks.DataSourceExportItemRefresh, Keywords = Keywords.Page, Level = EventLevel.Informational)]
        public void WindowsServiceDataSourceExportItemRequiredRefresh(string reportName)
        {
            if (IsEnabled())
                WriteEvent(104, reportName);
        }

        [Event(105, Message = "Starting processing of Report Item {0}", Opcode = EventOpcode.Start,
        Task = Tasks.DataSourceExportItemProcessing, Keywords = Keywords.Page, Level = EventLevel.Informational)]
        public void ProcessingOfDataSourceExportItemStarted(string reportName)
        {
            if (IsEnabled())
                WriteEvent(105, reportName);
        }

        [Event(106, Message = "Finished processing of Report Item {0}, took {1} second(s)", Opcode = EventOpcode.Stop,
        Task = Tasks.DataSourceExportItemProcessing, Keywords = Keywords.Page, Level = EventLevel.Informational)]
        public void ProcessingOfDataSourceExportItemFinished(string reportName, double secondsTook)
        {
            if (IsEnabled())
                WriteEvent(106, reportName, secondsTook);
        }

        [Event(107, Message = "Report Item {0}, creation requested", Opcode = EventOpcode.Stop,
        Task = Tasks.DataSourceExportItemCreation, Keywords = Keywords.Page, Level = EventLevel.Informational)]
        public void WindowsServiceDataSourceExportItemCreationRequested(string reportName)
        {
            if (IsEnabled())
                WriteEvent(107, reportName);
        }

        [Event(200, Message = "Starting uploading datasource item {0}, file {1} to blob storage container", Opcode = EventOpcode.Start,
        Task = Tasks.Upload, Keywords = Keywords.Page, Level = EventLevel.Informational)]
        public void UploadingToBlobStorageStarted(string dataSourceName, string fileName)
        {
            if (IsEnabled())
                WriteEvent(200, dataSourceName, fileName);
        }

        /// <summary>
        /// The template skips {1}, so the file name is in the payload but not in the message; {2}
        /// shows the duration.
        /// </summary>
        [Event(201, Message = "Finished uploading datasource item {0}, to blob storage container, took {2} second(s)", Opcode = EventOpcode.Stop,
        Task = Tasks.Upload, Keywords = Keywords.Page, Level = EventLevel.Informational)]
        public void UploadingToBlobStorageFinished(string dataSourceName, string fileName, double secondsTook)
        {
            if (IsEnabled())
                WriteEvent(201, dataSourceName, fileName, secondsTook);
        }

        /// <summary>
        /// The parameter order is file name, error text, data source name; only the first two
        /// appear in the message, and the data source name stays in the payload.
        /// </summary>
        [Event(202, Message = "Error during upload of file {0}, to blob storage container. Error : {1}", Opcode = EventOpcode.Info,
        Task = Tasks.Upload, Keywords = Keywords.Page, Level = EventLevel.Critical)]
        public void UploadingToBlobStorageFailure(string fileName, string errorMessage, string dataSourceName)
        {
            if (IsEnabled())
                WriteEvent(202, fileName, errorMessage, dataSourceName);
        }

        /// <summary>
        /// Info opcode events mark a point inside a task rather than its start or end, here a data
        /// source skipped because it did not change.
        /// </summary>
        [Event(203, Message = "The datasource {0} is not changed, skipping upload and processing", Opcode = EventOpcode.Info,
        Task = Tasks.DataSourceNotChanged, Keywords = Keywords.Page, Level = EventLevel.Informational)]
        public void UploadingToBlobStorageDataSourceNotChanged(string dataSourceName)
        {
            if (IsEnabled())
                WriteEvent(203, dataSourceName);
        }

        [Event(204, Message = "Unable to load the datasource {0} it seems to be empty, skipping upload and processing", Opcode = EventOpcode.Info,
        Task = Tasks.DataSourceEmpty, Keywords = Keywords.Page, Level = EventLevel.Informational)]
        public void DatasourceIsEmpty(string dataSourceName)
        {
            if (IsEnabled())
                WriteEvent(204, dataSourceName);
        }

        /// <summary>
        /// 205 and 206 bracket one query under the DBQuery task; 207 reports a failed load at Error
        /// level, one step below the Critical level used by 202.
        /// </summary>
        [Event(205, Message = "Starting data load of datasource {0}", Opcode = EventOpcode.Start,
        Task = Tasks.DBQuery, Keywords = Keywords.Page, Level = EventLevel.Informational)]
        public void DatasourceLoadStarted(string dataSourceName)
        {
            if (IsEnabled())
                WriteEvent(205, dataSourceName);
        }

        [Event(206, Message = "Finished loading of datasource {0}, took {1} seconds", Opcode = EventOpcode.Stop,
        Task = Tasks.DBQuery, Keywords = Keywords.Page, Level = EventLevel.Informational)]
        public void DatasourceLoadFinished(string dataSourceName, double secondsTook)
        {
            if (IsEnabled())
                WriteEvent(206, dataSourceName, secondsTook);
        }

        [Event(207, Message = "Error loading datasource {0}. Error : {1}", Opcode = EventOpcode.Info,
        Task = Tasks.DBQuery, Keywords = Keywords.Page, Level = EventLevel.Error)]
        public void DatasourceLoadError(string dataSourceName, string errorText)
        {
            if (IsEnabled())
                WriteEvent(207, dataSourceName, errorText);
        }
    }
}
