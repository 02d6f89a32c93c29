// Stand-in for Dapper.Contrib (not served by the NuGet feed here): the attributes and the
// Insert/InsertAsync/Update/Delete extension methods that the back-office code calls, built on Dapper.
using System.Collections;
using System.Data;
using System.Reflection;

namespace Dapper.Contrib.Extensions
{
    /// <summary>Names the table a class is stored in; without it the class name with an "s" added is used.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string tableName) => Name = tableName;

        public string Name { get; set; }
    }

    /// <summary>A key the database generates: left out of inserts, used to find the row.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {
    }

    /// <summary>A key the caller supplies: inserted, and used to find the row.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ExplicitKeyAttribute : Attribute
    {
    }

    /// <summary>Write(false) keeps a property out of inserts and updates.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class WriteAttribute : Attribute
    {
        public WriteAttribute(bool write) => Write = write;

        public bool Write { get; }
    }

    public static class SqlMapperExtensions
    {
        /// <summary>
        /// Inserts one entity, returning its generated key (or the row count when it has none),
        /// or a list of entities, returning the number of rows inserted.
        /// </summary>
        public static long Insert<T>(this IDbConnection connection, T entityToInsert, IDbTransaction transaction = null,
            int? commandTimeout = null) where T : class
        {
            var map = TypeMap.Of(typeof(T));
            var columns = map.Writable.Where(p => !map.Keys.Contains(p)).ToList();
            var sql = "INSERT INTO " + map.Table + " (" + string.Join(", ", columns.Select(p => "[" + p.Name + "]")) +
                      ") VALUES (" + string.Join(", ", columns.Select(p => "@" + p.Name)) + ")";
            if (map.IsList)
                return connection.Execute(sql, entityToInsert, transaction, commandTimeout);
            if (map.Keys.Count == 0)
                return connection.Execute(sql, entityToInsert, transaction, commandTimeout);

            var id = connection.ExecuteScalar(sql + "; SELECT SCOPE_IDENTITY()", entityToInsert, transaction, commandTimeout);
            var key = map.Keys[0];
            var type = Nullable.GetUnderlyingType(key.PropertyType) ?? key.PropertyType;
            if (id != null && id != DBNull.Value && key.CanWrite)
                key.SetValue(entityToInsert, Convert.ChangeType(id, type));
            return id == null || id == DBNull.Value ? 0 : Convert.ToInt64(id);
        }

        public static Task<int> InsertAsync<T>(this IDbConnection connection, T entityToInsert, IDbTransaction transaction = null,
            int? commandTimeout = null) where T : class
        {
            return Task.Run(() => (int)connection.Insert(entityToInsert, transaction, commandTimeout));
        }

        /// <summary>Updates the row (or rows, for a list) found by the key properties; true when any row changed.</summary>
        public static bool Update<T>(this IDbConnection connection, T entityToUpdate, IDbTransaction transaction = null,
            int? commandTimeout = null) where T : class
        {
            var map = TypeMap.Of(typeof(T));
            var keys = map.AllKeys();
            var sql = "UPDATE " + map.Table + " SET " +
                      string.Join(", ", map.Writable.Where(p => !keys.Contains(p)).Select(p => "[" + p.Name + "] = @" + p.Name)) +
                      Where(keys);
            return connection.Execute(sql, entityToUpdate, transaction, commandTimeout) > 0;
        }

        /// <summary>Deletes the row (or rows, for a list) found by the key properties; true when any row went.</summary>
        public static bool Delete<T>(this IDbConnection connection, T entityToDelete, IDbTransaction transaction = null,
            int? commandTimeout = null) where T : class
        {
            var map = TypeMap.Of(typeof(T));
            var keys = map.AllKeys();
            return connection.Execute("DELETE FROM " + map.Table + Where(keys), entityToDelete, transaction, commandTimeout) > 0;
        }

        private static string Where(List<PropertyInfo> keys) =>
            " WHERE " + string.Join(" AND ", keys.Select(p => "[" + p.Name + "] = @" + p.Name));

        private sealed class TypeMap
        {
            public string Table;
            public bool IsList;
            public List<PropertyInfo> Writable;
            public List<PropertyInfo> Keys;
            public List<PropertyInfo> ExplicitKeys;

            public List<PropertyInfo> AllKeys()
            {
                var keys = Keys.Concat(ExplicitKeys).ToList();
                if (keys.Count == 0)
                    throw new ArgumentException("Entity must have at least one [Key] or [ExplicitKey] property");
                return keys;
            }

            public static TypeMap Of(Type type)
            {
                var map = new TypeMap();
                if (type.IsArray)
                {
                    type = type.GetElementType();
                    map.IsList = true;
                }
                else if (type.IsGenericType && typeof(IEnumerable).IsAssignableFrom(type))
                {
                    type = type.GetGenericArguments()[0];
                    map.IsList = true;
                }

                map.Table = type.GetCustomAttribute<TableAttribute>()?.Name ?? type.Name + "s";
                var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType)).ToList();
                map.Writable = properties.Where(p => p.GetCustomAttribute<WriteAttribute>()?.Write != false).ToList();
                map.ExplicitKeys = properties.Where(p => p.IsDefined(typeof(ExplicitKeyAttribute))).ToList();
                map.Keys = properties.Where(p => p.IsDefined(typeof(KeyAttribute))).ToList();
                if (map.Keys.Count == 0 && map.ExplicitKeys.Count == 0)
                    map.Keys = properties.Where(p => string.Equals(p.Name, "id", StringComparison.OrdinalIgnoreCase)).ToList();
                return map;
            }

            private static bool IsSimple(Type type)
            {
                type = Nullable.GetUnderlyingType(type) ?? type;
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) ||
                       type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(Guid) ||
                       type == typeof(TimeSpan) || type == typeof(byte[]);
            }
        }
    }
}
