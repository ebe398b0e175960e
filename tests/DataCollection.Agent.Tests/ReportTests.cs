/*
 * Exercises report handling against the shared backend fixture. Most tests first import a
 * three-row SQLite table into the "stock" collection, because the report at "/reports/stock" reads
 * it. CreateReportData is then called, which records a request id on the export item.
 * ProcessReportData uses that id to download the result to a folder or to hand it to a save
 * extension, so creation must come first. Tests that need the service's entry assembly or a
 * changed configuration file run inside ServiceDomain.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using DataCollection.Agent.Core.Contracts;
using DataCollection.Agent.Core.Services;
using Xunit;

namespace DataCollection.Agent.Tests
{
    /// <summary>
    /// xUnit runs tests of the same collection one at a time and gives them one shared
    /// BackendFixture instance.
    /// </summary>
    [Collection("backend")]
    public class ReportTests
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own service object.
        /// Settings kept in the xml files beside the binaries still carry over between tests.
        /// </summary>
        private readonly DataCollectionAgentService m_Service = new DataCollectionAgentService();

        /// <summary>
        /// The fixture is unused here, but asking for it makes xUnit create the backend before any
        /// test of this class runs.
        /// </summary>
        public ReportTests(BackendFixture backend)
        {
        }

        private static string NewFolder()
        {
            // The "N" format gives 32 hex digits without hyphens, so every call yields a new,
            // empty folder under the temp path.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// Imports the rows into the collection "stock", whose report is "/reports/stock".
        /// </summary>
        private static void ImportStock()
        {
            // The second and third rows hold a ';' and double quotes, which the CSV assertions
            // below check for correct quoting.
            var item = new ZalroNorDataSourceConfigurationItem
            {
                DataSourceName = "stock",
                TargetZalroNorCollection = "stock",
                DropBeforeLoad = true,
                DataProvider = "Mono.Data.Sqlite",
                ConnectionString = "Data Source=" + BackendFixture.CreateDatabase(
                    new object[] { 1, "bolt", 0.1 }, new object[] { 2, "nut; small", 0.05 }, new object[] { 3, "washer \"M6\"", 0.02 }),
                SelectStatement = "SELECT id, name, price FROM items"
            };
            // Blocks on the result so the helper can also be called inside ServiceDomain.Run
            // delegates, which are synchronous. An ErrorCode of 0 is the success the tests rely
            // on.
            Assert.Equal(0, new DataCollectionAgentService().ProcessDataSourceItem(item, true).GetAwaiter().GetResult().ErrorCode);
        }

        private static DatasourceExportItem Export(string format, string folder)
        {
            // Every export targets the report path that ImportStock feeds. Only the format and the
            // destination folder vary between tests.
            return new DatasourceExportItem { DataSourceExportName = "stock export", ReportName = "stock", ReportPath = "/reports/stock", JaspersoftExportOption = format, JaspersoftExportLocation = folder };
        }

        [Fact]
        public void ExportSettingsAreAddedReadAndRemovedInDatasourceExportsXml()
        {
            // Starts from an empty export store so the expected list holds only the items added
            // here.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datasourceExports.xml"));
            var first = new DatasourceExportItem { ReportName = "b-report" };
            var second = new DatasourceExportItem { ReportName = "a-report" };

            // The second call passes the same object with a changed name. The expected result has
            // two items, so the item is matched by DataSourceExportId and replaced, not appended.
            m_Service.AddOrUpdateDataSourceExportConfigurationItems(new List<DatasourceExportItem> { first, second });
            second.ReportName = "c-report";
            m_Service.AddOrUpdateDataSourceExportConfigurationItems(new List<DatasourceExportItem> { second });

            // The expected list is in name order: "c-report" replaced "a-report" and now follows
            // "b-report".
            Assert.Equal(new[] { "b-report", "c-report" }, m_Service.GetDatasourceExportConfigurationItems().Select(i => i.ReportName));
            Assert.True(m_Service.RemoveDatasourceExportConfigurationItem(first.DataSourceExportId));
            Assert.False(m_Service.RemoveDatasourceExportConfigurationItem(Guid.NewGuid()));
            Assert.Equal(new[] { second.DataSourceExportId }, m_Service.GetDatasourceExportConfigurationItems().Select(i => i.DataSourceExportId));
        }

        [Fact]
        public async Task ReportsOnOfferIncludeTheImportedCollection()
        {
            // The import makes sure the "stock" collection exists, so its report is offered.
            ImportStock();

            var reports = await m_Service.GetReports();

            Assert.Equal(0, reports.ErrorCode);
            // Both the display name and the report path are checked, because exports address
            // reports by path.
            Assert.Contains(reports.Data, r => r.Name == "stock" && r.Uri == "/reports/stock");
        }

        [Fact]
        public async Task CreationStoresRequestIdAsBlobNameAndUnknownReportChangesNothing()
        {
            // Two exports are created: one for a real report and one for "/reports/none", which
            // has no report behind it.
            ImportStock();
            var export = Export("xml", NewFolder());
            var unknown = Export("csv", NewFolder());
            unknown.ReportPath = "/reports/none";

            await m_Service.CreateReportData(export);
            await m_Service.CreateReportData(unknown);

            // The blob name must be 32 lowercase hex digits, the same shape as a Guid written with
            // "N".
            Assert.Matches("^[0-9a-f]{32}$", export.DownloadBlobname);
            Assert.Equal("Report creation initiated", export.LastResult);
            // Reading the store back shows that CreateReportData saves the item with its new blob
            // name, not just the object passed in.
            Assert.Equal(export.DownloadBlobname, m_Service.GetDatasourceExportConfigurationItems().Single(i => i.DataSourceExportId == export.DataSourceExportId).DownloadBlobname);
            // A report that does not exist yields no blob name, and the item is not added to the
            // store either.
            Assert.Null(unknown.DownloadBlobname);
            Assert.DoesNotContain(m_Service.GetDatasourceExportConfigurationItems(), i => i.DataSourceExportId == unknown.DataSourceExportId);
        }

        [Fact]
        public void CreationWithoutABackendConnectionLeavesTheItemAsItWas()
        {
            // A proxy address that cannot be parsed leaves the backend unconnected, so its calls answer empty.
            var config = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            // The two settings are added to a copy of the tests' own configuration. The current
            // domain keeps its settings, and only the domain started below reads the copy.
            config.Root.Element("appSettings").Add(
                new XElement("add", new XAttribute("key", "PresentationServiceUseProxy"), new XAttribute("value", "true")),
                new XElement("add", new XAttribute("key", "PresentationServiceProxyAddress"), new XAttribute("value", "proxy host")));
            var file = Path.GetTempFileName();
            config.Save(file);

            // Runs in a separate domain so that the configuration file written above is the one
            // the service reads.
            ServiceDomain.Run(() =>
            {
                var export = Export("csv", NewFolder());

                // Both fields stay null, so no part of the item, not even LastResult, is touched
                // when the backend is unreachable.
                var created = new DataCollectionAgentService().CreateReportData(export).GetAwaiter().GetResult();

                Assert.Null(created.DownloadBlobname);
                Assert.Null(created.LastResult);
            }, file);
        }

        [Fact]
        public async Task DownloadSavesReportAsIsAndReportsMissingFolder()
        {
            // The second export reuses the first one's blob name but points to a folder that was
            // never created.
            ImportStock();
            var folder = NewFolder();
            var export = Export("csv", folder);
            await m_Service.CreateReportData(export);
            var missing = Export("csv", Path.Combine(folder, "missing"));
            missing.DownloadBlobname = export.DownloadBlobname;

            // Both calls return true: a bad destination is not reported through the return value,
            // only through LastResult.
            Assert.True(await m_Service.ProcessReportData(export));
            Assert.True(await m_Service.ProcessReportData(missing));

            // The report is saved unchanged. It uses ';' separators and '\n' line ends, and it
            // quotes fields that hold the separator or quotes, with inner quotes doubled.
            Assert.Equal("id;name;price\n1;bolt;0.1\n2;\"nut; small\";0.05\n3;\"washer \"\"M6\"\"\";0.02\n", File.ReadAllText(Path.Combine(folder, "stock.csv")));
            // DownloadFinishedOn stays at DateTime.MinValue until a download completes, so a
            // changed value shows this one did.
            Assert.NotEqual(DateTime.MinValue, export.DownloadFinishedOn);
            Assert.Equal("Invalid save location " + missing.JaspersoftExportLocation, missing.LastResult);
        }

        [Fact]
        public void SaveExtensionsListTheCsvPluginAndItsParameters()
        {
            // Runs in the service's domain so that SaveExtensions finds the Extensions folder.
            ServiceDomain.Run(() =>
            {
                var service = new DataCollectionAgentService();
                // Exactly one extension is found, and its three parameter names keep this
                // spelling, which callers must match when they fill in values.
                Assert.Equal(new[] { "CalvoNix.CSV" }, service.GetSaveExtensions());
                Assert.Equal(new[] { "Save to file", "Seperator", "Enclose with quote" }, service.GetSaveExtensionParameters("CalvoNix.CSV"));
                // An extension name that was not found yields an empty list, not an error.
                Assert.Empty(service.GetSaveExtensionParameters("CalvoNix.XLS"));
            });
        }

        [Fact]
        public void PostProcessedDownloadIsWrittenByTheSaveExtension()
        {
            ServiceDomain.Run(() =>
            {
                ImportStock();
                var target = Path.Combine(NewFolder(), "stock.txt");
                var service = new DataCollectionAgentService();
                // No export folder is given, because the output goes to the file named by the
                // "Save to file" parameter.
                var export = Export("xml", null);
                export.PostProcessData = true;
                export.SaveExtension = "CalvoNix.CSV";
                export.SaveExtensionParameters = new ObservableCollection<SaveExtensionParameter>
                {
                    new SaveExtensionParameter { Name = "Save to file", Value = target },
                    new SaveExtensionParameter { Name = "Seperator", Value = "," },
                    new SaveExtensionParameter { Name = "Enclose with quote", Value = "true" }
                };
                service.CreateReportData(export).GetAwaiter().GetResult();

                Assert.True(service.ProcessReportData(export).GetAwaiter().GetResult());

                // This message marks the post-processing path; the plain download path would not
                // produce it.
                Assert.Equal("Download & postprocess completed.", export.LastResult);
                // The ';' reader keeps a quoted field whole with its quotes; ToCSV doubles quotes and
                // encloses every value, but not the header.
                var lines = File.ReadAllLines(target);
                Assert.Equal("id,name,price", lines[0]);
                Assert.Equal("\"1\",\"bolt\",\"0.1\"", lines[1]);
                // A trace of the second row: the field is read as "nut; small" with its quotes
                // kept. Doubling the quotes and enclosing the result gives three quotes at each
                // end.
                Assert.Equal("\"2\",\"\"\"nut; small\"\"\",\"0.05\"", lines[2]);
                // A trace of the third row: the field keeps its original quoting, "washer ""M6""".
                // Every quote is doubled, then the whole field is enclosed, leaving seven quotes
                // at the end.
                Assert.Equal("\"3\",\"\"\"washer \"\"\"\"M6\"\"\"\"\"\"\",\"0.02\"", lines[3]);
                // After the three data rows there must be exactly one empty line and nothing more.
                Assert.Equal(new[] { string.Empty }, lines.Skip(4));
            });
        }
    }
}
