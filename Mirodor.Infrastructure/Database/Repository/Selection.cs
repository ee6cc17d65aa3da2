/*
 * Runs a projected read. The constructor builds a Projection whose SQL comes from a SqlTranslator
 * over the query's parameter dictionary. OrderBy and GroupBy append translated keys to the shared
 * QueryParts. Awaiting the object, or calling First, clones the parts, renders the SQL and turns
 * each row into a TResult through the projection.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Mirodor.Infrastructure.Database.Repository.Default;

namespace Mirodor.Infrastructure.Database.Repository
{
    /// <summary>
    /// 投影查询：基于查询的副本，其排序、分组不影响原查询
    /// </summary>
    internal sealed class Selection<TResult> : ISelect<TResult>
    {
        private readonly DefaultDb _database;
        private readonly QueryParts _parts;
        private readonly Projection<TResult> _projection;

        public Selection(DefaultDb database, QueryParts parts, LambdaExpression selector, params Func<string, string>[] columns)
        {
            _database = database;
            _parts = parts;
            _projection = new Projection<TResult>(selector, new SqlTranslator(parts.Parameters, selector, columns));
        }

        /// <summary>
        /// Keys are translated with the lambda's parameter mapped to _projection.Column, so an
        /// ordering key such as x =&gt; x.Total resolves through the projection rather than through
        /// a table alias.
        /// </summary>
        private SqlTranslator Translator(LambdaExpression lambda) => new(_parts.Parameters, lambda, _projection.Column);

        public ISelect<TResult> OrderBy<TKey>(Expression<Func<TResult, TKey>> key, SortOrder order = SortOrder.Asc)
        {
            // A key can yield several columns (new { a, b }), and with Desc every one of them gets
            // the DESC suffix.
            _parts.Orders.AddRange(Translator(key).Keys(key.Body).Select(k => order == SortOrder.Desc ? $"{k} DESC" : k));
            return this;
        }

        public ISelect<TResult> GroupBy<TKey>(Expression<Func<TResult, TKey>> key)
        {
            _parts.Groups.AddRange(Translator(key).Keys(key.Body));
            return this;
        }

        /// <summary>
        /// Lets callers write await on the selection itself to get every row.
        /// </summary>
        public TaskAwaiter<IEnumerable<TResult>> GetAwaiter() => ToList().GetAwaiter();

        private async Task<IEnumerable<TResult>> ToList() => await Run(false);

        /// <summary>
        /// Returns default(TResult) when the query yields no row.
        /// </summary>
        public async Task<TResult> First() => (await Run(true)).FirstOrDefault();

        private Task<List<TResult>> Run(bool first)
        {
            // SQL is rendered from a clone of the parts, and the first flag is passed on to ToSql.
            var parts = _parts.Clone();
            return _database.Read<TResult>(parts.ToSql(_projection.Sql, first), parts.Parameters, reader => r =>
            {
                // Each row is read as a raw object array in column order, and the projection
                // builds one TResult from it.
                var values = new object[r.FieldCount];
                r.GetValues(values);
                return _projection.Create(values);
            });
        }
    }

    /// <summary>
    /// 子查询，只在 Where 表达式中使用
    /// </summary>
    internal sealed class SubQuery<TResult> : ISubQuery<TResult>, ISubQuerySql
    {
        public SubQuery(string sql, IDictionary<string, object> parameters)
        {
            Sql = sql;
            Parameters = parameters;
        }

        public string Sql { get; }
        public IDictionary<string, object> Parameters { get; }

        public bool Contains(TResult value) => throw new InvalidOperationException("子查询只能在查询表达式中使用");
    }
}
