// Replacement of the DotEntity API that TelroTor calls (stubs/DotEntity): not DotEntity itself.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace DotEntity
{
    /// <summary>
    /// One mapped column: a public read/write property of a simple type.
    /// </summary>
    internal sealed class EntityColumn
    {
        public string Name { get; set; }

        public PropertyInfo Property { get; set; }

        /// <summary>Gets or sets the stored type: Nullable unwrapped, enums as their underlying type.</summary>
        public Type StorageType { get; set; }

        public bool IsNullable { get; set; }

        public bool IsKey { get; set; }
    }

    /// <summary>
    /// How a type maps to a table: table name = type name, "Id" = auto-increment key.
    /// </summary>
    internal sealed class EntityMap
    {
        private static readonly ConcurrentDictionary<Type, EntityMap> Maps = new ConcurrentDictionary<Type, EntityMap>();

        private EntityMap(Type type)
        {
            this.TableName = type.Name;
            var ignored = DotEntityDb.GetIgnoredColumns(type);

            // A property hidden with "new" shows up once per declaring type: keep the most derived one.
            this.Columns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                    && p.GetGetMethod() != null && p.GetSetMethod() != null)
                .GroupBy(p => p.Name)
                .Select(g => g.OrderByDescending(p => Depth(p.DeclaringType)).First())
                .Where(p => IsSimple(p.PropertyType) && !ignored.Contains(p.Name))
                .Select(p => CreateColumn(p))
                .OrderBy(c => c.IsKey ? 0 : 1)
                .ToList();
            this.Key = this.Columns.FirstOrDefault(c => c.IsKey);
        }

        public string TableName { get; }

        public IReadOnlyList<EntityColumn> Columns { get; }

        /// <summary>Gets the "Id" column, or null when the type has none.</summary>
        public EntityColumn Key { get; }

        public static EntityMap Get(Type type)
        {
            return Maps.GetOrAdd(type, t => new EntityMap(t));
        }

        public static void Forget(Type type)
        {
            Maps.TryRemove(type, out _);
        }

        public EntityColumn Find(string name)
        {
            return this.Columns.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public EntityColumn RequireKey()
        {
            return this.Key ?? throw new InvalidOperationException(this.TableName + " has no Id column.");
        }

        /// <summary>Builds an entity from the current row; unknown columns are skipped.</summary>
        public T Read<T>(DbDataReader reader) where T : new()
        {
            var entity = new T();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                var column = this.Find(reader.GetName(i));
                if (column != null)
                {
                    column.Property.SetValue(entity, FromDb(reader.GetValue(i), column.Property.PropertyType));
                }
            }

            return entity;
        }

        /// <summary>Turns a CLR value into a parameter value.</summary>
        public static object ToDb(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }

            var type = value.GetType();
            return type.IsEnum ? Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture) : value;
        }

        /// <summary>Converts a value read from the database to a property type.</summary>
        public static object FromDb(object value, Type targetType)
        {
            var underlying = Nullable.GetUnderlyingType(targetType);
            if (value == null || value is DBNull)
            {
                return targetType.IsValueType && underlying == null ? Activator.CreateInstance(targetType) : null;
            }

            var type = underlying ?? targetType;
            if (type.IsInstanceOfType(value))
            {
                return value;
            }

            if (type.IsEnum)
            {
                return Enum.ToObject(type, Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
            }

            if (type == typeof(Guid))
            {
                return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
            }

            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static EntityColumn CreateColumn(PropertyInfo property)
        {
            var underlying = Nullable.GetUnderlyingType(property.PropertyType);
            var type = underlying ?? property.PropertyType;
            return new EntityColumn
            {
                Name = property.Name,
                Property = property,
                StorageType = type.IsEnum ? Enum.GetUnderlyingType(type) : type,
                IsNullable = underlying != null || !type.IsValueType,
                IsKey = property.Name == "Id" && (type == typeof(int) || type == typeof(long)),
            };
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(byte[]);
        }

        private static int Depth(Type type)
        {
            int depth = 0;
            for (var t = type; t != null; t = t.BaseType)
            {
                depth++;
            }

            return depth;
        }
    }

    /// <summary>
    /// Runs parameterised SQL; values are bound as @p0, @p1, ... in list order.
    /// </summary>
    internal static class Sql
    {
        public static DbCommand Command(DbConnection connection, DbTransaction transaction, string sql, IList<object> values = null)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = transaction;
            for (int i = 0; values != null && i < values.Count; i++)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i.ToString(CultureInfo.InvariantCulture);
                parameter.Value = EntityMap.ToDb(values[i]);
                command.Parameters.Add(parameter);
            }

            return command;
        }

        public static int Execute(DbConnection connection, DbTransaction transaction, string sql, IList<object> values = null)
        {
            using (var command = Command(connection, transaction, sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        public static object Scalar(DbConnection connection, DbTransaction transaction, string sql, IList<object> values = null)
        {
            using (var command = Command(connection, transaction, sql, values))
            {
                return command.ExecuteScalar();
            }
        }
    }
}
