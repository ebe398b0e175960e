/*
 * Exposes the agent's operations as one service that forwards each call to a worker class:
 * Datasources for data source configuration and processing, Reports for export configuration and
 * report runs, SaveExtensions for the plug-in save targets, DataProviders for the provider list,
 * and the shared PresentationServiceHelper singleton for the backend connection. Every method
 * builds a new worker object per call, so the service keeps no state between calls. Anything
 * lasting lives in what those workers load and save, or in the helper's static HTTP client.
 */
using DataCollection.Agent.Core.Common;
using DataCollection.Agent.Core.Contracts;
using System;
using System.Collections.Generic;
using DataCollection.Agent.Core.Services.Extensions;
using System.Data;
using System.Threading.Tasks;

namespace DataCollection.Agent.Core.Services
{
    public class DataCollectionAgentService : IDataCollectionAgentService
    {
        /// <summary>
        /// Reading Instance already runs InitializeConnection once, in the helper's constructor.
        /// This second call returns true at once if that attempt succeeded, and otherwise tries
        /// again. Its result is dropped, so a failed setup is not reported here, and later requests
        /// retry it.
        /// </summary>
        public void Connect()
        {
            PresentationServiceHelper.Instance.InitializeConnection();
        }

        #region Datasource
        public List<ZalroNorDataSourceConfigurationItem> GetDataSourceConfiguration()
        {
            Datasources MyDatasources = new Datasources();
            return MyDatasources.GetConfiguration();
        }

        public void AddOrUpdateDataSourceConfiguration(List<ZalroNorDataSourceConfigurationItem> datasourceConfigurations)
        {
            Datasources MyDatasources = new Datasources();
            MyDatasources.AddOrUpdateConfiguration(datasourceConfigurations);
        }

        public bool RemoveDataSourceConfiguration(Guid datasourceConfigurationId)
        {
            Datasources MyDatasources = new Datasources();
            return MyDatasources.RemoveConfiguration(datasourceConfigurationId);
        }

        /// <summary>
        /// The second argument is true for a normal run and false for a retry; forceUpload is
        /// passed through unchanged, and a retry forces the upload.
        /// </summary>
        public async Task<ServiceResult<bool>> ProcessDataSourceItem(ZalroNorDataSourceConfigurationItem dataSourceItem, bool forceUpload = false)
        {
            Datasources MyDatasources = new Datasources();
            return await MyDatasources.ProcessItem(dataSourceItem, true, forceUpload);
        }

        /// <summary>
        /// Calls ProcessItem with the retry flag and a forced upload. Unlike ProcessDataSourceItem,
        /// the caller cannot turn the forced upload off.
        /// </summary>
        public async Task<ServiceResult<bool>> RetryDataSourceItem(ZalroNorDataSourceConfigurationItem dataSourceItem)
        {
            Datasources MyDatasources = new Datasources();
            return await MyDatasources.ProcessItem(dataSourceItem, false, true);
        }

        public void GetLastDataSourceItemResults(ZalroNorDataSourceConfigurationItem dataSourceItem)
        {
        }

        /// <summary>
        /// Goes straight to the item's GetDataTable extension with true rather than through
        /// Datasources, so no Datasources instance is created for a preview.
        /// </summary>
        public ServiceResult<DataTable> GetPreviewData(ZalroNorDataSourceConfigurationItem dataSourceItem)
        {
            return dataSourceItem.GetDataTable(true);
        }
        #endregion Datasource

        #region DataProvider
        public async Task<ServiceResult<List<DatasourceItem>>> GetDataSources()
        {
            Datasources MyDatasources = new Datasources();
            return await MyDatasources.GetItems();
        }
        public Dictionary<string, string> GetDataProviders()
        {
            return DataProviders.Get();
        }
        #endregion DataProvider

        #region DataSourceExport
        public List<DatasourceExportItem> GetDatasourceExportConfigurationItems()
        {
            Reports MyReports = new Reports();
            return MyReports.GetConfiguration();
        }

        public void AddOrUpdateDataSourceExportConfigurationItems(List<DatasourceExportItem> datasourceExportConfigurations)
        {
            Reports MyReports = new Reports();
            MyReports.AddOrUpdateConfiguration(datasourceExportConfigurations);
        }

        public bool RemoveDatasourceExportConfigurationItem(Guid datasourceExportConfigurationId)
        {
            Reports MyReports = new Reports();
            return MyReports.RemoveConfiguration(datasourceExportConfigurationId);
        }

        public async Task<ServiceResult<List<ReportItem>>> GetReports()
        {
            Reports MyReports = new Reports();
            return await MyReports.GetReports();
        }

        /// <summary>
        /// Returns the item after Reports has recorded the backend request on it. When the backend
        /// reports an error code, the item comes back unchanged.
        /// </summary>
        public async Task<DatasourceExportItem> CreateReportData(DatasourceExportItem datasourceExportItem)
        {
            Reports MyReports = new Reports();
            return await MyReports.InitiateReportDataCreation(datasourceExportItem);
        }

        public async Task<bool> ProcessReportData(DatasourceExportItem datasourceExportItem)
        {
            Reports MyReports = new Reports();
            return await MyReports.ProcessReportData(datasourceExportItem);
        }

        /// <summary>
        /// Both extension methods scan the Extensions folder afresh on every call, so the result
        /// reflects the folder's content at the time of the call.
        /// </summary>
        public List<string> GetSaveExtensions()
        {
            SaveExtensions MyExtensions = new SaveExtensions();
            return MyExtensions.Get();
        }

        public List<string> GetSaveExtensionParameters(string extension)
        {
            SaveExtensions MyExtensions = new SaveExtensions();
            return MyExtensions.GetParameters(extension);
        }

        #endregion DataSourceExport

    }
}
