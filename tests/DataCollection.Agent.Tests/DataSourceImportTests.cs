/*
 * Runs DataCollectionAgentService end to end against the stub backend. Each test builds a data
 * source over a fresh SQLite file, runs an import, retry or preview, and checks the result codes
 * and what the backend then lists. Tests that need an empty backend, no backend or a wrong key
 * restart or stop the shared fixture. Those that break it restore it in finally, so later tests
 * find it running with the right key. Each test uses its own collection name because the backend
 * is shared.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DataCollection.Agent.Core.Contracts;
using DataCollection.Agent.Core.Services;
using Xunit;

namespace DataCollection.Agent.Tests
{
    [Collection("backend")]
    public class DataSourceImportTests
    {
        private readonly BackendFixture m_Backend;
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so every test gets its own
        /// service object.
        /// </summary>
        private readonly DataCollectionAgentService m_Service = new DataCollectionAgentService();

        public DataSourceImportTests(BackendFixture backend)
        {
            m_Backend = backend;
        }

        /// <summary>
        /// The data source and the target collection share one name. indexFields is a ';'-separated
        /// list: "id;sku" names two fields and "" names none.
        /// </summary>
        private static ZalroNorDataSourceConfigurationItem Item(string collection, string indexFields, params object[][] rows)
        {
            return new ZalroNorDataSourceConfigurationItem
            {
                DataSourceName = collection,
                TargetZalroNorCollection = collection,
                DataProvider = "Mono.Data.Sqlite",
                ConnectionString = "Data Source=" + BackendFixture.CreateDatabase(rows),
                SelectStatement = "SELECT id, name, price FROM items",
                IndexFieldsAsSingleString = indexFields
            };
        }

        /// <summary>
        /// Null when the backend has no collection of that name; the tests use this to show that
        /// nothing was uploaded.
        /// </summary>
        private async Task<DatasourceItem> Listed(string collection)
        {
            var list = await m_Service.GetDataSources();
            Assert.Equal(0, list.ErrorCode);
            return list.Data.SingleOrDefault(d => d.Name == collection);
        }

        [Fact]
        public async Task ImportUploadsSnapshotAndBackendListsCollection()
        {
            var item = Item("fruit", "id", new object[] { 1, "apple", 1.5 }, new object[] { 2, "pear", 2.25 }, new object[] { 3, "plum", 0.75 });

            var result = await m_Service.ProcessDataSourceItem(item, false);

            Assert.Equal(0, result.ErrorCode);
            Assert.True(result.Data);
            var listed = await Listed("fruit");
            Assert.Equal(new[] { "id", "name", "price" }, listed.LastImportedColumns);
            Assert.Equal(3, listed.LastNumberOfItemsImported);
            var saved = m_Service.GetDataSourceConfiguration().Single(i => i.DataSourceId == item.DataSourceId);
            // The stored fingerprint is expected as 64 lowercase hex digits, which is 256 bits.
            Assert.Matches("^[0-9a-f]{64}$", saved.LastProcessedFileCRCCode);
        }

        [Fact]
        public async Task UnchangedDataSkipsTheUploadUnlessForced()
        {
            var item = Item("veg", "id", new object[] { 1, "leek", 1.0 }, new object[] { 2, "kale", 2.0 });
            await m_Service.ProcessDataSourceItem(item, false);
            var fingerprint = item.LastProcessedFileCRCCode;

            // A fresh backend holds nothing, so only an upload and POST can bring the collection back.
            m_Backend.Start(ConfigurationManager.AppSettings["DataCollection.Tenant.APIKey"]);
            // The backend is now empty but the rows are unchanged, so the run is expected to skip
            // the upload: success, the same fingerprint, and still nothing listed.
            var unchanged = await m_Service.ProcessDataSourceItem(item, false);
            Assert.Equal(0, unchanged.ErrorCode);
            Assert.Equal(fingerprint, item.LastProcessedFileCRCCode);
            Assert.Null(await Listed("veg"));

            // true forces the upload even though the fingerprint matches, so both rows reach the
            // backend again.
            await m_Service.ProcessDataSourceItem(item, true);
            Assert.Equal(2, (await Listed("veg")).LastNumberOfItemsImported);
        }

        [Fact]
        public async Task RetryUploadsTheSnapshotAgain()
        {
            var item = Item("nuts", "", new object[] { 1, "hazel", 3.0 }, new object[] { 2, "pecan", 4.0 });
            await m_Service.ProcessDataSourceItem(item, false);
            // The restart wipes the backend, so only a real second upload by Retry can make the
            // collection appear with two rows.
            m_Backend.Start(ConfigurationManager.AppSettings["DataCollection.Tenant.APIKey"]);

            var result = await m_Service.RetryDataSourceItem(item);

            Assert.Equal(0, result.ErrorCode);
            Assert.True(result.Data);
            Assert.Equal(2, (await Listed("nuts")).LastNumberOfItemsImported);
        }

        [Fact]
        public async Task FailedUploadKeepsTheOldFingerprintSoTheNextRunUploads()
        {
            var item = Item("elms", "id", new object[] { 1, "elm", 5.0 });
            // The backend is stopped so the upload fails; finally restarts it so the tests that
            // follow still have it.
            m_Backend.Dispose();
            try
            {
                Assert.NotEqual(0, (await m_Service.ProcessDataSourceItem(item, false)).ErrorCode);
            }
            finally
            {
                m_Backend.Start(ConfigurationManager.AppSettings["DataCollection.Tenant.APIKey"]);
            }

            // After the failure the saved fingerprint is still null, so the next run with
            // identical rows still uploads.
            Assert.Null(m_Service.GetDataSourceConfiguration().Single(i => i.DataSourceId == item.DataSourceId).LastProcessedFileCRCCode);
            Assert.Equal(0, (await m_Service.ProcessDataSourceItem(item, false)).ErrorCode);
            Assert.Equal(1, (await Listed("elms")).LastNumberOfItemsImported);
        }

        [Fact]
        public async Task FailingQueryOrMissingIndexFieldIsReportedAndNothingIsUploaded()
        {
            var badQuery = Item("broken", "id", new object[] { 1, "fig", 1.0 });
            badQuery.SelectStatement = "SELECT id FROM nowhere";
            // sku is not a column of the query, so this import is expected to be refused with the
            // exact message below.
            var missingIndex = Item("unkeyed", "id;sku", new object[] { 1, "fig", 1.0 }, new object[] { 2, "date", 2.0 });

            var failed = await m_Service.ProcessDataSourceItem(badQuery, false);
            var unkeyed = await m_Service.ProcessDataSourceItem(missingIndex, false);

            Assert.NotEqual(0, failed.ErrorCode);
            Assert.Contains("nowhere", failed.ErrorMessage);
            Assert.Equal("The specified index sku cannot be found in the data.", unkeyed.ErrorMessage);
            Assert.Null(await Listed("broken"));
            Assert.Null(await Listed("unkeyed"));
        }

        [Fact]
        public void PreviewGivesTenRowsWithIndexFieldsAsPrimaryKey()
        {
            // Twelve rows with ids 1 to 12, names item1 to item12 and prices i × 0.5. The preview
            // is expected to stop at ten, so row index 9 holds item10.
            var rows = Enumerable.Range(1, 12).Select(i => new object[] { i, "item" + i, i * 0.5 }).ToArray();
            var item = Item("preview", "id", rows);

            var generic = m_Service.GetPreviewData(item);
            // Reads the same file through ODBC with a SQLite3 driver string. With "name;sku", the
            // missing sku is expected to give the error message while the preview still returns
            // ten rows keyed on name alone.
            item.DataProvider = ".netodbc";
            item.ConnectionString = "Driver=SQLite3;Database=" + item.ConnectionString.Substring("Data Source=".Length);
            item.IndexFieldsAsSingleString = "name;sku";
            var odbc = m_Service.GetPreviewData(item);

            Assert.Equal(0, generic.ErrorCode);
            Assert.Equal(10, generic.Data.Rows.Count);
            // Every column is expected as string, even though the table declares id INTEGER and
            // price REAL.
            Assert.All(generic.Data.Columns.Cast<DataColumn>(), c => Assert.Equal(typeof(string), c.DataType));
            Assert.Equal(new[] { "id" }, generic.Data.PrimaryKey.Select(c => c.ColumnName));
            Assert.Equal("item10", generic.Data.Rows[9]["name"]);

            Assert.Equal("The specified index sku cannot be found in the data.", odbc.ErrorMessage);
            Assert.Equal(10, odbc.Data.Rows.Count);
            Assert.Equal(new[] { "name" }, odbc.Data.PrimaryKey.Select(c => c.ColumnName));
        }

        [Fact]
        public void ProvidersAreTheRegisteredFactoriesAndTheStandardEntries()
        {
            var providers = m_Service.GetDataProviders();

            Assert.Equal("Mono Sqlite Provider", providers["Mono.Data.Sqlite"]);
            Assert.Contains("System.Data.Odbc", providers.Keys);
            // The three standard entries are expected last, after the registered factories, in
            // exactly this order.
            Assert.Equal(new[] { ".netsql", ".netodbc", ".netoledb" }, providers.Keys.Skip(providers.Count - 3));
        }

        [Fact]
        public async Task WrongApiKeyGivesAnError()
        {
            m_Backend.Start("not-the-tenant-key");
            try
            {
                // ThrowsAsync matches the exact type, so the 401 from the stub's key filter must
                // surface as a plain Exception whose message is the status text.
                var error = await Assert.ThrowsAsync<Exception>(() => m_Service.GetDataSources());
                Assert.Equal("Unauthorized", error.Message);
            }
            finally
            {
                m_Backend.Start(ConfigurationManager.AppSettings["DataCollection.Tenant.APIKey"]);
            }
        }

        [Fact]
        public void UpdateIntervalMustLieBetweenTwoAnd672HoursWhenScheduled()
        {
            // The range check applies only while the item is scheduled. 2 and 672 hours (28 × 24)
            // pass, 1 and 673 fail, and any value passes once scheduling is off.
            var item = new ZalroNorDataSourceConfigurationItem { TargetZalroNorCollection = "ok", IsBackgroundUpdateable = true };
            var export = new DatasourceExportItem { IsBackgroundDownloadable = true };

            foreach (var hours in new[] { 2, 672 })
            {
                item.UpdateFrequency = export.UpdateFrequency = hours;
                // The string indexer returns the validation message for the named property, and an
                // empty string when the value is valid.
                Assert.Equal(string.Empty, item["UpdateFrequency"]);
                Assert.Equal(string.Empty, export["UpdateFrequency"]);
            }

            foreach (var hours in new[] { 1, 673 })
            {
                item.UpdateFrequency = export.UpdateFrequency = hours;
                Assert.StartsWith("Waarde niet toegestaan", item["UpdateFrequency"]);
                Assert.StartsWith("Waarde niet toegestaan", export["UpdateFrequency"]);
            }

            item.IsBackgroundUpdateable = export.IsBackgroundDownloadable = false;
            Assert.Equal(string.Empty, item["UpdateFrequency"]);
            Assert.Equal(string.Empty, export["UpdateFrequency"]);
        }
    }
}
