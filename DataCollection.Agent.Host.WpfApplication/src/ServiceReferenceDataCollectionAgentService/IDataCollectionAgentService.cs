namespace DataCollection.Agent.Host.WpfApplication.ServiceReferenceDataCollectionAgentService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReferenceDataCollectionAgentService.IDataCollectionAgentService")]
    public interface IDataCollectionAgentService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/GetDataSourceConfiguration", ReplyAction="http://tempuri.org/IDataCollectionAgentService/GetDataSourceConfigurationResponse")]
        System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem> GetDataSourceConfiguration();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/GetDataSourceConfiguration", ReplyAction="http://tempuri.org/IDataCollectionAgentService/GetDataSourceConfigurationResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem>> GetDataSourceConfigurationAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/AddOrUpdateDataSourceConfiguration", ReplyAction="http://tempuri.org/IDataCollectionAgentService/AddOrUpdateDataSourceConfigurationRes" +
            "ponse")]
        void AddOrUpdateDataSourceConfiguration(System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem> datasourceConfigurations);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/AddOrUpdateDataSourceConfiguration", ReplyAction="http://tempuri.org/IDataCollectionAgentService/AddOrUpdateDataSourceConfigurationRes" +
            "ponse")]
        System.Threading.Tasks.Task AddOrUpdateDataSourceConfigurationAsync(System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem> datasourceConfigurations);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/RemoveDataSourceConfiguration", ReplyAction="http://tempuri.org/IDataCollectionAgentService/RemoveDataSourceConfigurationRespo" +
            "nse")]
        bool RemoveDataSourceConfiguration(System.Guid datasourceConfigurationId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/RemoveDataSourceConfiguration", ReplyAction="http://tempuri.org/IDataCollectionAgentService/RemoveDataSourceConfigurationRespo" +
            "nse")]
        System.Threading.Tasks.Task<bool> RemoveDataSourceConfigurationAsync(System.Guid datasourceConfigurationId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/ProcessDataSourceItem", ReplyAction="http://tempuri.org/IDataCollectionAgentService/ProcessDataSourceItemResponse")]
        DataCollection.Agent.Core.Contracts.ServiceResult<bool> ProcessDataSourceItem(DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem dataSourceItem, bool force);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/ProcessDataSourceItem", ReplyAction="http://tempuri.org/IDataCollectionAgentService/ProcessDataSourceItemResponse")]
        System.Threading.Tasks.Task<DataCollection.Agent.Core.Contracts.ServiceResult<bool>> ProcessDataSourceItemAsync(DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem dataSourceItem, bool force);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/RetryDataSourceItem", ReplyAction="http://tempuri.org/IDataCollectionAgentService/RetryDataSourceItemResponse")]
        DataCollection.Agent.Core.Contracts.ServiceResult<bool> RetryDataSourceItem(DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem dataSouceItem);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/RetryDataSourceItem", ReplyAction="http://tempuri.org/IDataCollectionAgentService/RetryDataSourceItemResponse")]
        System.Threading.Tasks.Task<DataCollection.Agent.Core.Contracts.ServiceResult<bool>> RetryDataSourceItemAsync(DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem dataSouceItem);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/GetLastDataSourceItemResults", ReplyAction="http://tempuri.org/IDataCollectionAgentService/GetLastDataSourceItemResultsRespons" +
            "e")]
        void GetLastDataSourceItemResults(DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem dataSourceItem);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/GetLastDataSourceItemResults", ReplyAction="http://tempuri.org/IDataCollectionAgentService/GetLastDataSourceItemResultsRespons" +
            "e")]
        System.Threading.Tasks.Task GetLastDataSourceItemResultsAsync(DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem dataSourceItem);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/GetPreviewData", ReplyAction="http://tempuri.org/IDataCollectionAgentService/GetPreviewDataResponse")]
        DataCollection.Agent.Core.Contracts.ServiceResult<System.Data.DataTable> GetPreviewData(DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem dataSourceItem);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/GetPreviewData", ReplyAction="http://tempuri.org/IDataCollectionAgentService/GetPreviewDataResponse")]
        System.Threading.Tasks.Task<DataCollection.Agent.Core.Contracts.ServiceResult<System.Data.DataTable>> GetPreviewDataAsync(DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem dataSourceItem);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/GetDataSources", ReplyAction="http://tempuri.org/IDataCollectionAgentService/GetDataSourcesResponse")]
        DataCollection.Agent.Core.Contracts.ServiceResult<System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.DatasourceItem>> GetDataSources();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/GetDataSources", ReplyAction="http://tempuri.org/IDataCollectionAgentService/GetDataSourcesResponse")]
        System.Threading.Tasks.Task<DataCollection.Agent.Core.Contracts.ServiceResult<System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.DatasourceItem>>> GetDataSourcesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/GetDataProviders", ReplyAction="http://tempuri.org/IDataCollectionAgentService/GetDataProvidersResponse")]
        System.Collections.Generic.Dictionary<string, string> GetDataProviders();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/GetDataProviders", ReplyAction="http://tempuri.org/IDataCollectionAgentService/GetDataProvidersResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, string>> GetDataProvidersAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/GetDatasourceExportConfigurationItems", ReplyAction="http://tempuri.org/IDataCollectionAgentService/GetDatasourceExportConfigurationIt" +
            "emsResponse")]
        System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.DatasourceExportItem> GetDatasourceExportConfigurationItems();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/GetDatasourceExportConfigurationItems", ReplyAction="http://tempuri.org/IDataCollectionAgentService/GetDatasourceExportConfigurationIt" +
            "emsResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.DatasourceExportItem>> GetDatasourceExportConfigurationItemsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/AddOrUpdateDataSourceExportConfigurationItems", ReplyAction="http://tempuri.org/IDataCollectionAgentService/AddOrUpdateDataSourceExportCo" +
            "nfigurationItemsResponse")]
        void AddOrUpdateDataSourceExportConfigurationItems(System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.DatasourceExportItem> datasourceExportConfigurations);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/AddOrUpdateDataSourceExportConfigurationItems", ReplyAction="http://tempuri.org/IDataCollectionAgentService/AddOrUpdateDataSourceExportCo" +
            "nfigurationItemsResponse")]
        System.Threading.Tasks.Task AddOrUpdateDataSourceExportConfigurationItemsAsync(System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.DatasourceExportItem> datasourceExportConfigurations);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/RemoveDatasourceExportConfigurationItem", ReplyAction="http://tempuri.org/IDataCollectionAgentService/RemoveDatasourceExportConfigurat" +
            "ionItemResponse")]
        bool RemoveDatasourceExportConfigurationItem(System.Guid datasourceExportConfigurationId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/RemoveDatasourceExportConfigurationItem", ReplyAction="http://tempuri.org/IDataCollectionAgentService/RemoveDatasourceExportConfigurat" +
            "ionItemResponse")]
        System.Threading.Tasks.Task<bool> RemoveDatasourceExportConfigurationItemAsync(System.Guid datasourceExportConfigurationId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/GetReports", ReplyAction="http://tempuri.org/IDataCollectionAgentService/GetReportsResponse")]
        DataCollection.Agent.Core.Contracts.ServiceResult<System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.ReportItem>> GetReports();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/GetReports", ReplyAction="http://tempuri.org/IDataCollectionAgentService/GetReportsResponse")]
        System.Threading.Tasks.Task<DataCollection.Agent.Core.Contracts.ServiceResult<System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.ReportItem>>> GetReportsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/CreateReportData", ReplyAction="http://tempuri.org/IDataCollectionAgentService/CreateReportDataResponse")]
        DataCollection.Agent.Core.Contracts.DatasourceExportItem CreateReportData(DataCollection.Agent.Core.Contracts.DatasourceExportItem datasourceExportItem);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/CreateReportData", ReplyAction="http://tempuri.org/IDataCollectionAgentService/CreateReportDataResponse")]
        System.Threading.Tasks.Task<DataCollection.Agent.Core.Contracts.DatasourceExportItem> CreateReportDataAsync(DataCollection.Agent.Core.Contracts.DatasourceExportItem datasourceExportItem);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/ProcessReportData", ReplyAction="http://tempuri.org/IDataCollectionAgentService/ProcessReportDataResponse")]
        bool ProcessReportData(DataCollection.Agent.Core.Contracts.DatasourceExportItem datasourceExportItem);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/ProcessReportData", ReplyAction="http://tempuri.org/IDataCollectionAgentService/ProcessReportDataResponse")]
        System.Threading.Tasks.Task<bool> ProcessReportDataAsync(DataCollection.Agent.Core.Contracts.DatasourceExportItem datasourceExportItem);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/GetSaveExtensions", ReplyAction="http://tempuri.org/IDataCollectionAgentService/GetSaveExtensionsResponse")]
        System.Collections.Generic.List<string> GetSaveExtensions();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/GetSaveExtensions", ReplyAction="http://tempuri.org/IDataCollectionAgentService/GetSaveExtensionsResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetSaveExtensionsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/GetSaveExtensionParameters", ReplyAction="http://tempuri.org/IDataCollectionAgentService/GetSaveExtensionParametersRespon" +
            "se")]
        System.Collections.Generic.List<string> GetSaveExtensionParameters(string extension);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDataCollectionAgentService/GetSaveExtensionParameters", ReplyAction="http://tempuri.org/IDataCollectionAgentService/GetSaveExtensionParametersRespon" +
            "se")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetSaveExtensionParametersAsync(string extension);
    }
}
