using DataCollection.Agent.Core.Common.Instrumentation;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace DataCollection.Agent.Core.Common
{
    /// <summary>
    /// Lists data providers as invariant name to display name.
    /// </summary>
    public static class DataProviders
    {
        public static Dictionary<string, string> Get()
        {
            var result = new Dictionary<string, string>();

            /* As there is no method to retrieve the installed .net data providers, iterate through the factory classes */
            var factories = DbProviderFactories.GetFactoryClasses();

            foreach (DataRow row in factories.Rows)
            {
                // Column 2 is read, so the count check of 2 admits a row with only two items;
                // column 0 is the display name and column 2 the invariant name.
                if (row.ItemArray != null && row.ItemArray.Count() >= 2 && row[0] != null && row[2] != null)
                {
                    try
                    {
                        // Some factories are registered twice, the duplicate is logged and skipped
                        result.Add(row[2].ToString(), row[0].ToString());
                    }
                    catch (Exception exc)
                    {
                        var errorText = string.Format("Unable to add DataProvider to collection, error : {0}", exc.Message);

                        DataCollectionAgentEventSource.Log.Failure(errorText);
                    }
                }
            }

            /* Also add these standard providers */
            result.Add(".netsql", ".Net Framework Data provider for SqlServer");
            // These keys are added without a guard, so Get throws if a registered factory already
            // uses one of them.
            result.Add(".netodbc", ".Net Framework Data provider for Odbc");
            result.Add(".netoledb", ".Net Framework Data provider for OleDb");

            return result;
        }
    }
}
