/*
 * Keeps the data source configuration in datasources.xml beside the application and runs the
 * upload cycle for one data source. ProcessItem drives the cycle. IsFileChanged loads the source's
 * table, serializes it to XML with schema, hashes it with SHA-256 and writes a .dat snapshot only
 * when forced or when the hash differs from the stored one. IsItemUploaded sends that snapshot to
 * blob storage and deletes it, and AddDatasourceUpdateToPresentationService then reports the blob
 * to the presentation service. An unchanged source only gets a last-synced PATCH. The stored hash
 * and NextUpdateOn live on the configuration item and are written back to the XML file at the end
 * of each cycle whose table load succeeded.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Data;

using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

using System.Threading.Tasks;

using Newtonsoft.Json;

using DataCollection.Agent.Core.Common;
using DataCollection.Agent.Core.Common.Instrumentation;
using DataCollection.Agent.Core.Contracts;

using DataCollection.Agent.Core.Services.Extensions;

namespace DataCollection.Agent.Core.Services
{
    public class Datasources
    {
        /// <summary>
        /// Snapshot files are named after the data source id, so each source writes its own file in
        /// the application base directory.
        /// </summary>
        private const string m_FileTemplate = "{0}.dat";

        public Datasources()
        {

        }

        /// <summary>
        /// Returns an empty list when datasources.xml is missing or has no items; otherwise returns
        /// the items sorted by DataSourceName.
        /// </summary>
        public List<ZalroNorDataSourceConfigurationItem> GetConfiguration()
        {
            List<ZalroNorDataSourceConfigurationItem> MyResult = new List<ZalroNorDataSourceConfigurationItem>();

            string MyFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datasources.xml");
            if (File.Exists(MyFilePath))
            {
                DataSourceConfiguration MyDatasourcesConfiguration = new DataSourceConfiguration();
                MyDatasourcesConfiguration.Load(MyFilePath);
                if (MyDatasourcesConfiguration.Items != null)
                {
                    MyResult = MyDatasourcesConfiguration.Items.OrderBy(p => p.DataSourceName).ToList();
                }
            }

            return MyResult;
        }

        /// <summary>
        /// Works as read-modify-write: the file is loaded, each given item is merged through
        /// AddOrUpdate, and the whole configuration is saved back. ProcessItem uses this to persist
        /// a single item.
        /// </summary>
        public void AddOrUpdateConfiguration(List<ZalroNorDataSourceConfigurationItem> datasourceConfigurations)
        {
            string MyFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datasources.xml");

            DataSourceConfiguration MyConfiguration = new DataSourceConfiguration();
            MyConfiguration.Load(MyFilePath);

            foreach (ZalroNorDataSourceConfigurationItem MyDatasourceConfigurationItem in datasourceConfigurations)
            {
                MyConfiguration.AddOrUpdate(MyDatasourceConfigurationItem);
            }

            MyConfiguration.Save(MyFilePath);
        }

        /// <summary>
        /// Returns whatever Remove reports, and the file is saved even when nothing was removed.
        /// </summary>
        public Boolean RemoveConfiguration(Guid datasourceConfigurationId)
        {
            Boolean MyResult = false;

            string MyFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datasources.xml");

            DataSourceConfiguration MyConfiguration = new DataSourceConfiguration();
            MyConfiguration.Load(MyFilePath);
            MyResult = MyConfiguration.Remove(datasourceConfigurationId);
            MyConfiguration.Save(MyFilePath);

            return MyResult;
        }

        /// <summary>
        /// Fetches the data source list from the presentation service's Datasource resource and
        /// returns the deserialized result as it is.
        /// </summary>
        public async Task<ServiceResult<List<DatasourceItem>>> GetItems()
        {
            return JsonConvert.DeserializeObject<ServiceResult<List<DatasourceItem>>>(await PresentationServiceHelper.Instance.Get("Datasource"));
        }

        /// <summary>
        /// When neither refreshDataSource nor forceUpload is set, the method only logs and times,
        /// then returns a new result. Otherwise Data is true only when a new snapshot was uploaded
        /// and reported, or when an unchanged source was reported as synced.
        /// </summary>
        public async Task<ServiceResult<Boolean>> ProcessItem(ZalroNorDataSourceConfigurationItem dataSourceItem, Boolean refreshDataSource, Boolean forceUpload = false)
        {
            ServiceResult<bool> MyResult = new ServiceResult<bool>();
            DataCollectionAgentEventSource.Log.ProcessingOfDataSourceItemStarted(dataSourceItem.DataSourceName);

            var MyStopwatch = new Stopwatch();
            MyStopwatch.Start();

            string MyFileName = String.Format(m_FileTemplate, dataSourceItem.DataSourceId);
            string MyFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, MyFileName);

            if (refreshDataSource || forceUpload)
            {
                // Saved before IsFileChanged, which overwrites the item's hash with the new one as
                // soon as it writes a snapshot.
                string MyLastProcessedFileCRCCode = dataSourceItem.LastProcessedFileCRCCode;
                ServiceResult<bool> MyFileCreationResult = IsFileChanged(dataSourceItem, MyFilePath, refreshDataSource, forceUpload);
                if (MyFileCreationResult.ErrorCode == 0)
                {
                    // Data true means a new snapshot file was written. False means the hash
                    // matched, so nothing needs uploading.
                    if (MyFileCreationResult.Data)
                    {
                        ServiceResult<bool> MyItemUploadedResult = await this.IsItemUploaded(dataSourceItem, MyFilePath, MyFileName, refreshDataSource, forceUpload);
                        // The upload succeeded only with a zero error code and a true Data value.
                        if (MyItemUploadedResult.ErrorCode == 0 && MyItemUploadedResult.Data)
                        {
                            // The tenant setting is passed as the container name and is also sent
                            // as databaseName in the report.
                            String MyCollectionName = ConfigurationManager.AppSettings["DataCollection.Tenant"];
                            MyResult = await this.AddDatasourceUpdateToPresentationService(dataSourceItem, MyCollectionName, MyFileName, forceUpload);
                        }
                        else
                        {
                            MyResult = MyItemUploadedResult;
                        }
                    }
                    else
                    {
                        MyResult = await this.AddDatasourceLastSyncedUpdateToPresentationService(dataSourceItem);
                    }

                    // A failed upload or report keeps the previous fingerprint, so the next run
                    // uploads the snapshot again; NextUpdateOn is saved either way.
                    if (MyResult.ErrorCode != 0 || !MyResult.Data)
                    {
                        dataSourceItem.LastProcessedFileCRCCode = MyLastProcessedFileCRCCode;
                    }

                    // The item is saved only on this path, so a failed table load leaves
                    // datasources.xml untouched and only copies the error fields.
                    this.AddOrUpdateConfiguration(new List<ZalroNorDataSourceConfigurationItem> { dataSourceItem });
                }
                else
                {
                    MyResult.ErrorCode = MyFileCreationResult.ErrorCode;
                    MyResult.ErrorMessage = MyFileCreationResult.ErrorMessage;
                    MyResult.ErrorMessageExplain = MyFileCreationResult.ErrorMessageExplain;
                }
            }

            MyStopwatch.Stop();
            DataCollectionAgentEventSource.Log.ProcessingOfDataSourceItemFinished(dataSourceItem.DataSourceName, MyStopwatch.Elapsed.TotalSeconds);

            return MyResult;
        }

        /// <summary>
        /// Data is true only when a snapshot file was written, which happens when no hash is
        /// stored, forceUpload is set, or the new hash differs. A failed table load copies its
        /// error fields and leaves the item unchanged.
        /// </summary>
        private ServiceResult<Boolean> IsFileChanged(ZalroNorDataSourceConfigurationItem dataSourceItem, String filePath, Boolean refreshDataSource, Boolean forceUpload)
        {
            ServiceResult<Boolean> MyResult = new ServiceResult<bool>();

            MemoryStream MyLastProcessedMemoryStream = new MemoryStream();
            DataCollectionAgentEventSource.Log.DatasourceLoadStarted(dataSourceItem.DataSourceName);

            var MyStopwatch = new Stopwatch();
            MyStopwatch.Start();

            ServiceResult<DataTable> MyGetDataTableResult = dataSourceItem.GetDataTable(false);
            if (MyGetDataTableResult.ErrorCode == 0)
            {
                MyStopwatch.Stop();
                DataCollectionAgentEventSource.Log.DatasourceLoadFinished(dataSourceItem.DataSourceName, MyStopwatch.Elapsed.TotalSeconds);

                // The table and its schema go to memory first, so the bytes that are hashed are
                // the same bytes later written to disk.
                StreamWriter MyStreamWriter = new StreamWriter(MyLastProcessedMemoryStream, System.Text.Encoding.UTF8);
                MyGetDataTableResult.Data.WriteXml(MyStreamWriter, XmlWriteMode.WriteSchema);
                // Rewound before hashing because writing left the position at the end.
                MyLastProcessedMemoryStream.Position = 0;
                string MyFileSha256 = String.Empty;
                const int size = 1000000;
                var MyBufferedStream = new BufferedStream(MyLastProcessedMemoryStream, size);
                    
                using (var sha256Obj = new SHA256Managed())
                {
                    // BitConverter gives upper-case hex with dashes, so bytes AB 01 give AB-01.
                    // With the dashes removed and the text lowered this becomes ab01, so stored
                    // hashes are 64 lowercase characters.
                    MyFileSha256 = BitConverter.ToString(sha256Obj.ComputeHash(MyBufferedStream)).Replace("-", string.Empty).ToLower();
                }

                // The comparison is case-sensitive, so a stored hash in upper case would count as
                // changed and cause an upload.
                if (dataSourceItem.LastProcessedFileCRCCode == null ||
                    forceUpload == true ||
                    string.IsNullOrEmpty(dataSourceItem.LastProcessedFileCRCCode) ||
                    string.Compare(dataSourceItem.LastProcessedFileCRCCode, MyFileSha256, false) != 0)
                {
                    // Rewound again because hashing read the stream to its end. FileMode.Create
                    // replaces any snapshot left from an earlier run.
                    MyLastProcessedMemoryStream.Position = 0;
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                    {
                        MyLastProcessedMemoryStream.CopyTo(fileStream);
                    }

                    dataSourceItem.LastProcessedFileCRCCode = MyFileSha256;

                    MyResult.Data = true;
                }
                else
                {
                    DataCollectionAgentEventSource.Log.UploadingToBlobStorageDataSourceNotChanged(dataSourceItem.DataSourceName);
                    MyResult.Data = false;
                }
            }
            else
            {
                DataCollectionAgentEventSource.Log.DatasourceLoadError(dataSourceItem.DataSourceName, MyGetDataTableResult.ErrorMessage);
                MyResult.ErrorCode = MyGetDataTableResult.ErrorCode;
                MyResult.ErrorMessage = MyGetDataTableResult.ErrorMessage;
                MyResult.ErrorMessageExplain = MyGetDataTableResult.ErrorMessageExplain;
                MyResult.Data = false;
            }

            return MyResult;
        }

        /// <summary>
        /// Requests a write access string with no blob name, which UploadFileIntoAzureBlob treats
        /// as a container URL and appends fileName to.
        /// </summary>
        private async Task<ServiceResult<Boolean>> IsItemUploaded(ZalroNorDataSourceConfigurationItem dataSourceItem, String filePath, String fileName, Boolean refreshDataSource, Boolean forceUpload)
        {
            ServiceResult<bool> MyResult = new ServiceResult<bool>();

            DataCollectionAgentEventSource.Log.UploadingToBlobStorageStarted(dataSourceItem.DataSourceName, fileName);

            var MyStopWatch = new Stopwatch();
            MyStopWatch.Start();

            BlobStorage MyBlobStorage = new BlobStorage();
            string MySharedAccessKeyString = await MyBlobStorage.GetSharedAccessString("write");
            if (!string.IsNullOrEmpty(MySharedAccessKeyString))
            {
                if (File.Exists(filePath))
                {
                    MyResult = await MyBlobStorage.UploadFileIntoAzureBlob(filePath, MySharedAccessKeyString, fileName);
                    // An upload failure returns here, before the snapshot is deleted and before
                    // the finished event is logged, so the .dat file stays on disk.
                    if (MyResult.ErrorCode != 0 || MyResult.Data == false)
                    {
                        string MyMessage = string.Format("Unable to upload file {0} to blog storage container.", fileName);
                        DataCollectionAgentEventSource.Log.UploadingToBlobStorageFailure(fileName, MyMessage, dataSourceItem.DataSourceName);
                        return MyResult;
                    }

                    // The next run is scheduled only after a successful upload. For example,
                    // UpdateFrequency 6 sets NextUpdateOn to six hours after the current UTC time.
                    if (dataSourceItem.IsBackgroundUpdateable &&
                        dataSourceItem.UpdateFrequency > 0)
                    {
                         dataSourceItem.NextUpdateOn = DateTime.UtcNow.AddHours(Convert.ToDouble(dataSourceItem.UpdateFrequency));
                    }
                }
                else
                {
                    DataCollectionAgentEventSource.Log.Failure(string.Format("The file {0} cannot be found, unable to upload...", filePath));
                    MyResult.SetError(-1, "Upload to blob storage failed", String.Format("File not found {0}", filePath));
                }
            }
            else
            {
                DataCollectionAgentEventSource.Log.UploadingToBlobStorageFailure(fileName, "No SharedAccessKey retrieved", dataSourceItem.DataSourceName);
                MyResult.SetError(-1, "Unable to retrieve SharedAccessKey for upload", "");
            }

            // Reached after a successful upload, a missing access string or a missing file, and
            // the snapshot is removed in each of these cases.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            MyStopWatch.Stop();
            DataCollectionAgentEventSource.Log.UploadingToBlobStorageFinished(dataSourceItem.DataSourceName, fileName, MyStopWatch.Elapsed.TotalSeconds);

            return MyResult;
        }

        /// <summary>
        /// All values are sent as strings. IndexedFields ["id","name"] becomes "id;name", booleans
        /// become True or False, and serviceVersion is the file version of the executing assembly.
        /// </summary>
        private async Task<ServiceResult<Boolean>> AddDatasourceUpdateToPresentationService(ZalroNorDataSourceConfigurationItem dataSourceItem, String containerName, String fileName, Boolean forceUpload)
        {
            ServiceResult<bool> MyResult = new ServiceResult<bool>();

            FileVersionInfo MyAssemblyFileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            String MyData = JsonConvert.SerializeObject(new Dictionary<String, String>
            {
                { "databaseName", ConfigurationManager.AppSettings["DataCollection.Tenant"] },
                { "collectionName", dataSourceItem.TargetZalroNorCollection },
                { "blobContainerName", containerName },
                { "blobFileName", fileName },
                { "indexedFields", String.Join(";", dataSourceItem.IndexedFields) },
                { "dropBeforeLoad", dataSourceItem.DropBeforeLoad.ToString() },
                { "forceUpload", forceUpload.ToString() },
                { "serviceVersion", MyAssemblyFileVersionInfo.FileVersion}
            });

            // A nonzero error code in the answer is passed on; an empty answer counts as accepted.
            ServiceResult<bool> MyPostResult = JsonConvert.DeserializeObject<ServiceResult<bool>>(await PresentationServiceHelper.Instance.Post("Datasource", MyData));
            if (MyPostResult != null && MyPostResult.ErrorCode != 0)
            {
                return MyPostResult;
            }

            MyResult.Data = true;

            return MyResult;
        }

        /// <summary>
        /// Sends only the collection name as a PATCH and ignores the answer, so Data is true
        /// whenever the call completes without an exception.
        /// </summary>
        private async Task<ServiceResult<Boolean>> AddDatasourceLastSyncedUpdateToPresentationService(ZalroNorDataSourceConfigurationItem dataSourceItem)
        {
            ServiceResult<bool> MyResult = new ServiceResult<bool>();

            String MyData = JsonConvert.SerializeObject(new Dictionary<String, String>
            {
                { "collectionName", dataSourceItem.TargetZalroNorCollection }
            });

            await PresentationServiceHelper.Instance.Patch("Datasource", MyData);

            MyResult.Data = true;

            return MyResult;
        }
    }
}
