/*
 * Runs one select statement through an ADO.NET provider factory chosen by its invariant name and
 * returns the rows in a DataSet whose columns are all text. The three properties must be set, by
 * the constructor or the setters, before LoadData is called.
 */
using System.Data;
using System.Data.Common;

namespace DataCollection.Agent.Core.Common
{
    public class DataAdapterGeneric
    {
        public string DataAdapterInvariantName { get; set; }
        public string ConnectionString { get; set; }
        public string SelectStatement { get; set; }

        #region "Constructors"

        public DataAdapterGeneric()
        {
        }

        public DataAdapterGeneric(string dataAdapterInvariantName, string connectionString,
            string selectStatement)
        {
            DataAdapterInvariantName = dataAdapterInvariantName;
            ConnectionString = connectionString;
            SelectStatement = selectStatement;
        }

        #endregion

        #region "Methods"



        /// <summary>
        /// Loads the result of the select statement, all columns as text; a preview holds the first 10 rows only
        /// </summary>
        /// <returns></returns>
        public DataSet LoadData(bool previewData)
        {
            var result = new DataSet();

            var dataProvider = DbProviderFactories.GetFactory(DataAdapterInvariantName);

            if (dataProvider != null)
            {
                var dbConnection = dataProvider.CreateConnection();
                dbConnection.ConnectionString = ConnectionString;

                using (dbConnection)
                {
                    var dbCommand = dataProvider.CreateCommand();
                    dbCommand.CommandText = SelectStatement;
                    dbCommand.Connection = dbConnection;

                    var dataAdapter = dataProvider.CreateDataAdapter();
                    dataAdapter.SelectCommand = dbCommand;

                    // FillSchema creates the table and its columns from the source first, so their
                    // types can be changed before any row is loaded.
                    dataAdapter.FillSchema(result, SchemaType.Source);

                    // With every column set to string, Fill converts each value to text, so a
                    // numeric 5 arrives as "5".
                    foreach (DataColumn col in result.Tables[0].Columns)
                        col.DataType = typeof(string);

                    // A preview starts at record 0 and keeps at most 10 rows; otherwise every row
                    // is loaded into the table that FillSchema created.
                    if (previewData)
                        dataAdapter.Fill(result, 0, 10, result.Tables[0].TableName);
                    else
                        dataAdapter.Fill(result, result.Tables[0].TableName);

                    dbConnection.Close();
                }
            }
            return result;
        }
        #endregion
    }
}
