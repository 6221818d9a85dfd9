// Replacement of the DotEntity API that TelroTor calls (stubs/DotEntity): not DotEntity itself.
using System;
using System.Data.Common;

namespace DotEntity.Providers
{
    /// <summary>
    /// The SQL dialect and driver of one database engine.
    /// </summary>
    public interface IDatabaseProvider
    {
        /// <summary>Creates a new, unopened connection.</summary>
        DbConnection CreateConnection(string connectionString);

        /// <summary>Quotes a table or column name.</summary>
        string QuoteIdentifier(string name);

        /// <summary>
        /// Gets the column type for a CLR type (never a Nullable; enums arrive as their underlying type),
        /// without NULL / NOT NULL.
        /// </summary>
        string GetColumnType(Type type);

        /// <summary>Gets the full definition of an auto-increment integer primary key, after the column name.</summary>
        string AutoIncrementKeyDefinition { get; }

        /// <summary>Gets the statement that returns the key of the row inserted just before, in the same batch.</summary>
        string LastInsertIdSql { get; }

        /// <summary>Wraps a column list into a statement that creates the table when it is missing.</summary>
        string CreateTableIfNotExistsSql(string tableName, string columnDefinitions);

        /// <summary>Gets a statement that drops the table when it exists.</summary>
        string DropTableIfExistsSql(string tableName);

        /// <summary>Appends paging to an ordered SELECT statement.</summary>
        string Page(string orderedSelectSql, long offset, int count);
    }
}
