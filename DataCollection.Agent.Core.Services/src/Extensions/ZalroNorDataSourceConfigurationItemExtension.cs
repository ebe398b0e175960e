/*
 * Loads the rows selected by a data-source configuration item into a DataTable and returns it
 * wrapped in a ServiceResult. GetDataTable picks a loader by matching DataProvider against three
 * built-in ADO.NET adapters, falling back to a generic adapter keyed by that provider string. It
 * then gives the table a default name, trims column names and builds a primary key from
 * IndexedFields. Preview mode loads the source schema plus only the first ten rows. Failures are
 * logged and reported through ErrorCode -1 and ErrorMessage rather than thrown.
 */
using DataCollection.Agent.Core.Common;
using DataCollection.Agent.Core.Common.Instrumentation;
using DataCollection.Agent.Core.Contracts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.SqlClient;

namespace DataCollection.Agent.Core.Services.Extensions
{
    public static class ZalroNorDataSourceConfigurationItemExtension
    {
        public static ServiceResult<DataTable> GetDataTable(this ZalroNorDataSourceConfigurationItem dataSourceItem, bool isPreview = false)
        {
            var result = new ServiceResult<DataTable>();
            try
            {
                DataTable dataTable = null;
                // The comparison is case-sensitive (ignoreCase is false), so a value such as
                // ".NETSQL" falls through to the generic loader with that string as its invariant
                // name.
                if (string.Compare(dataSourceItem.DataProvider, ".netsql", false) == 0)
                {
                    dataTable = GetDotNetSql(dataSourceItem, isPreview);
                }
                else if (string.Compare(dataSourceItem.DataProvider, ".netodbc", false) == 0)
                {
                    dataTable = GetDotNetOdbc(dataSourceItem, isPreview);
                }
                else if (string.Compare(dataSourceItem.DataProvider, ".netoledb", false) == 0)
                {
                    dataTable = GetDotNetOleDb(dataSourceItem, isPreview);
                }
                else
                {
                    dataTable = GetGenericDataTable(dataSourceItem, isPreview);
                }

                // A null table leaves Data null without setting an error code.
                if (dataTable != null)
                {
                    if (string.IsNullOrEmpty(dataTable.TableName))
                    {
                        dataTable.TableName = "DataCollection";
                    }

                    List<string> actualNames = new List<string>();

                    // Names are trimmed in place so they line up with the trimmed IndexedFields
                    // entries below; for example " Id " becomes "Id".
                    foreach (DataColumn col in dataTable.Columns)
                    {
                        string caption = col.ColumnName.Trim();
                        col.ColumnName = caption;
                        actualNames.Add(caption);
                    }

                    if (dataSourceItem.IndexedFields.Count > 0)
                    {
                        List<DataColumn> indexList = new List<DataColumn>();
                        foreach (string index in dataSourceItem.IndexedFields)
                        {
                            string caption = index.Trim();
                            // The actualNames check uses the list's case-sensitive comparison, so
                            // an index name must match a column's exact casing.
                            if (dataTable.Columns.Contains(caption) && actualNames.Contains(caption))
                            {
                                var col = dataTable.Columns[caption];
                                indexList.Add(col);
                            }
                            else
                            {
                                // A missing index does not stop the loop: the key is still built
                                // from the columns that were found and Data is still set, so a
                                // result can carry both data and an error, with the last missing
                                // name's message kept.
                                string msg = string.Format(@"The specified index {0} cannot be found in the data.", caption);
                                DataCollectionAgentEventSource.Log.Failure(msg);
                                result.ErrorCode = -1;
                                result.ErrorMessage = msg;
                            } 
                        }
                        // Assigning PrimaryKey throws if the loaded rows hold duplicate or null
                        // key values; the catch then reports it and Data stays unset.
                        dataTable.PrimaryKey = indexList.ToArray();
                    }

                    result.Data = dataTable;
                }
            }
            catch(Exception ex)
            {
                DataCollectionAgentEventSource.Log.Failure(ex.Message);
                result.ErrorCode = -1;
                result.ErrorMessage = ex.Message;
            }
            return result;
        }

        private static DataTable GetGenericDataTable(ZalroNorDataSourceConfigurationItem dataSourceItem, bool isPreview)
        {
            var adapter = new DataAdapterGeneric()
            {
                DataAdapterInvariantName = dataSourceItem.DataProvider,
                ConnectionString = dataSourceItem.ConnectionString,
                SelectStatement = dataSourceItem.SelectStatement
            };
            // Only the first table of the adapter's DataSet is used.
            return adapter.LoadData(isPreview).Tables[0];
        }

        private static DataTable GetDotNetSql(ZalroNorDataSourceConfigurationItem dataSourceItem, bool isPreview)
        { 
            var preview = new DataTable("DataCollection_dotnetsql");
            
            var adapter = new SqlDataAdapter(dataSourceItem.SelectStatement, dataSourceItem.ConnectionString);
            if (isPreview)
            {
                // Loading the schema first gives the table the source's column types and keys
                // before the rows arrive; Fill then reads at most 10 records starting at record 0.
                adapter.FillSchema(preview, SchemaType.Source);
                adapter.Fill(0, 10, preview);
            }
            else
            {
                adapter.Fill(preview);
            }
            return preview;
        }

        private static DataTable GetDotNetOleDb(ZalroNorDataSourceConfigurationItem dataSourceItem, bool isPreview)
        {
            var preview = new DataTable("DataCollection_dotnetoledb");
            // Same preview and full-load pattern as the SQL loader, using the OLE DB adapter.
            var adapter = new OleDbDataAdapter(dataSourceItem.SelectStatement, dataSourceItem.ConnectionString);
            if (isPreview)
            {
                adapter.FillSchema(preview, SchemaType.Source);
                adapter.Fill(0, 10, preview);
            }
            else
            {
                adapter.Fill(preview);
            }
            return preview;
        }

        private static DataTable GetDotNetOdbc(ZalroNorDataSourceConfigurationItem dataSourceItem, bool isPreview)
        {
            var preview = new DataTable("DataCollection_dotnetodbc");
            // Same preview and full-load pattern as the SQL loader, using the ODBC adapter.
            var adapter = new OdbcDataAdapter(dataSourceItem.SelectStatement, dataSourceItem.ConnectionString);
            if (isPreview)
            {
                adapter.FillSchema(preview, SchemaType.Source);
                adapter.Fill(0, 10, preview);
            }
            else
            {
                adapter.Fill(preview);
            }
            return preview;
        }

       
    }
}
