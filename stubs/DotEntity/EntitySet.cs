// Replacement of the DotEntity API that TelroTor calls (stubs/DotEntity): not DotEntity itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace DotEntity
{
    /// <summary>
    /// A filtered query over the table of <typeparamref name="T"/>.
    /// </summary>
    public interface IEntitySet<T>
    {
        /// <summary>Adds a filter, ANDed with the earlier ones.</summary>
        IEntitySet<T> Where(Expression<Func<T, bool>> where);

        /// <summary>Reads every matching row, ordered by Id.</summary>
        IEnumerable<T> Select();

        /// <summary>Reads one page (1-based) of matching rows, ordered by Id.</summary>
        IEnumerable<T> Select(int page, int count);

        /// <summary>Reads the first matching row, or null.</summary>
        T SelectSingle();
    }

    /// <summary>
    /// Row operations on the table of <typeparamref name="T"/>; each call opens and closes its own connection.
    /// </summary>
    public static class EntitySet<T> where T : class, new()
    {
        /// <summary>Inserts a row and sets the entity's Id.</summary>
        public static void Insert(T entity)
        {
            Insert(new[] { entity ?? throw new ArgumentNullException(nameof(entity)) });
        }

        /// <summary>Inserts the rows in one transaction and sets each entity's Id.</summary>
        public static void Insert(T[] entities)
        {
            if (entities == null || entities.Length == 0)
            {
                return;
            }

            var map = EntityMap.Get(typeof(T));
            var provider = DotEntityDb.Provider;
            var key = map.RequireKey();
            var columns = map.Columns.Where(c => !c.IsKey).ToList();
            string sql = "INSERT INTO " + provider.QuoteIdentifier(map.TableName)
                + " (" + string.Join(", ", columns.Select(c => provider.QuoteIdentifier(c.Name))) + ") VALUES ("
                + string.Join(", ", columns.Select((c, i) => "@p" + i)) + "); " + provider.LastInsertIdSql;
            using (var connection = DotEntityDb.OpenConnection())
            using (var transaction = connection.BeginTransaction())
            {
                foreach (var entity in entities)
                {
                    var values = columns.Select(c => c.Property.GetValue(entity)).ToList();
                    object id = Sql.Scalar(connection, transaction, sql, values);
                    key.Property.SetValue(entity, EntityMap.FromDb(id, key.Property.PropertyType));
                }

                transaction.Commit();
            }
        }

        /// <summary>Updates the row with the entity's Id.</summary>
        public static void Update(T entity)
        {
            var map = EntityMap.Get(typeof(T));
            var provider = DotEntityDb.Provider;
            var key = map.RequireKey();
            var columns = map.Columns.Where(c => !c.IsKey).ToList();
            var values = columns.Select(c => c.Property.GetValue(entity)).ToList();
            values.Add(key.Property.GetValue(entity));
            string sql = "UPDATE " + provider.QuoteIdentifier(map.TableName) + " SET "
                + string.Join(", ", columns.Select((c, i) => provider.QuoteIdentifier(c.Name) + " = @p" + i))
                + " WHERE " + provider.QuoteIdentifier(key.Name) + " = @p" + columns.Count;
            using (var connection = DotEntityDb.OpenConnection())
            {
                Sql.Execute(connection, null, sql, values);
            }
        }

        /// <summary>Deletes the row with the entity's Id.</summary>
        public static void Delete(T entity)
        {
            var map = EntityMap.Get(typeof(T));
            var provider = DotEntityDb.Provider;
            var key = map.RequireKey();
            string sql = "DELETE FROM " + provider.QuoteIdentifier(map.TableName)
                + " WHERE " + provider.QuoteIdentifier(key.Name) + " = @p0";
            using (var connection = DotEntityDb.OpenConnection())
            {
                Sql.Execute(connection, null, sql, new[] { key.Property.GetValue(entity) });
            }
        }

        /// <summary>Reads every row.</summary>
        public static IEnumerable<T> Select()
        {
            return Just().Select();
        }

        /// <summary>Starts a query with no filter.</summary>
        public static IEntitySet<T> Just()
        {
            return new EntityQuery<T>(new List<Expression<Func<T, bool>>>());
        }

        /// <summary>Starts a query with one filter.</summary>
        public static IEntitySet<T> Where(Expression<Func<T, bool>> where)
        {
            return Just().Where(where);
        }
    }

    /// <summary>
    /// Immutable query: each Where returns a new query with one more filter.
    /// </summary>
    internal sealed class EntityQuery<T> : IEntitySet<T> where T : class, new()
    {
        private readonly List<Expression<Func<T, bool>>> filters;

        public EntityQuery(List<Expression<Func<T, bool>>> filters)
        {
            this.filters = filters;
        }

        public IEntitySet<T> Where(Expression<Func<T, bool>> where)
        {
            var more = new List<Expression<Func<T, bool>>>(this.filters);
            more.Add(where ?? throw new ArgumentNullException(nameof(where)));
            return new EntityQuery<T>(more);
        }

        public IEnumerable<T> Select()
        {
            return this.Run(null, 0);
        }

        public IEnumerable<T> Select(int page, int count)
        {
            if (page < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(page), "Pages start at 1.");
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }

            return this.Run((page - 1L) * count, count);
        }

        public T SelectSingle()
        {
            return this.Run(0, 1).FirstOrDefault();
        }

        private List<T> Run(long? offset, int count)
        {
            var map = EntityMap.Get(typeof(T));
            var provider = DotEntityDb.Provider;
            var values = new List<object>();
            var conditions = this.filters.Select(f => "(" + new WhereTranslator(map, provider, f.Parameters[0], values).Condition(f.Body) + ")").ToList();
            string sql = "SELECT " + string.Join(", ", map.Columns.Select(c => provider.QuoteIdentifier(c.Name)))
                + " FROM " + provider.QuoteIdentifier(map.TableName)
                + (conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : string.Empty);
            if (map.Key != null)
            {
                sql += " ORDER BY " + provider.QuoteIdentifier(map.Key.Name);
            }

            if (offset.HasValue)
            {
                sql = provider.Page(sql, offset.Value, count);
            }

            var result = new List<T>();
            using (var connection = DotEntityDb.OpenConnection())
            using (var command = Sql.Command(connection, null, sql, values))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(map.Read<T>(reader));
                }
            }

            return result;
        }
    }
}
