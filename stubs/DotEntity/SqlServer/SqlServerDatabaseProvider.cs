// Replacement of the DotEntity API that TelroTor calls (stubs/DotEntity): not DotEntity itself.
using System;
using System.Data.Common;
using DotEntity.Providers;
using Microsoft.Data.SqlClient;

namespace DotEntity.SqlServer
{
    /// <summary>
    /// SQL Server dialect on Microsoft.Data.SqlClient (compiled, not run in this project's tests).
    /// </summary>
    public class SqlServerDatabaseProvider : IDatabaseProvider
    {
        public string AutoIncrementKeyDefinition => "INT NOT NULL IDENTITY(1,1) PRIMARY KEY";

        public string LastInsertIdSql => "SELECT CAST(SCOPE_IDENTITY() AS INT);";

        public DbConnection CreateConnection(string connectionString)
        {
            return new SqlConnection(connectionString);
        }

        public string QuoteIdentifier(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        public string GetColumnType(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return "BIT";
                case TypeCode.Byte: return "TINYINT";
                case TypeCode.SByte: return "SMALLINT";
                case TypeCode.Int16: return "SMALLINT";
                case TypeCode.UInt16: return "INT";
                case TypeCode.Int32: return "INT";
                case TypeCode.UInt32: return "BIGINT";
                case TypeCode.Int64: return "BIGINT";
                case TypeCode.UInt64: return "DECIMAL(20,0)";
                case TypeCode.Single: return "REAL";
                case TypeCode.Double: return "FLOAT";
                case TypeCode.Decimal: return "DECIMAL(18,4)";
                case TypeCode.DateTime: return "DATETIME2";
                case TypeCode.Char: return "NCHAR(1)";
                case TypeCode.String: return "NVARCHAR(MAX)";
            }

            if (type == typeof(Guid))
            {
                return "UNIQUEIDENTIFIER";
            }

            if (type == typeof(byte[]))
            {
                return "VARBINARY(MAX)";
            }

            throw new NotSupportedException("No SQL Server column type for " + type.FullName + ".");
        }

        public string CreateTableIfNotExistsSql(string tableName, string columnDefinitions)
        {
            string literal = "N'" + this.QuoteIdentifier(tableName).Replace("'", "''") + "'";
            return "IF OBJECT_ID(" + literal + ", N'U') IS NULL CREATE TABLE "
                + this.QuoteIdentifier(tableName) + " (" + columnDefinitions + ");";
        }

        public string DropTableIfExistsSql(string tableName)
        {
            return "DROP TABLE IF EXISTS " + this.QuoteIdentifier(tableName) + ";";
        }

        public string Page(string orderedSelectSql, long offset, int count)
        {
            return orderedSelectSql + " OFFSET " + offset + " ROWS FETCH NEXT " + count + " ROWS ONLY";
        }
    }
}
