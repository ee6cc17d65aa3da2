/*
 * Converts raw database column values to a property type, unwrapping nullable targets and using
 * invariant culture throughout.
 */
using System.Globalization;
using System.Text;

namespace Mirodor.Infrastructure.Database.Extensions
{
    /// <summary>
    /// 数据库值转换
    /// </summary>
    public static class ValueExtensions
    {
        /// <summary>
        /// 把数据库值转为属性类型：DBNull 为 null（值类型为默认值），数字、日期、布尔、字符串、枚举互转
        /// </summary>
        public static object ConvertTo(this object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            // Null or DBNull gives the default only for a non-nullable value type; int? and
            // reference types get null.
            if (value == null || value is DBNull) return type.IsValueType && target == type ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value)) return value;
            // Byte arrays are decoded as UTF-8 text first unless byte[] itself is wanted.
            if (value is byte[] bytes && target != typeof(byte[])) value = Encoding.UTF8.GetString(bytes);
            if (target == typeof(string)) return value is DateTime time ? time.ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(value, CultureInfo.InvariantCulture);
            if (target.IsEnum) return value is string name ? Enum.Parse(target, name, true) : Enum.ToObject(target, value);
            // "1" or a string bool.TryParse reads as true gives true; "0", "yes" or anything
            // unparsable gives false.
            if (target == typeof(bool) && value is string text) return text == "1" || bool.TryParse(text, out var flag) && flag;
            // Non-string values are taken as ticks, so 600000000 becomes one minute.
            if (target == typeof(TimeSpan)) return value is string span ? TimeSpan.Parse(span, CultureInfo.InvariantCulture) : TimeSpan.FromTicks(Convert.ToInt64(value));
            if (target == typeof(Guid)) return Guid.Parse(value.ToString());
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
