/*
 * Turns DbDataReader rows into objects in two stages. Row<T> looks at T and at the open reader's
 * columns once and returns a reader function. DefaultDb.Read then calls that function for every
 * row. The work done once (property lookup and column matching) is kept out of the per-row loop.
 */
using System.Data.Common;
using System.Dynamic;
using System.Reflection;
using Mirodor.Infrastructure.Database.Extensions;

namespace Mirodor.Infrastructure.Database
{
    /// <summary>
    /// 把查询结果的行转为对象
    /// </summary>
    internal static class Materializer
    {
        /// <summary>
        /// 行读取器：dynamic/object 为按列名访问的 ExpandoObject，简单类型取第一列，其他类型按列名设置属性
        /// </summary>
        public static Func<DbDataReader, T> Row<T>(DbDataReader reader)
        {
            var type = typeof(T);
            // Only typeof(object) matches here; a dynamic T is object at runtime, so both get an
            // ExpandoObject keyed by column name, with DBNull values stored as null.
            if (type == typeof(object))
            {
                return r =>
                {
                    IDictionary<string, object> row = new ExpandoObject();
                    for (var i = 0; i < r.FieldCount; i++) row[r.GetName(i)] = r.IsDBNull(i) ? null : r.GetValue(i);
                    return (T)row;
                };
            }
            // A simple T reads column 0 only; further columns are ignored. For example, a query
            // for long that returns (42, 'x') yields 42.
            if (IsSimple(type)) return r => (T)r.GetValue(0).ConvertTo(type);

            // Writable public instance properties are keyed by name ignoring case, so a column
            // named goods_id fills GOODS_ID. When names collide by case, the first property is
            // kept.
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite)
                .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
            // Columns with no matching property are dropped here, so the per-row loop only touches
            // mapped columns. Properties with no column keep whatever the constructor set.
            var columns = Enumerable.Range(0, reader.FieldCount)
                .Select(i => (Index: i, Property: properties.GetValueOrDefault(reader.GetName(i))))
                .Where(c => c.Property != null).ToArray();
            return r =>
            {
                // T must have a public parameterless constructor; Activator.CreateInstance<T>
                // throws MissingMethodException otherwise.
                var entity = Activator.CreateInstance<T>();
                foreach (var (index, property) in columns) property.SetValue(entity, r.GetValue(index).ConvertTo(property.PropertyType));
                return entity;
            };
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            // Nullable is unwrapped first, so int? counts as simple through int being primitive.
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(byte[]);
        }
    }
}
