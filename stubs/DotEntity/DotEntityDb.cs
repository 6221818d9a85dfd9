// Replacement of the DotEntity API that TelroTor calls (stubs/DotEntity): not DotEntity itself.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using DotEntity.Enumerations;
using DotEntity.Providers;
using DotEntity.Versioning;

namespace DotEntity
{
    /// <summary>
    /// Global setup: connection, ignored columns and versioned schema changes.
    /// </summary>
    public static class DotEntityDb
    {
        private const string VersionsTable = "__DotEntityVersions";

        private static readonly object Sync = new object();

        private static readonly Dictionary<Type, HashSet<string>> IgnoredColumns = new Dictionary<Type, HashSet<string>>();

        private static readonly Dictionary<string, List<IDatabaseVersion>> Versions = new Dictionary<string, List<IDatabaseVersion>>();

        /// <summary>Gets the connection string given to <see cref="Initialize"/>.</summary>
        public static string ConnectionString { get; private set; }

        /// <summary>Gets the provider given to <see cref="Initialize"/>.</summary>
        public static IDatabaseProvider Provider { get; private set; }

        /// <summary>Gets the select mode given to <see cref="Initialize"/> (stored only).</summary>
        public static SelectQueryMode SelectQueryMode { get; private set; }

        /// <summary>Sets the connection string and provider used by every later call.</summary>
        public static void Initialize(string connectionString, IDatabaseProvider provider, SelectQueryMode selectQueryMode)
        {
            ConnectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            Provider = provider ?? throw new ArgumentNullException(nameof(provider));
            SelectQueryMode = selectQueryMode;
        }

        /// <summary>Stops mapping the named properties of <typeparamref name="T"/> as columns.</summary>
        public static void IgnoreColumns<T>(params string[] columnNames)
        {
            lock (Sync)
            {
                if (!IgnoredColumns.TryGetValue(typeof(T), out var names))
                {
                    names = new HashSet<string>(StringComparer.Ordinal);
                    IgnoredColumns[typeof(T)] = names;
                }

                names.UnionWith(columnNames ?? new string[0]);
            }

            EntityMap.Forget(typeof(T));
        }

        /// <summary>Queues versions for a context, in order; a VersionKey already queued there is skipped.</summary>
        public static void EnqueueVersions(string contextKey, params IDatabaseVersion[] versions)
        {
            lock (Sync)
            {
                if (!Versions.TryGetValue(contextKey, out var queue))
                {
                    queue = new List<IDatabaseVersion>();
                    Versions[contextKey] = queue;
                }

                foreach (var version in versions ?? new IDatabaseVersion[0])
                {
                    if (version != null && !queue.Any(v => v.VersionKey == version.VersionKey))
                    {
                        queue.Add(version);
                    }
                }
            }
        }

        /// <summary>Applies, in queue order, each queued version of the context that is not recorded yet.</summary>
        public static void UpdateDatabaseToLatestVersion(string contextKey)
        {
            var applied = EnsureVersionsTable(contextKey);
            foreach (var version in Queued(contextKey).Where(v => !applied.Contains(v.VersionKey)))
            {
                using (var transaction = BeginTransaction())
                {
                    version.Upgrade(transaction);
                    Sql.Execute(transaction.Connection, transaction.Transaction,
                        "INSERT INTO " + Q(VersionsTable) + " (" + Q("ContextKey") + ", " + Q("VersionKey") + ") VALUES (@p0, @p1)",
                        new object[] { contextKey, version.VersionKey });
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Downgrades, newest first, the applied queued versions of the context that come after
        /// <paramref name="versionKey"/> in the queue; with a null key, all of them.
        /// </summary>
        public static void UpdateDatabaseToVersion(string contextKey, string versionKey)
        {
            var applied = EnsureVersionsTable(contextKey);
            var queue = Queued(contextKey);
            int keep = 0;
            if (versionKey != null)
            {
                keep = queue.FindIndex(v => v.VersionKey == versionKey) + 1;
                if (keep == 0)
                {
                    throw new ArgumentException("Version " + versionKey + " is not queued for " + contextKey + ".", nameof(versionKey));
                }
            }

            for (int i = queue.Count - 1; i >= keep; i--)
            {
                var version = queue[i];
                if (!applied.Contains(version.VersionKey))
                {
                    continue;
                }

                using (var transaction = BeginTransaction())
                {
                    version.Downgrade(transaction);
                    Sql.Execute(transaction.Connection, transaction.Transaction,
                        "DELETE FROM " + Q(VersionsTable) + " WHERE " + Q("ContextKey") + " = @p0 AND " + Q("VersionKey") + " = @p1",
                        new object[] { contextKey, version.VersionKey });
                    transaction.Commit();
                }
            }
        }

        internal static HashSet<string> GetIgnoredColumns(Type type)
        {
            lock (Sync)
            {
                return IgnoredColumns.TryGetValue(type, out var names)
                    ? new HashSet<string>(names, StringComparer.Ordinal)
                    : new HashSet<string>(StringComparer.Ordinal);
            }
        }

        /// <summary>Opens a new connection with the initialized connection string and provider.</summary>
        internal static DbConnection OpenConnection()
        {
            if (Provider == null)
            {
                throw new InvalidOperationException("DotEntityDb.Initialize has not been called.");
            }

            var connection = Provider.CreateConnection(ConnectionString);
            try
            {
                connection.Open();
                return connection;
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        private static DotEntityTransaction BeginTransaction()
        {
            var connection = OpenConnection();
            try
            {
                return new DotEntityTransaction(Provider, connection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        private static string Q(string name)
        {
            return Provider.QuoteIdentifier(name);
        }

        private static List<IDatabaseVersion> Queued(string contextKey)
        {
            lock (Sync)
            {
                return Versions.TryGetValue(contextKey, out var queue) ? queue.ToList() : new List<IDatabaseVersion>();
            }
        }

        /// <summary>Creates the versions table when missing and returns the keys recorded for the context.</summary>
        private static HashSet<string> EnsureVersionsTable(string contextKey)
        {
            using (var connection = OpenConnection())
            {
                string text = Provider.GetColumnType(typeof(string));
                string columns = Q("Id") + " " + Provider.AutoIncrementKeyDefinition + ", "
                    + Q("ContextKey") + " " + text + " NOT NULL, " + Q("VersionKey") + " " + text + " NOT NULL";
                Sql.Execute(connection, null, Provider.CreateTableIfNotExistsSql(VersionsTable, columns));
                var keys = new HashSet<string>(StringComparer.Ordinal);
                using (var command = Sql.Command(connection, null,
                    "SELECT " + Q("VersionKey") + " FROM " + Q(VersionsTable) + " WHERE " + Q("ContextKey") + " = @p0",
                    new object[] { contextKey }))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        keys.Add(reader.GetString(0));
                    }
                }

                return keys;
            }
        }
    }
}
