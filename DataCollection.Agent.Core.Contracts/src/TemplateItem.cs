using Newtonsoft.Json;

namespace DataCollection.Agent.Core.Contracts
{
    /// <summary>
    /// Template for a data source; the JSON names match the provider, connection and query fields
    /// of a data source configuration.
    /// </summary>
    public class TemplateItem
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "provider_name")]
        public string ProviderName { get; set; }

        [JsonProperty(PropertyName = "connection_string")]
        public string ConnectionString { get; set; }

        [JsonProperty(PropertyName = "select_statement")]
        public string SelectStatement { get; set; }

        /// <summary>
        /// Specifies the constructor for the class.
        /// </summary>
        /// <param name="name">The template name</param>
        /// <param name="provider">The template provider</param>
        /// <param name="connectionString">The template connectionstring</param>
        /// <param name="selectStatement">The template select</param>
        public TemplateItem(string name, string provider, string connectionString, string selectStatement)
        {
            // Arguments are stored as given, with no checks, so null values stay null.
            Name = name;
            ProviderName = provider;
            ConnectionString = connectionString;
            SelectStatement = selectStatement;
        }
    }
}
