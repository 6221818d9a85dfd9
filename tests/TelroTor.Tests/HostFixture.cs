/*
 * Starts the example web host once for the whole Host collection and gives tests an HTTP client,
 * its registered services and raw SQL counts against the same MariaDB database. The connection
 * string goes into an environment variable before the factory is created, so the host and these
 * helpers use one database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using Xunit;

namespace TelroTor.Tests
{
    /// <summary>
    /// One example host for every test that needs it, on the database telrotor_test that the README's
    /// test command recreates. The host's state is process-wide, as nopCommerce's is, so these tests run
    /// one after another.
    /// </summary>
    public class HostFixture : IDisposable
    {
        private const string ConnectionString = "Server=127.0.0.1;Port=3306;Database=telrotor_test;User ID=telrotor;Password=telrotor;";

        public HostFixture()
        {
            Environment.SetEnvironmentVariable("TELROTOR_CONNECTION_STRING", ConnectionString);
            this.Factory = new WebApplicationFactory<Program>();
            // Redirects are not followed so tests can assert on the Location header of each
            // response.
            this.Client = this.Factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        }

        public WebApplicationFactory<Program> Factory { get; }

        public HttpClient Client { get; }

        public T Get<T>()
        {
            return this.Factory.Services.GetRequiredService<T>();
        }

        public Task<HttpResponseMessage> PostAsync(string url, params (string Name, string Value)[] fields)
        {
            return this.Client.PostAsync(url, new FormUrlEncodedContent(fields.Select(x => new KeyValuePair<string, string>(x.Name, x.Value))));
        }

        public long Count(string sql, object value)
        {
            using (var connection = new MySqlConnection(ConnectionString))
            {
                connection.Open();
                var command = new MySqlCommand(sql, connection);
                command.Parameters.AddWithValue("@value", value);
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        public bool TableExists(string table)
        {
            // DATABASE() limits the lookup to the schema of the connection string, so a table with
            // the same name in another schema does not count.
            return this.Count("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = DATABASE() AND table_name = @value", table) == 1;
        }

        public void Dispose()
        {
            this.Factory.Dispose();
        }
    }

    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }
}
