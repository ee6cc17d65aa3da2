/*
 * Declares the fluent query builders that IDefaultDb.From returns. Filter, order, group, page and
 * lock calls return a builder for further chaining. The Task-returning members and Update and
 * Delete end a single-table query, and Select with a selector gives an ISelect that is awaited
 * later. The two-table form joins, filters and orders over both types and then projects.
 */
using System.Linq.Expressions;

namespace Mirodor.Infrastructure.Database
{
    /// <summary>
    /// 单表查询
    /// </summary>
    public interface ISchema<T>
    {
        ISchema<T> Where(Expression<Func<T, bool>> predicate);
        ISchema<T> OrderBy<TKey>(Expression<Func<T, TKey>> key, SortOrder order = SortOrder.Asc);
        ISchema<T> GroupBy<TKey>(Expression<Func<T, TKey>> key);
        ISchema<T> Page(int? offset, int? limit);
        ISchema<T> Lock(Lock mode);
        Task<IEnumerable<T>> Select();
        /// <summary>
        /// The projection is not run here; the ISelect it returns runs when it is awaited.
        /// </summary>
        ISelect<TResult> Select<TResult>(Expression<Func<T, TResult>> selector);
        Task<T> Single();
        Task<TResult> Single<TResult>(Expression<Func<T, TResult>> selector);
        Task<T> SingleAsync();
        /// <summary>
        /// The result is an ISubQuery, used only inside a Where expression through its Contains.
        /// </summary>
        ISubQuery<TResult> Query<TResult>(Expression<Func<T, TResult>> selector);
        Task<int> Update(Expression<Func<T, T>> setter);
        Task<int> Delete();
    }

    /// <summary>
    /// 两表连接查询
    /// </summary>
    public interface ISchema<T1, T2>
    {
        ISchema<T1, T2> Join(Join kind, Expression<Func<T1, T2, bool>> on);
        ISchema<T1, T2> Where(Expression<Func<T1, T2, bool>> predicate);
        ISchema<T1, T2> OrderBy<TKey>(Expression<Func<T1, T2, TKey>> key, SortOrder order = SortOrder.Asc);
        ISchema<T1, T2> GroupBy<TKey>(Expression<Func<T1, T2, TKey>> key);
        /// <summary>
        /// A projection is the only way a two-table query is read; there is no unprojected Select.
        /// </summary>
        ISelect<TResult> Select<TResult>(Expression<Func<T1, T2, TResult>> selector);
    }
}
