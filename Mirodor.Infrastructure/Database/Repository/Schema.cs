/*
 * Turns expression lambdas over the entity classes into SQL for one table or a two-table join, and
 * runs it through DefaultDb. Each builder keeps its clauses in a QueryParts; Where, OrderBy,
 * GroupBy, Page and Join translate lambdas with SqlTranslator into that state and return the same
 * builder for chaining. Terminal calls take _parts.Clone() and build the statement from that
 * result, passing its parameters to DefaultDb.Read with Materializer.Row<T>, or to
 * DefaultDb.Execute. Table names are the entity class names, so each class must be named exactly
 * like its table or view.
 */
using System.Linq.Expressions;
using Mirodor.Infrastructure.Database.Repository.Default;

namespace Mirodor.Infrastructure.Database.Repository
{
    /// <summary>
    /// 单表查询：Where、GroupBy、OrderBy、Page、Lock 修改本查询并返回它本身
    /// </summary>
    public sealed class Schema<T> : ISchema<T>
    {
        private readonly DefaultDb _database;
        private readonly QueryParts _parts = new();

        internal Schema(DefaultDb database)
        {
            _database = database;
            _parts.From = Table;
        }

        /// <summary>
        /// Quoted entity class name; for example, Schema&lt;T_WH_CELL&gt; targets T_WH_CELL. Update
        /// and Delete use this directly rather than _parts.From.
        /// </summary>
        private static string Table => SqlTranslator.Quote(typeof(T).Name);

        private SqlTranslator Translator(LambdaExpression lambda) => new(_parts.Parameters, lambda, SqlTranslator.Table(null));

        public ISchema<T> Where(Expression<Func<T, bool>> predicate)
        {
            // Each call appends one more condition, so two Where calls leave two entries in
            // _parts.Wheres.
            _parts.Wheres.Add(Translator(predicate).Translate(predicate.Body));
            return this;
        }

        public ISchema<T> OrderBy<TKey>(Expression<Func<T, TKey>> key, SortOrder order = SortOrder.Asc)
        {
            // Keys can yield several columns, and all of them take the same direction: two keys
            // with Desc become "k1 DESC" and "k2 DESC". Asc adds nothing, since ascending is the
            // SQL default. Later OrderBy calls append after earlier ones.
            _parts.Orders.AddRange(Translator(key).Keys(key.Body).Select(k => order == SortOrder.Desc ? $"{k} DESC" : k));
            return this;
        }

        public ISchema<T> GroupBy<TKey>(Expression<Func<T, TKey>> key)
        {
            _parts.Groups.AddRange(Translator(key).Keys(key.Body));
            return this;
        }

        public ISchema<T> Page(int? offset, int? limit)
        {
            // Overwrites rather than adds, so only the last Page call counts.
            _parts.Offset = offset;
            _parts.Limit = limit;
            return this;
        }

        /// <summary>
        /// 读锁提示：MariaDB 不需要，接受后不改变查询
        /// </summary>
        public ISchema<T> Lock(Lock mode) => this;

        public async Task<IEnumerable<T>> Select()
        {
            var parts = _parts.Clone();
            return await _database.Read(parts.ToSql("*"), parts.Parameters, Materializer.Row<T>);
        }

        /// <summary>
        /// Returns without touching the database; the Selection receives cloned parts plus the
        /// selector.
        /// </summary>
        public ISelect<TResult> Select<TResult>(Expression<Func<T, TResult>> selector) =>
            new Selection<TResult>(_database, _parts.Clone(), selector, SqlTranslator.Table(null));

        public async Task<T> Single()
        {
            var parts = _parts.Clone();
            // FirstOrDefault yields default(T), which is null for these entity classes, when no
            // row comes back.
            return (await _database.Read(parts.ToSql("*", true), parts.Parameters, Materializer.Row<T>)).FirstOrDefault();
        }

        public Task<TResult> Single<TResult>(Expression<Func<T, TResult>> selector) =>
            new Selection<TResult>(_database, _parts.Clone(), selector, SqlTranslator.Table(null)).First();

        public Task<T> SingleAsync() => Single();

        public ISubQuery<TResult> Query<TResult>(Expression<Func<T, TResult>> selector)
        {
            var parts = _parts.Clone();
            // Only the first projected column is used, so a selector with several members
            // contributes just its first.
            var column = new Projection<TResult>(selector, new SqlTranslator(parts.Parameters, selector, SqlTranslator.Table(null))).Columns[0].Sql;
            // 子查询不取 NULL：NOT IN 遇到 NULL 时不匹配任何行
            parts.Wheres.Add($"{column} IS NOT NULL");
            // Built from From and Where alone, so any OrderBy, GroupBy or Page on this builder is
            // left out of the subquery.
            return new SubQuery<TResult>($"SELECT {column} FROM {parts.From}{parts.Where}", parts.Parameters);
        }

        /// <summary>
        /// 按 x => new T { COL = value, ... } 更新 Where 选出的行，返回行数
        /// </summary>
        public Task<int> Update(Expression<Func<T, T>> setter)
        {
            // Only object-initializer bodies are accepted; x => x or a method call throws
            // NotSupportedException before any SQL is built.
            if (setter.Body is not MemberInitExpression init) throw new NotSupportedException($"更新须为 x => new {typeof(T).Name} {{ ... }}：{setter}");
            // An initializer with no assignments returns 0 without contacting the database.
            if (init.Bindings.Count == 0) return Task.FromResult(0);
            var parts = _parts.Clone();
            // Given the clone's parameter collection, which is the one Execute receives below.
            var translator = new SqlTranslator(parts.Parameters, setter, SqlTranslator.Table(null));
            // The column is the assigned property's name and the value is translated SQL. Nested
            // member or list bindings make the Cast throw InvalidCastException when ToList runs.
            var sets = init.Bindings.Cast<MemberAssignment>().Select(b => $"{SqlTranslator.Quote(b.Member.Name)} = {translator.Translate(b.Expression)}").ToList();
            return _database.Execute($"UPDATE {Table} SET {string.Join(", ", sets)}{parts.Where}", parts.Parameters);
        }

        /// <summary>
        /// 删除 Where 选出的行，返回行数
        /// </summary>
        public Task<int> Delete()
        {
            var parts = _parts.Clone();
            return _database.Execute($"DELETE FROM {Table}{parts.Where}", parts.Parameters);
        }
    }

    /// <summary>
    /// 两表连接查询，表别名 t0、t1
    /// </summary>
    public sealed class Schema<T1, T2> : ISchema<T1, T2>
    {
        private readonly DefaultDb _database;
        private readonly QueryParts _parts = new();
        /// <summary>
        /// Written with its namespace because, inside this class, the plain name Join refers to the
        /// Join method.
        /// </summary>
        private Join _join = Database.Join.Inner;
        private readonly List<string> _on = new();

        internal Schema(DefaultDb database)
        {
            _database = database;
            SetFrom();
        }

        private void SetFrom()
        {
            var first = $"{SqlTranslator.Quote(typeof(T1).Name)} t0";
            var second = $"{SqlTranslator.Quote(typeof(T2).Name)} t1";
            // With no ON condition yet, the two tables are cross-joined. Once Join has run, all ON
            // conditions are ANDed under one join kind; Inner gives "INNER JOIN ... ON a AND b".
            _parts.From = _on.Count == 0
                ? $"{first} CROSS JOIN {second}"
                : $"{first} {_join.ToString().ToUpperInvariant()} JOIN {second} ON {string.Join(" AND ", _on)}";
        }

        private SqlTranslator Translator(LambdaExpression lambda) => new(_parts.Parameters, lambda, SqlTranslator.Table("t0"), SqlTranslator.Table("t1"));

        public ISchema<T1, T2> Join(Join kind, Expression<Func<T1, T2, bool>> on)
        {
            // The kind is replaced while conditions accumulate, so the last call's kind applies to
            // every ON condition.
            _join = kind;
            _on.Add(Translator(on).Translate(on.Body));
            // From is rebuilt on each Join and Where never touches it, so Join may come before or
            // after Where.
            SetFrom();
            return this;
        }

        public ISchema<T1, T2> Where(Expression<Func<T1, T2, bool>> predicate)
        {
            _parts.Wheres.Add(Translator(predicate).Translate(predicate.Body));
            return this;
        }

        public ISchema<T1, T2> OrderBy<TKey>(Expression<Func<T1, T2, TKey>> key, SortOrder order = SortOrder.Asc)
        {
            _parts.Orders.AddRange(Translator(key).Keys(key.Body).Select(k => order == SortOrder.Desc ? $"{k} DESC" : k));
            return this;
        }

        public ISchema<T1, T2> GroupBy<TKey>(Expression<Func<T1, T2, TKey>> key)
        {
            _parts.Groups.AddRange(Translator(key).Keys(key.Body));
            return this;
        }

        /// <summary>
        /// The only terminal method here: this builder offers no Select(), Single, Update or
        /// Delete.
        /// </summary>
        public ISelect<TResult> Select<TResult>(Expression<Func<T1, T2, TResult>> selector) =>
            new Selection<TResult>(_database, _parts.Clone(), selector, SqlTranslator.Table("t0"), SqlTranslator.Table("t1"));
    }
}
