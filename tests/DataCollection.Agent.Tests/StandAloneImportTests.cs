/*
 * Checks the standalone import host's model classes. The shipped templates.json in the build
 * output must load with its two provider templates, while a truncated JSON file must load as null.
 * A configuration item saved to a file and loaded into a new instance must keep its provider,
 * connection, query, collection name and index fields.
 */
using System;
using System.IO;
using System.Linq;
using DataCollection.Agent.Core.Common;
using DataCollection.Agent.Host.StandAloneImport.Model;
using Xunit;

namespace DataCollection.Agent.Tests
{
    public class StandAloneImportTests
    {
        [Fact]
        public void ShippedTemplatesLoadAndABrokenFileGivesNone()
        {
            var broken = Path.GetTempFileName();
            // This JSON stops after an open array, so it cannot be parsed.
            File.WriteAllText(broken, "{ \"items\": [ ");

            var templates = new DatasourceTemplates().Load(BackendFixture.BuildOutput("DataCollection.Agent.Host.StandAloneImport", "net48", "templates.json"));

            // Exactly these two providers are expected, in file order, and every template's query
            // starts with SELECT.
            Assert.Equal(new[] { "Mono.Data.Sqlite", ".netodbc" }, templates.Items.Select(i => i.ProviderName));
            Assert.All(templates.Items, i => Assert.StartsWith("SELECT", i.SelectStatement));
            // A parse failure is expected to give null rather than an exception, so callers must
            // check for null.
            Assert.Null(new DatasourceTemplates().Load(broken));
        }

        [Fact]
        public void ConfigurationFileSavedAndLoadedKeepsTheDataSource()
        {
            var path = Path.GetTempFileName();
            var saved = new DatasourceConfigurationItem
            {
                TargetZalroNorCollection = "orders",
                DataProvider = ".netodbc",
                ConnectionString = "Driver=SQLite3;Database=orders.db",
                SelectStatement = "SELECT * FROM orders",
                IndexFieldsAsSingleString = "id;code"
            };
            // Saving and loading use the same path, and the load goes into a new instance, so any
            // field not written to the file would show up as a default here.
            saved.Save(path);

            var loaded = new DatasourceConfigurationItem();
            loaded.Load(path);

            // DataSourceName was never set, yet it must survive, whatever value the item gives it.
            Assert.Equal(saved.Object.DataSourceName, loaded.Object.DataSourceName);
            Assert.Equal("orders", loaded.TargetZalroNorCollection);
            Assert.Equal(".netodbc", loaded.Object.DataProvider);
            Assert.Equal("Driver=SQLite3;Database=orders.db", loaded.ConnectionString);
            Assert.Equal("SELECT * FROM orders", loaded.Object.SelectStatement);
            // The single string "id;code" is expected back split on ';' into two index fields.
            Assert.Equal(new[] { "id", "code" }, loaded.Object.IndexedFields);
            // Looking up the property by name gives an empty string for a valid collection name,
            // which agrees with IsCollectionNameValid below.
            Assert.Equal(string.Empty, loaded["TargetZalroNorCollection"]);
            Assert.True(loaded.IsCollectionNameValid);
        }
    }
}
