/*
 * Wraps a WCF channel to the data collection agent service so the WPF host can call each service
 * operation as an ordinary method. Each operation comes in a blocking form and a Task-returning
 * form, and both forward their arguments to ClientBase's Channel property and hand back whatever
 * the service returns, with no local caching or checking. The shared state is the underlying
 * communication object: it is opened on first use and moves to Faulted after a communication
 * failure, after which calls through it fail and the instance has to be disposed and replaced.
 * Disposal picks Abort or Close based on that state.
 */
namespace DataCollection.Agent.Host.WpfApplication.ServiceReferenceDataCollectionAgentService {
    using System;
    
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these one-line forwarding methods rather
    /// than into them.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class DataCollectionAgentServiceClient : System.ServiceModel.ClientBase<DataCollection.Agent.Host.WpfApplication.ServiceReferenceDataCollectionAgentService.IDataCollectionAgentService>, System.IDisposable, DataCollection.Agent.Host.WpfApplication.ServiceReferenceDataCollectionAgentService.IDataCollectionAgentService, System.ServiceModel.ICommunicationObject {
        
        /// <summary>
        /// Explicit implementation, so it is reached through a using block or a cast to
        /// IDisposable; Close on a Faulted object throws, so a faulted channel is aborted instead,
        /// which drops it without the graceful shutdown exchange.
        /// </summary>
        void System.IDisposable.Dispose() {
            if ((this.State == System.ServiceModel.CommunicationState.Faulted)) {
                this.Abort();
            }
            else {
                // Close shuts down gracefully and can itself throw, for example on a timeout,
                // while Dispose runs.
                this.Close();
            }
        }
        
        /// <summary>
        /// Constructs a new <see cref="DataCollectionAgentServiceClient"/> instance using the default endpoint.
        /// </summary>
        public DataCollectionAgentServiceClient() {
        }
        
        /// <summary>
        /// Constructs a new <see cref="DataCollectionAgentServiceClient"/> instance using the specified endpoint.
        /// </summary>
        /// <param name="endpointConfigurationName">The name of the endpoint to construct the client for.</param>
        public DataCollectionAgentServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <summary>
        /// Constructs a new <see cref="DataCollectionAgentServiceClient"/> instance using the specified endpoint.
        /// </summary>
        /// <param name="endpointConfigurationName">The name of the endpoint to construct the client for.</param>
        /// <param name="remoteAddress">The remote address of the service to communicate with.</param>
        public DataCollectionAgentServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Constructs a new <see cref="DataCollectionAgentServiceClient"/> instance using the specified endpoint.
        /// </summary>
        /// <param name="endpointConfigurationName">The name of the endpoint to construct the client for.</param>
        /// <param name="remoteAddress">The remote address of the service to communicate with.</param>
        public DataCollectionAgentServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Constructs a new <see cref="DataCollectionAgentServiceClient"/> instance using the specified endpoint.
        /// </summary>
        /// <param name="binding">The binding to use for the client.</param>
        /// <param name="remoteAddress">The remote address of the service to communicate with.</param>
        public DataCollectionAgentServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Fetches the data source configuration items from the service; the Async variant below
        /// issues the same request but returns a Task so the UI thread need not block while it is
        /// in flight.
        /// </summary>
        public System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem> GetDataSourceConfiguration() {
            return base.Channel.GetDataSourceConfiguration();
        }
        
        /// <summary>
        /// The Task completes when the reply arrives and faults with the same exceptions the
        /// blocking form would throw.
        /// </summary>
        public System.Threading.Tasks.Task<System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem>> GetDataSourceConfigurationAsync() {
            return base.Channel.GetDataSourceConfigurationAsync();
        }
        
        /// <summary>
        /// Sends the whole list in one call; which entries count as adds and which as updates is
        /// decided by the service, not here.
        /// </summary>
        public void AddOrUpdateDataSourceConfiguration(System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem> datasourceConfigurations) {
            base.Channel.AddOrUpdateDataSourceConfiguration(datasourceConfigurations);
        }
        
        /// <summary>
        /// Same request as the blocking form, forwarded as a Task with no result value.
        /// </summary>
        public System.Threading.Tasks.Task AddOrUpdateDataSourceConfigurationAsync(System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem> datasourceConfigurations) {
            return base.Channel.AddOrUpdateDataSourceConfigurationAsync(datasourceConfigurations);
        }
        
        /// <summary>
        /// Removal is keyed by Guid only; the bool is the service's reply, passed through
        /// unchanged.
        /// </summary>
        public bool RemoveDataSourceConfiguration(System.Guid datasourceConfigurationId) {
            return base.Channel.RemoveDataSourceConfiguration(datasourceConfigurationId);
        }
        
        public System.Threading.Tasks.Task<bool> RemoveDataSourceConfigurationAsync(System.Guid datasourceConfigurationId) {
            return base.Channel.RemoveDataSourceConfigurationAsync(datasourceConfigurationId);
        }
        
        /// <summary>
        /// force is passed through untouched, and the ServiceResult&lt;bool&gt; is returned as the
        /// service built it; this client neither inspects nor unwraps it.
        /// </summary>
        public DataCollection.Agent.Core.Contracts.ServiceResult<bool> ProcessDataSourceItem(DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem dataSourceItem, bool force) {
            return base.Channel.ProcessDataSourceItem(dataSourceItem, force);
        }
        
        /// <summary>
        /// Async form of the call above, forwarding the item and the force flag the same way.
        /// </summary>
        public System.Threading.Tasks.Task<DataCollection.Agent.Core.Contracts.ServiceResult<bool>> ProcessDataSourceItemAsync(DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem dataSourceItem, bool force) {
            return base.Channel.ProcessDataSourceItemAsync(dataSourceItem, force);
        }

        /// <summary>
        /// Takes only the item, with no force flag, unlike ProcessDataSourceItem.
        /// </summary>
        public DataCollection.Agent.Core.Contracts.ServiceResult<bool> RetryDataSourceItem(DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem dataSouceItem) {
            return base.Channel.RetryDataSourceItem(dataSouceItem);
        }
        
        public System.Threading.Tasks.Task<DataCollection.Agent.Core.Contracts.ServiceResult<bool>> RetryDataSourceItemAsync(DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem dataSouceItem) {
            return base.Channel.RetryDataSourceItemAsync(dataSouceItem);
        }
        
        /// <summary>
        /// Forwards the item and returns no value to the caller; the call either completes or
        /// throws.
        /// </summary>
        public void GetLastDataSourceItemResults(DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem dataSourceItem) {
            base.Channel.GetLastDataSourceItemResults(dataSourceItem);
        }
        
        public System.Threading.Tasks.Task GetLastDataSourceItemResultsAsync(DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem dataSourceItem) {
            return base.Channel.GetLastDataSourceItemResultsAsync(dataSourceItem);
        }
        
        /// <summary>
        /// Hands back the service's DataTable for the given item wrapped in ServiceResult; nothing
        /// here limits or pages the rows.
        /// </summary>
        public DataCollection.Agent.Core.Contracts.ServiceResult<System.Data.DataTable> GetPreviewData(DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem dataSourceItem) {
            return base.Channel.GetPreviewData(dataSourceItem);
        }
        
        public System.Threading.Tasks.Task<DataCollection.Agent.Core.Contracts.ServiceResult<System.Data.DataTable>> GetPreviewDataAsync(DataCollection.Agent.Core.Contracts.ZalroNorDataSourceConfigurationItem dataSourceItem) {
            return base.Channel.GetPreviewDataAsync(dataSourceItem);
        }
        
        /// <summary>
        /// Unlike GetDataSourceConfiguration, this reply is wrapped in ServiceResult and holds
        /// DatasourceItem entries rather than configuration items.
        /// </summary>
        public DataCollection.Agent.Core.Contracts.ServiceResult<System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.DatasourceItem>> GetDataSources() {
            return base.Channel.GetDataSources();
        }
        
        public System.Threading.Tasks.Task<DataCollection.Agent.Core.Contracts.ServiceResult<System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.DatasourceItem>>> GetDataSourcesAsync() {
            return base.Channel.GetDataSourcesAsync();
        }
        
        /// <summary>
        /// Providers arrive as a string-to-string dictionary, so each key appears at most once.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> GetDataProviders() {
            return base.Channel.GetDataProviders();
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, string>> GetDataProvidersAsync() {
            return base.Channel.GetDataProvidersAsync();
        }
        
        /// <summary>
        /// Export configuration has the same fetch, add-or-update and remove-by-Guid trio as the
        /// data source configuration above.
        /// </summary>
        public System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.DatasourceExportItem> GetDatasourceExportConfigurationItems() {
            return base.Channel.GetDatasourceExportConfigurationItems();
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.DatasourceExportItem>> GetDatasourceExportConfigurationItemsAsync() {
            return base.Channel.GetDatasourceExportConfigurationItemsAsync();
        }
        
        /// <summary>
        /// Like AddOrUpdateDataSourceConfiguration, the list is sent whole in one call.
        /// </summary>
        public void AddOrUpdateDataSourceExportConfigurationItems(System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.DatasourceExportItem> datasourceExportConfigurations) {
            base.Channel.AddOrUpdateDataSourceExportConfigurationItems(datasourceExportConfigurations);
        }
        
        public System.Threading.Tasks.Task AddOrUpdateDataSourceExportConfigurationItemsAsync(System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.DatasourceExportItem> datasourceExportConfigurations) {
            return base.Channel.AddOrUpdateDataSourceExportConfigurationItemsAsync(datasourceExportConfigurations);
        }
        
        /// <summary>
        /// Returns the service's bool for the given export configuration Guid as it arrives.
        /// </summary>
        public bool RemoveDatasourceExportConfigurationItem(System.Guid datasourceExportConfigurationId) {
            return base.Channel.RemoveDatasourceExportConfigurationItem(datasourceExportConfigurationId);
        }
        
        public System.Threading.Tasks.Task<bool> RemoveDatasourceExportConfigurationItemAsync(System.Guid datasourceExportConfigurationId) {
            return base.Channel.RemoveDatasourceExportConfigurationItemAsync(datasourceExportConfigurationId);
        }
        
        /// <summary>
        /// The report list comes wrapped in ServiceResult, like GetDataSources.
        /// </summary>
        public DataCollection.Agent.Core.Contracts.ServiceResult<System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.ReportItem>> GetReports() {
            return base.Channel.GetReports();
        }
        
        public System.Threading.Tasks.Task<DataCollection.Agent.Core.Contracts.ServiceResult<System.Collections.Generic.List<DataCollection.Agent.Core.Contracts.ReportItem>>> GetReportsAsync() {
            return base.Channel.GetReportsAsync();
        }
        
        /// <summary>
        /// The service replies with a DatasourceExportItem; the argument and the result are handed
        /// over as they are, with no merging here.
        /// </summary>
        public DataCollection.Agent.Core.Contracts.DatasourceExportItem CreateReportData(DataCollection.Agent.Core.Contracts.DatasourceExportItem datasourceExportItem) {
            return base.Channel.CreateReportData(datasourceExportItem);
        }
        
        public System.Threading.Tasks.Task<DataCollection.Agent.Core.Contracts.DatasourceExportItem> CreateReportDataAsync(DataCollection.Agent.Core.Contracts.DatasourceExportItem datasourceExportItem) {
            return base.Channel.CreateReportDataAsync(datasourceExportItem);
        }
        
        /// <summary>
        /// Returns the service's bool for the export item; a false reply raises no exception here.
        /// </summary>
        public bool ProcessReportData(DataCollection.Agent.Core.Contracts.DatasourceExportItem datasourceExportItem) {
            return base.Channel.ProcessReportData(datasourceExportItem);
        }
        
        public System.Threading.Tasks.Task<bool> ProcessReportDataAsync(DataCollection.Agent.Core.Contracts.DatasourceExportItem datasourceExportItem) {
            return base.Channel.ProcessReportDataAsync(datasourceExportItem);
        }
        
        /// <summary>
        /// Returns the service's list of save extensions as plain strings.
        /// </summary>
        public System.Collections.Generic.List<string> GetSaveExtensions() {
            return base.Channel.GetSaveExtensions();
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetSaveExtensionsAsync() {
            return base.Channel.GetSaveExtensionsAsync();
        }
        
        /// <summary>
        /// Takes one extension string and returns the list of strings the service gives back for
        /// it.
        /// </summary>
        public System.Collections.Generic.List<string> GetSaveExtensionParameters(string extension) {
            return base.Channel.GetSaveExtensionParameters(extension);
        }
        
        /// <summary>
        /// Async form of the call above, returning a Task for the same request.
        /// </summary>
        public System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetSaveExtensionParametersAsync(string extension) {
            return base.Channel.GetSaveExtensionParametersAsync(extension);
        }
    }
}
