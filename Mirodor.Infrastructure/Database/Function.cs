namespace Mirodor.Infrastructure.Database
{
    /// <summary>
    /// SQL 函数：只在查询表达式中使用，由翻译器转为 SQL，直接调用会抛出异常
    /// </summary>
    public static class Function
    {
        /// <summary>
        /// COUNT(column)
        /// </summary>
        public static int Count<T>(T column) => throw Call();
        /// <summary>
        /// SUM(value)
        /// </summary>
        public static int Sum(int value) => throw Call();
        public static int Sum(int? value) => throw Call();
        public static decimal Sum(decimal value) => throw Call();
        public static decimal Sum(decimal? value) => throw Call();
        /// <summary>
        /// IFNULL(value, fallback)
        /// </summary>
        public static T Availability<T>(T value, T fallback) => throw Call();
        /// <summary>
        /// 可空值：.Default(v) 为 IFNULL(value, v)，.Sum() 为 SUM(...)
        /// </summary>
        public static Availability<T> Availability<T>(T value) => throw Call();
        /// <summary>
        /// CASE WHEN ... THEN ... ELSE ... END
        /// </summary>
        public static Case Case => throw Call();
        /// <summary>
        /// 日期分组标签：day 为 yyyy-MM-dd，week 为该周周一 yyyy-MM-dd，month 为 yyyy-MM
        /// </summary>
        public static string DateFun(DateTime column, string statisticsType, string format) => throw Call();
        /// <summary>
        /// DATE_FORMAT(column, format)，format 为 MySQL 格式
        /// </summary>
        public static SqlValue From(DateTime column, string format) => throw Call();
        public static SqlValue From(DateTime? column, string format) => throw Call();

        internal static Exception Call() => new InvalidOperationException("Function 只能在查询表达式中使用");
    }

    /// <summary>
    /// 可空值的默认值与汇总
    /// </summary>
    public sealed class Availability<T>
    {
        public Availability<T> Default(T value) => throw Function.Call();
        public T Sum() => throw Function.Call();
    }

    /// <summary>
    /// CASE 表达式
    /// </summary>
    public sealed class Case
    {
        public CaseWhen When(bool condition) => throw Function.Call();
    }

    public sealed class CaseWhen
    {
        public CaseThen<T> Then<T>(T value) => throw Function.Call();
    }

    public sealed class CaseThen<T>
    {
        public T Else(T value) => throw Function.Call();
    }

    /// <summary>
    /// SQL 值（DATE_FORMAT 的结果），支持与数字、字符串的运算和比较
    /// </summary>
    public sealed class SqlValue
    {
        public static SqlValue operator *(SqlValue left, int right) => throw Function.Call();
        public static SqlValue operator +(SqlValue left, SqlValue right) => throw Function.Call();
        public static bool operator >=(SqlValue left, string right) => throw Function.Call();
        public static bool operator <=(SqlValue left, string right) => throw Function.Call();
    }

    /// <summary>
    /// SQL 比较
    /// </summary>
    public static class Compare
    {
        public static bool GreaterThanOrEqual(object left, object right) => throw Function.Call();
        public static bool LessThanOrEqual(object left, object right) => throw Function.Call();
    }
}
