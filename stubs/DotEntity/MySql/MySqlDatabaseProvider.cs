// Replacement of the DotEntity API that TelroTor calls (stubs/DotEntity): not DotEntity itself.
using System;
using System.Data.Common;
using DotEntity.Providers;
using MySqlConnector;

namespace DotEntity.MySql
{
    /// <summary>
    /// MySQL / MariaDB dialect on MySqlConnector.
    /// </summary>
    public class MySqlDatabaseProvider : IDatabaseProvider
    {
        public string AutoIncrementKeyDefinition => "INT NOT NULL AUTO_INCREMENT PRIMARY KEY";

        public string LastInsertIdSql => "SELECT LAST_INSERT_ID();";

        public DbConnection CreateConnection(string connectionString)
        {
            return new MySqlConnection(connectionString);
        }

        public string QuoteIdentifier(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }

        public string GetColumnType(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return "TINYINT(1)";
                case TypeCode.Byte: return "TINYINT UNSIGNED";
                case TypeCode.SByte: return "TINYINT";
                case TypeCode.Int16: return "SMALLINT";
                case TypeCode.UInt16: return "SMALLINT UNSIGNED";
                case TypeCode.Int32: return "INT";
                case TypeCode.UInt32: return "INT UNSIGNED";
                case TypeCode.Int64: return "BIGINT";
                case TypeCode.UInt64: return "BIGINT UNSIGNED";
                case TypeCode.Single: return "FLOAT";
                case TypeCode.Double: return "DOUBLE";
                case TypeCode.Decimal: return "DECIMAL(18,4)";
                case TypeCode.DateTime: return "DATETIME(6)";
                case TypeCode.Char: return "CHAR(1)";
                case TypeCode.String: return "LONGTEXT";
            }

            if (type == typeof(Guid))
            {
                return "CHAR(36)";
            }

            if (type == typeof(byte[]))
            {
                return "LONGBLOB";
            }

            throw new NotSupportedException("No MySQL column type for " + type.FullName + ".");
        }

        public string CreateTableIfNotExistsSql(string tableName, string columnDefinitions)
        {
            return "CREATE TABLE IF NOT EXISTS " + this.QuoteIdentifier(tableName) + " (" + columnDefinitions + ");";
        }

        public string DropTableIfExistsSql(string tableName)
        {
            return "DROP TABLE IF EXISTS " + this.QuoteIdentifier(tableName) + ";";
        }

        public string Page(string orderedSelectSql, long offset, int count)
        {
            return orderedSelectSql + " LIMIT " + offset + ", " + count;
        }
    }
}
