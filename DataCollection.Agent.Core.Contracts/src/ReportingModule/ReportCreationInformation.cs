using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataCollection.Agent.Core.Contracts.ReportingModule
{
    /// <summary>
    /// Report creation information after report creation
    /// </summary>
    public class ReportCreationInformation
    {
        #region Properties
        /// <summary>
        /// The status of the report
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        /// <summary>
        /// The internal id of the report
        /// </summary>
        [JsonProperty(PropertyName = "requestId")]
        public string RequestId { get; set; }

        /// <summary>
        /// The uri of the report
        /// </summary>
        [JsonProperty(PropertyName = "reportURI")]
        public string ReportUri { get; set; }

        /// <summary>
        /// A collection of exports
        /// </summary>
        [JsonProperty(PropertyName = "exports")]
        public List<CreationExport> CreationExports { get; set; }
        #endregion
    }
}
