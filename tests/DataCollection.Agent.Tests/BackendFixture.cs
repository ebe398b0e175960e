/*
 * Gives the tests a running backend and throwaway databases. The fixture starts the stub backend
 * as a separate dotnet process at the address from the app settings, waits until its port accepts
 * connections, and kills it on Dispose. Start can be called again to restart it empty or with
 * another API key. CreateDatabase and Execute build one SQLite file per data source under test,
 * and BuildOutput finds the stub's built dll from this test assembly's own output folder.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace DataCollection.Agent.Tests
{
    /// <summary>
    /// Starts the backend stand-in (stubs/PresentationService) at the address of the setting
    /// PresentationServiceEndPointAddress, with the API key of DataCollection.Tenant.APIKey.
    /// </summary>
    public sealed class BackendFixture : IDisposable
    {
        /// <summary>
        /// Null until the first Start; Dispose kills it only while it is still running.
        /// </summary>
        private Process m_Process;

        public BackendFixture()
        {
            Start(ConfigurationManager.AppSettings["DataCollection.Tenant.APIKey"]);
        }

        public static Uri Address
        {
            get { return new Uri(ConfigurationManager.AppSettings["PresentationServiceEndPointAddress"]); }
        }

        /// <summary>
        /// (Re)starts the stand-in with the given API key; its data starts empty.
        /// </summary>
        public void Start(string apiKey)
        {
            // Stops any earlier process first, so it has exited before the new one binds the same
            // port; the new process starts with empty in-memory data.
            Dispose();
            var dll = BuildOutput(Path.Combine("stubs", "PresentationService"), "net10.0", "PresentationService.dll");
            var urls = Address.GetLeftPart(UriPartial.Authority);
            m_Process = Process.Start(new ProcessStartInfo("dotnet", string.Format("\"{0}\" --Urls {1} --ApiKey {2}", dll, urls, apiKey))
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(dll)
            });

            // Process.Start returns before the server listens, so without this wait the first
            // request could be refused.
            WaitForPort(Address);
        }

        public static void WaitForPort(Uri address)
        {
            // Retries every 200 ms. The exception filter lets the failure at attempt 100
            // propagate, so it gives up after about 100 sleeps, roughly 20 seconds.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (new TcpClient(address.Host, address.Port))
                    {
                        return;
                    }
                }
                catch (SocketException) when (attempt < 100)
                {
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>
        /// A file in the build output of another project of the solution; bin/configuration/net48
        /// of this project mirrors bin/configuration/framework of that one.
        /// </summary>
        public static string BuildOutput(string project, string framework, string file)
        {
            var bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            // Five levels up from the output folder is the solution root. For example,
            // root/tests/DataCollection.Agent.Tests/bin/Debug/net48 gives root, and
            // bin.Parent.Name gives Debug.
            var root = bin.Parent.Parent.Parent.Parent.Parent.FullName;
            return Path.Combine(root, project, "bin", bin.Parent.Name, framework, file);
        }

        /// <summary>
        /// A new SQLite database (through the Mono.Data.Sqlite provider) holding the table
        /// items(id, name, price) with the given rows.
        /// </summary>
        public static string CreateDatabase(params object[][] rows)
        {
            // A GUID file name in the temp folder gives each call its own database, so tests never
            // share rows. The files are not deleted here.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            var factory = DbProviderFactories.GetFactory("Mono.Data.Sqlite");
            using (var connection = factory.CreateConnection())
            {
                connection.ConnectionString = "Data Source=" + path;
                connection.Open();
                Execute(connection, "CREATE TABLE items (id INTEGER, name TEXT, price REAL)");
                foreach (var row in rows)
                {
                    // Each row must hold id, name and price in that order, because Execute binds
                    // values by position.
                    Execute(connection, "INSERT INTO items VALUES (@id, @name, @price)", row);
                }
            }

            return path;
        }

        public static void Execute(IDbConnection connection, string sql, params object[] values)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                // Values map by position to these names, so at most three can be given. With none,
                // as for CREATE TABLE, no parameters are added.
                var names = new[] { "@id", "@name", "@price" };
                for (int i = 0; i < values.Length; i++)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = names[i];
                    parameter.Value = values[i];
                    command.Parameters.Add(parameter);
                }

                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            if (m_Process != null && !m_Process.HasExited)
            {
                // Waits after Kill so the process has ended before Start or the next test goes on.
                m_Process.Kill();
                m_Process.WaitForExit();
            }
        }
    }

    /// <summary>
    /// Test classes marked with Collection("backend") share one BackendFixture instance, so the
    /// backend starts once for the collection rather than once per test.
    /// </summary>
    [CollectionDefinition("backend")]
    public class BackendCollection : ICollectionFixture<BackendFixture>
    {
    }
}
