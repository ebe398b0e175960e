/*
 * Checks that data source settings round-trip through datasources.xml beside the test binaries.
 * Two items are added, read back in name order and matched by id, and then one is removed by id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataCollection.Agent.Core.Contracts;
using DataCollection.Agent.Core.Services;
using Xunit;

namespace DataCollection.Agent.Tests
{
    public class DataSourceSettingsTests
    {
        [Fact]
        public void SettingsAreAddedReadAndRemovedInDatasourcesXml()
        {
            // Starting with no file means the assertions see only the two items added below.
            // File.Delete does nothing when the file is absent.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datasources.xml"));
            var service = new DataCollectionAgentService();
            var first = new ZalroNorDataSourceConfigurationItem { DataSourceName = "b-orders", TargetZalroNorCollection = "orders" };
            var second = new ZalroNorDataSourceConfigurationItem { DataSourceName = "a-customers", TargetZalroNorCollection = "customers" };

            service.AddOrUpdateDataSourceConfiguration(new List<ZalroNorDataSourceConfigurationItem> { first, second });

            var stored = service.GetDataSourceConfiguration();
            Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datasources.xml")));
            // The items were added as "b-orders" then "a-customers", yet they are expected back in
            // name order, not insertion order.
            Assert.Equal(new[] { "a-customers", "b-orders" }, stored.Select(i => i.DataSourceName));
            Assert.Equal("orders", stored.Single(i => i.DataSourceId == first.DataSourceId).TargetZalroNorCollection);

            Assert.True(service.RemoveDataSourceConfiguration(first.DataSourceId));
            // A freshly generated id matches no stored item, so removal is expected to report
            // false rather than throw.
            Assert.False(service.RemoveDataSourceConfiguration(Guid.NewGuid()));
            Assert.Equal(new[] { second.DataSourceId }, service.GetDataSourceConfiguration().Select(i => i.DataSourceId));
        }
    }
}
