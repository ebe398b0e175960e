using Newtonsoft.Json;

namespace DataCollection.Agent.Core.Contracts.ReportingModule
{
    /// <summary>
    /// Report model for the export
    /// </summary>
    public class CreationExport
    {
        #region Properties
        /// <summary>
        /// The id of the export
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// The status of the export
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }
        #endregion
    }
}
