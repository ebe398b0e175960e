/*
 * Manages report export items. Their configuration is stored in datasourceExports.xml under the
 * application base directory, and a run has two stages. InitiateReportDataCreation asks the
 * backend, through PresentationServiceHelper, to start building a report, passing a write access
 * string from BlobStorage, and records the returned request id on the item. A later
 * ProcessReportData fetches the file through BlobStorage and either writes it to disk unchanged or
 * parses it as semicolon-separated text and hands the table to a named save extension. Both stages
 * write the updated item back to the XML file, so LastResult and the download timestamps survive
 * between runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DataCollection.Agent.Core.Common;
using DataCollection.Agent.Core.Contracts;
using DataCollection.Agent.Core.Common.Instrumentation;
using DataCollection.Agent.Core.Contracts.ReportingModule;
using System.Linq;
using Newtonsoft.Json;
using DataCollection.Agent.Core.Services.Extensions;
using System.Data;
using System.Threading.Tasks;
using System.Diagnostics;

namespace DataCollection.Agent.Core.Services
{
    public class Reports
    {
        public Reports()
        {

        }

        /// <summary>
        /// Returns an empty list when the file does not exist or loads no items. Otherwise it
        /// returns the items sorted by ReportName.
        /// </summary>
        public List<DatasourceExportItem> GetConfiguration()
        {
            List<DatasourceExportItem> datasourceExportConfigurations = new List<DatasourceExportItem>();
            string MyXmlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"datasourceExports.xml");
            if (File.Exists(MyXmlPath))
            {
                var MyConfig = new DatasourceExportConfiguration();
                MyConfig.Load(MyXmlPath);
                if (MyConfig.Items != null)
                {
                    datasourceExportConfigurations = MyConfig.Items.OrderBy(p => p.ReportName).ToList();
                }
            }

            return datasourceExportConfigurations;
        }

        /// <summary>
        /// Loads the whole file, applies every item in order and saves once. Because each call
        /// reloads the file, it works on the file's content at call time, not on what an earlier
        /// GetConfiguration returned.
        /// </summary>
        public void AddOrUpdateConfiguration(List<DatasourceExportItem> datasourceExportConfigurations)
        {
            string MyXmlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"datasourceExports.xml");

            var MyConfig = new DatasourceExportConfiguration();
            MyConfig.Load(MyXmlPath);
            foreach (DatasourceExportItem MyDatasourceExportItem in datasourceExportConfigurations)
            {
                MyConfig.AddOrUpdate(MyDatasourceExportItem);
            }
            MyConfig.Save(MyXmlPath);
        }

        public bool RemoveConfiguration(Guid datasourceExportConfigurationId)
        {
            bool MyResult = false;
            string MyXmlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"datasourceExports.xml");
            var MyConfig = new DatasourceExportConfiguration();
            MyConfig.Load(MyXmlPath);
            // The file is saved whether or not an item with this id was removed. The return value
            // tells the caller which case occurred.
            MyResult = MyConfig.Remove(datasourceExportConfigurationId);
            MyConfig.Save(MyXmlPath);
            return MyResult;
        }

        public async Task<ServiceResult<List<ReportItem>>> GetReports()
        {
            PresentationServiceHelper MyPresentationServiceHelper = PresentationServiceHelper.Instance;
            // An empty reply, as returned when no connection could be set up, deserializes to
            // null. Callers must therefore expect a null result as well as an error result.
            string MyReponse = await MyPresentationServiceHelper.Get("DatasourceExport");

            return JsonConvert.DeserializeObject<ServiceResult<List<ReportItem>>>(MyReponse);
        }

        public async Task<DatasourceExportItem> InitiateReportDataCreation(DatasourceExportItem datasourceExportItem)
        {
            BlobStorage MyBlobStorage = new BlobStorage();
            string MySas = await MyBlobStorage.GetSharedAccessString("write", "", 30);

            // The request body is a flat JSON object with three string fields, for example
            // {"reporturi":..., "outputformat":..., "sharedaccessstring":...}. The key names are
            // fixed here.
            Dictionary<string, string> ContentAsObject = new Dictionary<string, string>();
            ContentAsObject.Add("reporturi", datasourceExportItem.ReportPath);
            ContentAsObject.Add("outputformat", datasourceExportItem.JaspersoftExportOption);
            ContentAsObject.Add("sharedaccessstring", MySas);
            string ContentAsString = JsonConvert.SerializeObject(ContentAsObject);

            PresentationServiceHelper MyPresentationServiceHelper = PresentationServiceHelper.Instance;
            // Post throws when the backend answers with an error status. In that case the update
            // below is skipped and the exception reaches the caller.
            string MyReponse = await MyPresentationServiceHelper.Post("DatasourceExport", ContentAsString);
            // An empty answer deserializes to null and leaves the item as it was.
            var MyServiceResult = JsonConvert.DeserializeObject<ServiceResult<ReportCreationInformation>>(MyReponse);
            if (MyServiceResult != null && MyServiceResult.ErrorCode == 0)
            {
                // The backend's RequestId becomes the download blob name. DownloadFinishedOn is
                // reset to DateTime.MinValue, so the item shows as started but not finished until
                // ProcessReportData saves the file.
                datasourceExportItem.DownloadBlobname = MyServiceResult.Data.RequestId;
                datasourceExportItem.DownloadStartOn = DateTime.UtcNow;
                datasourceExportItem.DownloadFinishedOn = DateTime.MinValue;
                datasourceExportItem.LastResult = "Report creation initiated";

                // The item is saved to the file right away, so the request id is kept until the
                // item is processed.
                AddOrUpdateConfiguration(new List<DatasourceExportItem>() { datasourceExportItem });
            }

            return datasourceExportItem;
        }


        /// <summary>
        /// Returns true whenever the blob was fetched, even if saving it afterwards failed. The
        /// outcome of the save shows only in the item's LastResult and DownloadFinishedOn.
        /// </summary>
        public async Task<bool> ProcessReportData(DatasourceExportItem datasourceExportItem)
        {
            bool MyResult = false;
            DataCollectionAgentEventSource.Log.ProcessingOfDataSourceExportItemStarted(datasourceExportItem.ReportName);

            Stopwatch MyStopwatch = new Stopwatch();
            MyStopwatch.Start();

            BlobStorage MyBlobStorage = new BlobStorage();
            ServiceResult<Stream> MyBlobStorageResult = await MyBlobStorage.GetFileFromAzureBlob(datasourceExportItem);

            if (MyBlobStorageResult.ErrorCode == 0)
            {
                if (datasourceExportItem.PostProcessData)
                {
                    SaveUsingExtension(datasourceExportItem, MyBlobStorageResult.Data);
                }
                else
                {
                    SaveAsIs(datasourceExportItem, MyBlobStorageResult.Data);
                }
                // The stream is disposed here, after whichever save method ran, because neither
                // save method disposes it.
                MyBlobStorageResult.Data.Dispose();
                MyResult = true;
            }
            else
            {
                datasourceExportItem.LastResult = MyBlobStorageResult.ErrorMessage;
                string MyMessage = string.Format("We are unable to retrieve the requested file. It's possible the file is not yet present, but will be during the next run. We actual error was : {0}", MyBlobStorageResult.ErrorMessage);
                DataCollectionAgentEventSource.Log.Failure(MyMessage);
            }

            // The item is saved on both branches, so a fetch error recorded in LastResult is kept
            // just as a successful result is.
            AddOrUpdateConfiguration(new List<DatasourceExportItem>() { datasourceExportItem });

            MyStopwatch.Stop();
            DataCollectionAgentEventSource.Log.ProcessingOfDataSourceExportItemFinished(datasourceExportItem.ReportName, MyStopwatch.Elapsed.TotalSeconds);
            return MyResult;
        }

        private bool SaveAsIs(DatasourceExportItem datasourceExportItem, Stream data)
        {
            bool MyResult = false;
            DataCollectionAgentEventSource.Log.Informational(string.Format("Report {0} is configured to save to disk as-is.", datasourceExportItem.ReportName));
            // The target directory must already exist. It is not created, and a missing one is
            // recorded as an invalid save location.
            if (Directory.Exists(datasourceExportItem.JaspersoftExportLocation))
            {
                // The file name is the report name with the export option as extension: report
                // "Sales" with option "csv" gives Sales.csv. FileMode.Create overwrites a file of
                // that name left by an earlier run.
                string MyFilename = string.Format("{0}.{1}", datasourceExportItem.ReportName, datasourceExportItem.JaspersoftExportOption);
                string MySaveLocation = Path.Combine(datasourceExportItem.JaspersoftExportLocation, MyFilename);
                try
                {
                    using (FileStream MyFileStream = new FileStream(MySaveLocation, FileMode.Create, FileAccess.Write))
                    {
                        data.CopyTo(MyFileStream);
                    }

                    datasourceExportItem.DownloadFinishedOn = DateTime.UtcNow;
                    datasourceExportItem.LastResult = string.Format("Download completed, stored file {0}", MySaveLocation);
                    DataCollectionAgentEventSource.Log.Informational(string.Format("Report {0} saved to {1}", datasourceExportItem.ReportName, MySaveLocation));
                    MyResult = true;
                }
                catch (Exception ex)
                {
                    datasourceExportItem.LastResult = ex.Message;
                    DataCollectionAgentEventSource.Log.Failure(ex.Message);
                }
            }
            else
            {
                string MyMessage = string.Format("Invalid save location {0}", datasourceExportItem.JaspersoftExportLocation);
                datasourceExportItem.LastResult = MyMessage;
                DataCollectionAgentEventSource.Log.Failure(MyMessage);
            }

            return MyResult;
        }

        private bool SaveUsingExtension(DatasourceExportItem datasourceExportItem, Stream data)
        {
            bool MyResult = false;
            DataCollectionAgentEventSource.Log.Informational(string.Format("Report {0} is configured to use postprocess extension", datasourceExportItem.ReportName));
            // With no extension name set, nothing is saved, false is returned and LastResult is
            // left as it was.
            if (!string.IsNullOrEmpty(datasourceExportItem.SaveExtension))
            {
                //Convert stream to datatable
                DataCollectionAgentEventSource.Log.Informational(string.Format("Postprocessing result using extension {0}", datasourceExportItem.SaveExtension));

                SaveExtensions MyExtensions = new SaveExtensions();
                List<KeyValuePair<string, string>> MyParameters = new List<KeyValuePair<string, string>>();
                if (datasourceExportItem.SaveExtensionParameters != null && datasourceExportItem.SaveExtensionParameters.Count > 0)
                {
                    // Parameters become name/value pairs in their configured order. Duplicate
                    // names are passed through as they are.
                    foreach (SaveExtensionParameter p in datasourceExportItem.SaveExtensionParameters)
                    {
                        MyParameters.Add(new KeyValuePair<string, string>(p.Name, p.Value));
                    }
                }

                try
                {
                    // Malformed data is recorded in LastResult like a failing save.
                    StreamReader MyStreamReader = new StreamReader(data);
                    DataTable MyTable = GetDataTable(MyStreamReader);

                    // ExecuteSave raises no error when no export matches the name, so reaching the
                    // next lines does not show that an extension ran.
                    MyExtensions.ExecuteSave(datasourceExportItem.SaveExtension, MyTable, MyParameters);
                    datasourceExportItem.DownloadFinishedOn = DateTime.UtcNow;
                    datasourceExportItem.LastResult = string.Format("Download & postprocess completed.");
                    MyResult = true;
                }
                catch (Exception ex)
                {
                    datasourceExportItem.LastResult = ex.Message;
                    DataCollectionAgentEventSource.Log.Failure(ex.Message);
                }

            }

            return MyResult;
        }

        /// <summary>
        /// Reads the whole stream into a table whose values are all strings. The first line gives
        /// the column names and each later line gives one row.
        /// </summary>
        private DataTable GetDataTable(StreamReader streamReader)
        {
            //Get Headers
            DataTable MyTable = new DataTable();
            // Headers are split on every semicolon, with no quote handling. A repeated header name
            // makes Columns.Add throw, and an empty stream makes ReadLine return null so this line
            // throws. The caller catches both.
            string[] MyHeaders = streamReader.ReadLine().Split(';');
            foreach (string header in MyHeaders)
            {
                MyTable.Columns.Add(header);
            }

            //Add the rows 
            while (!streamReader.EndOfStream)
            {
                // Splits only on semicolons followed by an even number of quote characters up to
                // the end of the line, that is, semicolons outside quoted fields. For example,
                // a;"b;c";d gives a, "b;c" and d, with the quotes kept in the value.
                string[] MyRows = System.Text.RegularExpressions.Regex.Split(streamReader.ReadLine(), ";(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                DataRow MyRow = MyTable.NewRow();
                // A row with fewer fields than headers leaves the remaining columns DBNull. A row
                // with more fields makes MyRow[i] throw at the first extra field.
                for (int i = 0; i < MyRows.Length; i++)
                {
                    MyRow[i] = MyRows[i];
                }
                MyTable.Rows.Add(MyRow);
            }

            return MyTable;
        }


    }
}
