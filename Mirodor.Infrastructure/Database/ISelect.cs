/*
 * A projected query that callers await directly through GetAwaiter. OrderBy and GroupBy keys are
 * members of TResult, not source columns.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Mirodor.Infrastructure.Database
{
    /// <summary>
    /// 投影查询：await 得到结果；排序、分组按投影的成员
    /// </summary>
    public interface ISelect<TResult>
    {
        ISelect<TResult> OrderBy<TKey>(Expression<Func<TResult, TKey>> key, SortOrder order = SortOrder.Asc);
        ISelect<TResult> GroupBy<TKey>(Expression<Func<TResult, TKey>> key);
        TaskAwaiter<IEnumerable<TResult>> GetAwaiter();
    }
}
