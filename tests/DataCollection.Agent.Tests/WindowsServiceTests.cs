/*
 * Tests the Windows service host in two ways. The first starts the built exe under mono-service
 * and drives it over WCF with the WPF application's generated client, which checks data providers,
 * save extensions, and add, read and remove round trips for both kinds of settings. The second
 * calls the service's private scheduled-pass methods through reflection. It checks that only due
 * data sources are imported, that a due export is created in one pass and downloaded in the next,
 * and that each processed item is rescheduled.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Threading.Tasks;
using System.Xml.Linq;
using DataCollection.Agent.Core.Contracts;
using DataCollection.Agent.Core.Services;
using DataCollection.Agent.Host.WindowsService;
using DataCollection.Agent.Host.WpfApplication.ServiceReferenceDataCollectionAgentService;
using Xunit;

namespace DataCollection.Agent.Tests
{
    /// <summary>
    /// Shares the backend fixture, and runs one at a time, with the other tests of the "backend"
    /// collection.
    /// </summary>
    [Collection("backend")]
    public class WindowsServiceTests
    {
        public WindowsServiceTests(BackendFixture backend)
        {
        }

        [Fact]
        public void StartedByMonoServiceItServesTheWpfApplicationsClient()
        {
            // The exe and its config are taken from the host project's build output, so the test
            // uses the shipped configuration.
            var exe = BackendFixture.BuildOutput("DataCollection.Agent.Host.WindowsService", "net48", "DataCollection.Agent.Host.WindowsService.exe");
            // Single() requires exactly one base address in the exe's config; the test waits on
            // that address before calling the service.
            var address = new Uri(XDocument.Load(exe + ".config").Descendants("baseAddresses").Elements("add").Single().Attribute("baseAddress").Value);
            // --no-daemon keeps mono-service in the foreground so the started process can be
            // killed later. A lock file with a new name per run keeps separate runs from
            // colliding, and -d makes the exe's folder the working directory.
            var service = Process.Start(new ProcessStartInfo("mono-service", string.Format("--no-daemon -l:{0} -d:{1} {2}",
                Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lock"), Path.GetDirectoryName(exe), exe)) { UseShellExecute = false });
            try
            {
                // The service needs time to open its listener, so no calls are made until the port
                // accepts connections.
                BackendFixture.WaitForPort(address);
                // The WpfApplication's own client, with the endpoint of its App.config; Mono cannot
                // find the contract by its configuration name in an assembly that holds WPF types,
                // so the endpoint is read here and handed to the client.
                ServiceDomain.Run(() =>
                {
                    // This domain uses the WPF application's config, so this is that application's
                    // first client endpoint.
                    var endpoint = ((ClientSection)ConfigurationManager.GetSection("system.serviceModel/client")).Endpoints[0];
                    Assert.Equal("ServiceReferenceDataCollectionAgentService.IDataCollectionAgentService", endpoint.Contract);
                    // The binding is built from the named binding section of that config, and the
                    // address is taken from the endpoint, to match what the application would use.
                    using (var client = new DataCollectionAgentServiceClient(new BasicHttpBinding(endpoint.BindingConfiguration), new EndpointAddress(endpoint.Address)))
                    {
                        // Providers come back as a dictionary keyed by provider id, with the
                        // display name as the value.
                        Assert.Equal(".Net Framework Data provider for Odbc", client.GetDataProviders()[".netodbc"]);
                        // Single() requires the service to offer exactly one save extension, and
                        // that extension has the same three parameters as in-process.
                        Assert.Equal(new[] { "Save to file", "Seperator", "Enclose with quote" }, client.GetSaveExtensionParameters(client.GetSaveExtensions().Single()));

                        var item = new ZalroNorDataSourceConfigurationItem { DataSourceName = "over the wire", TargetZalroNorCollection = "wire", IndexFieldsAsSingleString = "id" };
                        client.AddOrUpdateDataSourceConfiguration(new List<ZalroNorDataSourceConfigurationItem> { item });
                        // The index field string set on the client comes back from the service as
                        // a parsed one-element list.
                        Assert.Equal(new[] { "id" }, client.GetDataSourceConfiguration().Single(i => i.DataSourceId == item.DataSourceId).IndexedFields);
                        Assert.True(client.RemoveDataSourceConfiguration(item.DataSourceId));

                        var export = new DatasourceExportItem { ReportName = "wire", SaveExtension = "CalvoNix.CSV" };
                        // A new export item already has a parameter collection, so a value can be
                        // added without creating one.
                        export.SaveExtensionParameters.Add(new SaveExtensionParameter { Name = "Seperator", Value = ";" });
                        client.AddOrUpdateDataSourceExportConfigurationItems(new List<DatasourceExportItem> { export });
                        var stored = client.GetDatasourceExportConfigurationItems().Single(i => i.DataSourceExportId == export.DataSourceExportId);
                        // A parameter value must survive storage and the trip back over WCF.
                        Assert.Equal(";", stored.SaveExtensionParameters.Single(p => p.Name == "Seperator").Value);
                        Assert.True(client.RemoveDatasourceExportConfigurationItem(export.DataSourceExportId));
                    }
                }, BackendFixture.BuildOutput("DataCollection.Agent.Host.WpfApplication", "net48", "DataCollection.Agent.Host.WpfApplication.exe.config"));
            }
            finally
            {
                // mono-service stops the service (OnStop) on SIGTERM.
                Process.Start("kill", service.Id.ToString()).WaitForExit();
                // Waits at most ten seconds; the result is not checked, so a service that is slow
                // to stop does not fail the test.
                service.WaitForExit(10000);
            }
        }

        /// <summary>
        /// Calls a private, parameterless instance method by name and returns its Task&lt;bool&gt;.
        /// A misspelled name makes GetMethod return null, and the call then fails.
        /// </summary>
        private static Task<bool> Pass(DataCollectionWindowsService service, string name)
        {
            return (Task<bool>)typeof(DataCollectionWindowsService).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);
        }

        [Fact]
        public async Task ScheduledPassImportsDueSourcesAndCreatesThenDownloadsDueExports()
        {
            // Both stores start empty, so each scheduled pass sees only the items added below.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datasources.xml"));
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datasourceExports.xml"));
            var agent = new DataCollectionAgentService();
            var connection = "Data Source=" + BackendFixture.CreateDatabase(new object[] { 1, "oak", 10.0 }, new object[] { 2, "elm", 12.5 });
            // This source is due, since its next update was one minute ago, and its frequency is
            // given as 1440.
            var due = new ZalroNorDataSourceConfigurationItem
            {
                DataSourceName = "due", TargetZalroNorCollection = "trees", DataProvider = "Mono.Data.Sqlite", ConnectionString = connection,
                SelectStatement = "SELECT id, name, price FROM items", IndexFieldsAsSingleString = "id",
                IsBackgroundUpdateable = true, UpdateFrequency = 1440, NextUpdateOn = DateTime.UtcNow.AddMinutes(-1)
            };
            // This source is not due for another hour, so the import pass must skip it.
            var later = new ZalroNorDataSourceConfigurationItem
            {
                DataSourceName = "later", TargetZalroNorCollection = "shrubs", DataProvider = "Mono.Data.Sqlite", ConnectionString = connection,
                SelectStatement = "SELECT id, name, price FROM items", IsBackgroundUpdateable = true, UpdateFrequency = 6, NextUpdateOn = DateTime.UtcNow.AddHours(1)
            };
            agent.AddOrUpdateDataSourceConfiguration(new List<ZalroNorDataSourceConfigurationItem> { due, later });
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            agent.AddOrUpdateDataSourceExportConfigurationItems(new List<DatasourceExportItem>
            {
                new DatasourceExportItem
                {
                    // The export is due, and its DownloadStartOn is DateTime.MinValue. It has no
                    // blob name yet, so the first export pass should create the report rather than
                    // download it.
                    ReportName = "trees", ReportPath = "/reports/trees", JaspersoftExportOption = "csv", JaspersoftExportLocation = folder,
                    IsBackgroundDownloadable = true, UpdateFrequency = 1440, DownloadStartOn = DateTime.MinValue, NextDownloadOn = DateTime.UtcNow.AddMinutes(-1)
                }
            });
            var service = new DataCollectionWindowsService();

            // The order matters: the import fills the "trees" collection that the report reads.
            // The first export pass then creates the report, and the second pass downloads it.
            await Pass(service, "ProcessDatasourceImport");
            await Pass(service, "ProcessDatasourceExport");
            // A snapshot taken between the two export passes, used below to check the state right
            // after creation.
            var created = agent.GetDatasourceExportConfigurationItems().Single();
            await Pass(service, "ProcessDatasourceExport");

            var items = agent.GetDataSourceConfiguration();
            var imported = items.Single(i => i.DataSourceName == "due");
            // After the pass the frequency reads 24 and the next update falls 23.9 to 24 hours
            // from now. Starting from 1440, that means the value is stored as 24 and the next time
            // is counted in hours from the pass.
            Assert.Equal(24, imported.UpdateFrequency);
            Assert.InRange(imported.NextUpdateOn, DateTime.UtcNow.AddHours(23.9), DateTime.UtcNow.AddHours(24));
            Assert.NotNull(imported.LastProcessedFileCRCCode);
            // The source that was not due was never imported, so it has no checksum.
            Assert.Null(items.Single(i => i.DataSourceName == "later").LastProcessedFileCRCCode);
            // Both rows of the test database must have been imported into "trees".
            Assert.Equal(2, (await agent.GetDataSources()).Data.Single(d => d.Name == "trees").LastNumberOfItemsImported);

            // Creating the report reschedules the export the same way the import was rescheduled:
            // a frequency of 24 and the next run about 24 hours ahead.
            Assert.Equal(24, created.UpdateFrequency);
            Assert.InRange(created.NextDownloadOn, DateTime.UtcNow.AddHours(23.9), DateTime.UtcNow.AddHours(24));
            Assert.NotNull(created.DownloadBlobname);
            // The downloaded file shows number formatting: 10.0 is written as "10" and 12.5 as
            // "12.5".
            Assert.Equal("id;name;price\n1;oak;10\n2;elm;12.5\n", File.ReadAllText(Path.Combine(folder, "trees.csv")));
            // The store is read again after the second pass, because the snapshot above predates
            // the download.
            Assert.NotEqual(DateTime.MinValue, agent.GetDatasourceExportConfigurationItems().Single().DownloadFinishedOn);
        }
    }
}
