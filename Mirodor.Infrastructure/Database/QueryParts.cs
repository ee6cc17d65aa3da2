/*
 * Collects translated SQL fragments and their parameter values for one SELECT. Builders append to
 * the lists in whatever order they are called. ToSql always emits WHERE, GROUP BY, ORDER BY, LIMIT
 * and OFFSET in that fixed order. Clone lets a query branch without its changes reaching the
 * original.
 */
using System.Text;

namespace Mirodor.Infrastructure.Database
{
    /// <summary>
    /// 查询的各子句（已翻译）与参数；按子句收集，不按调用顺序输出
    /// </summary>
    internal sealed class QueryParts
    {
        public string From { get; set; }
        public List<string> Wheres { get; private set; } = new();
        public List<string> Groups { get; private set; } = new();
        public List<string> Orders { get; private set; } = new();
        public int? Offset { get; set; }
        public int? Limit { get; set; }
        public Dictionary<string, object> Parameters { get; private set; } = new();

        /// <summary>
        /// Lists and the parameter dictionary are new copies, so adding a condition to the clone
        /// leaves the source unchanged. Parameter values themselves are shared.
        /// </summary>
        public QueryParts Clone() => new()
        {
            From = From,
            Wheres = new(Wheres),
            Groups = new(Groups),
            Orders = new(Orders),
            Offset = Offset,
            Limit = Limit,
            Parameters = new(Parameters)
        };

        /// <summary>
        /// Conditions are joined with AND; with none, WHERE is omitted entirely.
        /// </summary>
        public string Where => Wheres.Count == 0 ? "" : $" WHERE {string.Join(" AND ", Wheres)}";

        /// <summary>
        /// SELECT 语句；first 只取第一行
        /// </summary>
        public string ToSql(string columns, bool first = false)
        {
            var sql = new StringBuilder($"SELECT {columns} FROM {From}{Where}");
            if (Groups.Count > 0) sql.Append(" GROUP BY ").Append(string.Join(", ", Groups));
            if (Orders.Count > 0) sql.Append(" ORDER BY ").Append(string.Join(", ", Orders));
            // first overrides Limit with 1 but keeps Offset; for example, Offset 5 with first
            // gives LIMIT 1 OFFSET 5.
            var limit = first ? 1 : Limit;
            // With Offset 20 and Limit 10, two new parameters holding 10 and 20 are added. Every
            // ToSql call adds its paging parameters to Parameters again.
            if (limit.HasValue || Offset.HasValue)
            {
                // MariaDB 只有 OFFSET 时也需要 LIMIT
                sql.Append(" LIMIT ").Append(limit.HasValue ? AddParameter(limit.Value) : "18446744073709551615");
                if (Offset.HasValue) sql.Append(" OFFSET ").Append(AddParameter(Offset.Value));
            }
            return sql.ToString();
        }

        /// <summary>
        /// Stores value in Parameters under a name from SqlTranslator.ParameterName and returns
        /// that name for inlining into the SQL.
        /// </summary>
        private string AddParameter(int value)
        {
            var name = SqlTranslator.ParameterName();
            Parameters[name] = value;
            return name;
        }
    }
}
