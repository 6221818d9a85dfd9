// Replacement of the DotEntity API that TelroTor calls (stubs/DotEntity): not DotEntity itself.
using System.Linq;

namespace DotEntity
{
    /// <summary>
    /// Entry point for schema operations, called as <c>DotEntity.DotEntity.Database</c>.
    /// </summary>
    public static class DotEntity
    {
        /// <summary>Gets the schema operations.</summary>
        public static DatabaseOperations Database { get; } = new DatabaseOperations();
    }

    /// <summary>
    /// Creates and drops entity tables inside a given transaction.
    /// </summary>
    public sealed class DatabaseOperations
    {
        internal DatabaseOperations()
        {
        }

        /// <summary>Creates the table of <typeparamref name="T"/> when it does not exist.</summary>
        public void CreateTable<T>(IDotEntityTransaction transaction) where T : class
        {
            var provider = transaction.Provider;
            var map = EntityMap.Get(typeof(T));
            var columns = map.Columns.Select(c => provider.QuoteIdentifier(c.Name) + " " + (c.IsKey
                ? provider.AutoIncrementKeyDefinition
                : provider.GetColumnType(c.StorageType) + (c.IsNullable ? " NULL" : " NOT NULL")));
            string sql = provider.CreateTableIfNotExistsSql(map.TableName, string.Join(", ", columns));
            Sql.Execute(transaction.Connection, transaction.Transaction, sql);
        }

        /// <summary>Drops the table of <typeparamref name="T"/> when it exists.</summary>
        public void DropTable<T>(IDotEntityTransaction transaction) where T : class
        {
            var map = EntityMap.Get(typeof(T));
            Sql.Execute(transaction.Connection, transaction.Transaction, transaction.Provider.DropTableIfExistsSql(map.TableName));
        }
    }
}
