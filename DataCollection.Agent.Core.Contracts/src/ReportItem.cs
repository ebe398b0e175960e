using System;
using Newtonsoft.Json;

namespace DataCollection.Agent.Core.Contracts
{
    /// <summary>
    /// Report item
    /// </summary>
    public class ReportItem
    {
        /// <summary>
        /// The name of the report
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// The URI of the report
        /// </summary>
        [JsonProperty(PropertyName = "uri")]
        public string Uri { get; set;}
    }
}
