using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using DataCollection.Agent.Core.Contracts.ReportingModule;

namespace DataCollection.Agent.Core.Contracts
{
    /// <summary>
    /// Defines  the interface for the DataCollection service
    /// </summary>
    [ServiceContract]
    public interface IDataCollectionAgentService
    {
        #region Data acquisition Functions
        /// <summary>
        /// Returns the current configured datasource configuration
        /// </summary>
        /// <returns>The defined datasource configuration</returns>
        [OperationContract]
        List<ZalroNorDataSourceConfigurationItem> GetDataSourceConfiguration();

        /// <summary>
        /// Method to Add or update the datasoruce configuration on the local Agent.
        /// </summary>
        /// <param name="datasourceConfigurations">The datasource configurations</param>
        [OperationContract]
        void AddOrUpdateDataSourceConfiguration(List<ZalroNorDataSourceConfigurationItem> datasourceConfigurations);

        /// <summary>
        /// Removes a datasoruce configuration
        /// </summary>
        /// <param name="datasourceConfigurationId">The datasource configuration id</param>
        [OperationContract]
        bool RemoveDataSourceConfiguration(System.Guid datasourceConfigurationId);

        /// <summary>
        /// Method to process a datasource (items)
        /// </summary>
        /// <param name="dataSourceItem">The datasourceitem to process</param>
        /// <param name="force">If true, forces the item to be processed</param>
        [OperationContract]
        Task<ServiceResult<bool>> ProcessDataSourceItem(ZalroNorDataSourceConfigurationItem dataSourceItem, bool force = false);

        /// <summary>
        /// Retry the processing of the data source
        /// </summary>
        /// <param name="dataSouceItem">The datasource item to retry</param>
        /// <returns>The process result</returns>
        [OperationContract]
        Task<ServiceResult<bool>> RetryDataSourceItem(ZalroNorDataSourceConfigurationItem dataSouceItem);

        /// <summary>
        /// Retrieves the last results from a job
        /// </summary>
        /// <param name="dataSourceItem">The datasource item</param>
        [OperationContract]
        void GetLastDataSourceItemResults(ZalroNorDataSourceConfigurationItem dataSourceItem);


        /// <summary>
        /// Gets preview data for adhoc query interface
        /// </summary>
        /// <param name="dataSourceItem">The datasoruce item</param>
        /// <returns>A datatable for a preview</returns>
        [OperationContract]
        ServiceResult<System.Data.DataTable> GetPreviewData(ZalroNorDataSourceConfigurationItem dataSourceItem);

        /// <summary>
        /// Returns the collection of datasources on the on-premises ZalroNor agent and its configured last data transfers.
        /// </summary>
        /// <returns>The datasources</returns>
        [OperationContract]
        Task<ServiceResult<List<DatasourceItem>>> GetDataSources();

        /// <summary>
        /// The dictionary collection of data providers supported by datacollector
        /// </summary>
        /// <returns>Data providers supported by agent</returns>
        [OperationContract]
        Dictionary<string,string> GetDataProviders();
        #endregion

        #region Reporting Functions
        /// <summary>
        /// Returns the configured datasourceExportConfiguration items
        /// </summary>
        /// <returns>Collection (list) of DatasourceExportConfiguration items</returns>
        [OperationContract]
        List<DatasourceExportItem> GetDatasourceExportConfigurationItems();

        /// <summary>
        /// Adds or updates the datasource export configurations
        /// </summary>
        /// <param name="datasourceExportConfigurations">The datasource export configurations</param>
        [OperationContract]
        void AddOrUpdateDataSourceExportConfigurationItems(List<DatasourceExportItem> datasourceExportConfigurations);

        /// <summary>
        /// Removes a DatasourceExportConfiguration item
        /// </summary>
        /// <param name="datasourceExportConfigurationId">The datasourceItemConfigurationId</param>
        /// <returns>True if operation succeeded</returns>
        [OperationContract]
        bool RemoveDatasourceExportConfigurationItem(System.Guid datasourceExportConfigurationId);

        /// <summary>
        /// Gets a collection of reports from the Jasper server
        /// </summary>
        /// <returns>The collection of reports</returns>
        [OperationContract]
        Task<ServiceResult<List<ReportItem>>> GetReports();

        /// <summary>
        /// Triggers creation of a report
        /// </summary>
        /// <param name="datasourceExportItem">The DatasourceExportItem to create</param>
        /// <returns>The result</returns>
        [OperationContract]
        Task<DatasourceExportItem> CreateReportData(DatasourceExportItem datasourceExportItem);

        /// <summary>
        /// Processes the transmission of the exported file by Jasper in the given storage account
        /// </summary>
        /// <param name="datasourceExportItem">The DatasourceExportItem to process</param>
        [OperationContract]
        Task<bool> ProcessReportData(DatasourceExportItem datasourceExportItem);

        /// <summary>
        /// Retrieves the available Jaapersoft extensions for saving of report content
        /// </summary>
        /// <returns>Enumerable of available file extensions supported by Jaspersoft</returns>
        [OperationContract]
        List<string> GetSaveExtensions();

        /// <summary>
        /// Retrieves the available Jaapersoft extensions parameters for saving of report content
        /// </summary>
        /// <returns>Enumerable of available file extensions parameters supported by Jaspersoft</returns>
        [OperationContract]
        List<string> GetSaveExtensionParameters(string extension);
        #endregion
    }
}
