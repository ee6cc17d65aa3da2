using System.Runtime.CompilerServices;

namespace Mirodor.Domain;

/// <summary>
/// 类型转换，for outputs and for arguments passed between domains.
/// </summary>
internal static class Conversion
{
    /// <summary>
    /// Converts a value to the given type: null becomes the type's default, a boxed value lands in
    /// its nullable type, numbers and strings are changed over, a tuple is converted item by item.
    /// </summary>
    public static object To(object value, Type type)
    {
        if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
        if (type.IsInstanceOfType(value)) return value;
        var underlying = Nullable.GetUnderlyingType(type) ?? type;
        if (underlying.IsEnum) return value is string name ? Enum.Parse(underlying, name) : Enum.ToObject(underlying, value);
        if (value is ITuple tuple && typeof(ITuple).IsAssignableFrom(underlying))
        {
            var items = underlying.GetGenericArguments();
            return Activator.CreateInstance(underlying, items.Select((item, i) => To(tuple[i], item)).ToArray());
        }
        return Convert.ChangeType(value, underlying);
    }
}
