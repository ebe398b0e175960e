using System;
using Newtonsoft.Json;

namespace DataCollection.Agent.Core.Contracts
{
    /// <summary>
    /// Container class for the imported items
    /// </summary>
    public class DatasourceImportResult
    {
        #region Properties

        /// <summary>
        /// The datasource (collection) name
        /// </summary>
        [JsonProperty(PropertyName = "collection_name")]
        public string CollectionName { get; set; }

        /// <summary>
        /// The DateTime when the data was imported/updated
        /// </summary>
        [JsonProperty(PropertyName = "updated_on")]
        public DateTime UpdatedOn { get; set; }

        #endregion
    }
}
