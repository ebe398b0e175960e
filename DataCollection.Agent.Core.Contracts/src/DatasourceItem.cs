using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataCollection.Agent.Core.Contracts
{
    /// <summary>
    /// Definition of a datasource item with relevant properties
    /// </summary>
    public class DatasourceItem
    {
        #region Properties
        /// <summary>
        /// The datasource name
        /// </summary>
        [JsonProperty(PropertyName = "collection_name")]
        public string Name { get; set; }

        /// <summary>
        /// The datasource type
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        /// <summary>
        /// The last imported DateTime in UTC
        /// </summary>
        [JsonProperty(PropertyName = "last_import_UTC")]
        public DateTime LastImportedDateTime_UTC { get; set; }

        /// <summary>
        /// Collection of the latest imported columns
        /// </summary>
        [JsonProperty(PropertyName = "imported_columns")]
        public List<string> LastImportedColumns { get; set; }

        /// <summary>
        /// Latest number of imported items
        /// </summary>
        [JsonProperty(PropertyName = "number_of_items_imported")]
        public long LastNumberOfItemsImported { get; set; }
        #endregion
    }
}
