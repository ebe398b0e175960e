/*
 * Runs a Windows service that hosts the agent's WCF service and periodically drives data source
 * imports and report exports. OnStart opens a ServiceHost for DataCollectionAgentService and
 * starts a timer whose first tick, after 15 seconds, sets up file logging. That tick then switches
 * the timer to a 10-minute refresh handler and runs the first refresh at once. Each refresh runs
 * imports and then exports, each through a fresh DataCollectionAgentService instance. OnStop
 * closes the host and disposes the timer so that a later OnStart builds new ones.
 */
using DataCollection.Agent.Core.Common.Instrumentation;
using DataCollection.Agent.Core.Contracts;
using DataCollection.Agent.Core.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Timers;


namespace DataCollection.Agent.Host.WindowsService
{
    public class DataCollectionWindowsService : ServiceBase
    {
        /// <summary>
        /// Holds the WCF host from OnStart until OnStop; it is null while the service is stopped.
        /// </summary>
        ServiceHost m_ServiceHost;
        /// <summary>
        /// Shared by the one-time startup handler and the recurring refresh handler; which of the
        /// two is subscribed changes after the first tick.
        /// </summary>
        Timer m_RefreshTimer = null;
        private IContainer components = null;
        private EventLog eventLog1;

        /// <summary>
        /// InitializeComponent must run first because it creates eventLog1, which the lines below
        /// configure.
        /// </summary>
        public DataCollectionWindowsService()
        {
            InitializeComponent();

            // Registers an event source of this name, writing to a custom log of the same name,
            // only if it is not already registered.
            if (!EventLog.SourceExists("ZalroNor DataCollection"))
            {
                EventLog.CreateEventSource("ZalroNor DataCollection", "ZalroNor DataCollection");
            }
            eventLog1.Source = "ZalroNor DataCollection";
            eventLog1.Log = "ZalroNor DataCollection";
        }

        protected override void OnStart(string[] args)
        {
            eventLog1.WriteEntry("Starting: ZalroNor DataCollection");

            // Closes any host left from an earlier start so that two hosts never stay open at
            // once.
            if (m_ServiceHost != null)
            {
                m_ServiceHost.Close();
            }
            m_ServiceHost = new ServiceHost(typeof(DataCollectionAgentService));
            m_ServiceHost.Open();

            this.m_RefreshTimer = new System.Timers.Timer(15000); // after 15 seconds to allow the OData Service to start.
            this.m_RefreshTimer.AutoReset = true;
            this.m_RefreshTimer.Enabled = true;
            this.m_RefreshTimer.Elapsed += m_RefreshTimer_Initial;            
            this.m_RefreshTimer.Start();
        }

        /// <summary>
        /// Runs once on the first tick, on a thread-pool thread. It creates a LogFiles folder next
        /// to the entry assembly and starts the flat-file logger there, then turns the timer into
        /// the 10-minute refresh timer.
        /// </summary>
        private void m_RefreshTimer_Initial(object sender, ElapsedEventArgs e)
        {
            // Setup the logging
            string exepath = Assembly.GetEntryAssembly().Location;
            string compath = Path.GetDirectoryName(exepath);
            string logfileloc = Path.Combine(compath, @"LogFiles");
            if (!Directory.Exists(logfileloc))
            {
                Directory.CreateDirectory(logfileloc);
            }

            FlatFileLogger.Logger.Start(System.IO.Path.Combine(logfileloc, "ServiceLogfile.txt"));

            // Set the time interval to every 10 minutes and hook our regular refresh code to the ticker.
            this.m_RefreshTimer.Interval = 600000;
            // Unsubscribing before subscribing keeps the startup work from running again and
            // ensures that each later tick calls only the refresh handler.
            this.m_RefreshTimer.Elapsed -= m_RefreshTimer_Initial;
            this.m_RefreshTimer.Elapsed += m_RefreshTimer_Elapsed;
            // Called directly so the first refresh happens now rather than 10 minutes later.
            this.m_RefreshTimer_Elapsed(sender, e); // kick of the first elapsed event.
        }

        /// <summary>
        /// Imports are awaited before exports start, so within one tick they never overlap.
        /// </summary>
        private async void m_RefreshTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DataCollectionAgentEventSource.Log.WindowsServiceRefreshTimerElapsed(); 

            await ProcessDatasourceImport();
            await ProcessDatasourceExport();
        }

        /// <summary>
        /// Returns whether the last item that needed an update reported Successful. It returns
        /// false if no item was due or if the call for that item threw.
        /// </summary>
        private async Task<bool> ProcessDatasourceImport()
        {
            bool MyResult = false;

            DataCollectionAgentService MyDataCollectionService = new DataCollectionAgentService();
            List<ZalroNorDataSourceConfigurationItem> MyItems = MyDataCollectionService.GetDataSourceConfiguration();
            foreach (ZalroNorDataSourceConfigurationItem MyDataSourceItem in MyItems.Where(x => x.IsBackgroundUpdateable))
            {
                bool IsUpdateRequired = false;

                // Validate threshhold of 672 hours for downloads (maximum normal refresh schedule every 4 weeks)
                if (MyDataSourceItem.UpdateFrequency > 672)
                {
                    // Example: 1440 becomes 1440 / 60 = 24 hours, and 50000 becomes 833, which is
                    // capped at 672. The Max keeps the result at 2 or more.
                    int MaximumFrequency = Math.Min((MyDataSourceItem.UpdateFrequency / 60 ), 672);
                    MyDataSourceItem.UpdateFrequency = Math.Max(MaximumFrequency, 2);
                }

                // The next due time is moved forward before the item is processed, so an item
                // whose processing fails waits a full UpdateFrequency before its next attempt.
                if (MyDataSourceItem.NextUpdateOn <= DateTime.UtcNow)
                {
                    MyDataSourceItem.NextUpdateOn = DateTime.UtcNow.AddHours(MyDataSourceItem.UpdateFrequency);
                    IsUpdateRequired = true;
                }

                if (IsUpdateRequired)
                {
                    DataCollectionAgentEventSource.Log.WindowsServiceDataSourceItemRequiredRefresh(MyDataSourceItem.DataSourceName);
                    try
                    {
                        ServiceResult<bool> result = await MyDataCollectionService.ProcessDataSourceItem(MyDataSourceItem, false);
                        MyResult = (result.ErrorCode == (int)MethodResultState.Successful);
                    }
                    catch (Exception e)
                    {
                        // The message includes the inner exception's message when there is one.
                        // The error is logged, and the loop goes on to the next item.
                        string ErrorMessage = string.Empty;
                        if (e.InnerException != null)
                        {
                            ErrorMessage = string.Format("An error during Import of item {0}. Error : {1}. InnerException {2}", MyDataSourceItem.DataSourceName, e.Message, e.InnerException.Message);
                        }
                        else 
                        { 
                            ErrorMessage = string.Format("An error during Import of item {0}. Error : {1}", MyDataSourceItem.DataSourceName, e.Message);
                        }
                        DataCollectionAgentEventSource.Log.Failure(ErrorMessage);
                    }                    
                }                
            }

            return MyResult;
        }

        /// <summary>
        /// Each export item follows one of two paths. When its download time has come, new report
        /// data is created. Otherwise, if an earlier creation started a download that never
        /// finished, that pending result is processed.
        /// </summary>
        private async Task<bool> ProcessDatasourceExport()
        {
            bool MyResult = false;

            DataCollectionAgentService MyDataCollectionService = new DataCollectionAgentService();
            List<DatasourceExportItem> MyItems = MyDataCollectionService.GetDatasourceExportConfigurationItems();
            foreach (DatasourceExportItem MyDatasourceExportItem in MyItems.Where(x => x.IsBackgroundDownloadable))
            {
                bool IsDataCreationAllowed = false;
                bool IsUpdateRequired = false;

                // Validate threshhold of 672 hours for downloads (maximum normal refresh schedule every 4 weeks)
                if (MyDatasourceExportItem.UpdateFrequency > 672)
                {
                    int MaximumFrequency = Math.Min((MyDatasourceExportItem.UpdateFrequency / 60), 672);
                    MyDatasourceExportItem.UpdateFrequency = Math.Max(MaximumFrequency, 2);
                }

                // Check if the data was created, but the result not downloaded yet
                if ((MyDatasourceExportItem.DownloadStartOn != DateTime.MinValue) && (MyDatasourceExportItem.DownloadFinishedOn == DateTime.MinValue))
                {
                    IsUpdateRequired = true;
                }

                if (MyDatasourceExportItem.IsBackgroundDownloadable)
                {
                    DateTime MyNextDownloadDateTime = MyDatasourceExportItem.NextDownloadOn;
                    if (MyNextDownloadDateTime <= DateTime.UtcNow)
                    {
                        // The next download time moves forward by UpdateFrequency hours before
                        // CreateReportData runs, so a failure does not bring a retry on the next
                        // tick.
                        MyDatasourceExportItem.NextDownloadOn = DateTime.UtcNow.AddHours(MyDatasourceExportItem.UpdateFrequency);
                        IsDataCreationAllowed = true;
                    }
                }

                try
                {
                    // Creation takes precedence: when both flags are set, only CreateReportData
                    // runs on this tick.
                    if (IsDataCreationAllowed)
                    {
                        DataCollectionAgentEventSource.Log.WindowsServiceDataSourceExportItemCreationRequested(MyDatasourceExportItem.ReportName);
                        await MyDataCollectionService.CreateReportData(MyDatasourceExportItem);
                    }
                    else if (IsUpdateRequired)
                    {
                        DataCollectionAgentEventSource.Log.WindowsServiceDataSourceExportItemRequiredRefresh(MyDatasourceExportItem.ReportName);
                        await MyDataCollectionService.ProcessReportData(MyDatasourceExportItem);
                    }
                }
                catch (Exception e)
                {
                    string ErrorMessage = string.Empty;
                    if (e.InnerException != null)
                    {
                        ErrorMessage = string.Format("An error during Export of item {0}. Error : {1}. InnerException {2}", MyDatasourceExportItem.DataSourceExportName, e.Message, e.InnerException.Message);
                    }
                    else
                    {
                        ErrorMessage = string.Format("An error during Export of item {0}. Error : {1}.", MyDatasourceExportItem.DataSourceExportName, e.Message);
                    }
                    DataCollectionAgentEventSource.Log.Failure(ErrorMessage);
                }                
            }
            
            return MyResult;
        }

        /// <summary>
        /// Closes the WCF host and stops the refresh timer; OnStart opens and sets new ones.
        /// </summary>
        protected override void OnStop()
        {
            eventLog1.WriteEntry("Stopping: ZalroNor DataCollection");

            if (m_ServiceHost != null)
            {
                m_ServiceHost.Close();
                m_ServiceHost = null;
            }

            if (m_RefreshTimer != null)
            {
                m_RefreshTimer.Dispose();
                m_RefreshTimer = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates eventLog1 inside BeginInit and EndInit and sets the service name under which the
        /// service control manager runs it.
        /// </summary>
        private void InitializeComponent()
        {
            this.eventLog1 = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).BeginInit();
            this.ServiceName = "DataCollectionAgentService";
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).EndInit();
        }
    }
}
