/*
 * Groups a named, numbered list of TemplateItem entries and maps the three members to the JSON
 * keys "name", "version" and "items" for Newtonsoft.Json.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataCollection.Agent.Core.Contracts
{
    public class Templates
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "version")]
        public int Version { get; set; }

        [JsonProperty(PropertyName = "items")]
        public List<TemplateItem> Items { get; set; }
    }
}
