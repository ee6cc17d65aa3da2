namespace Mirodor.Infrastructure.Database
{
    /// <summary>
    /// 子查询：只在 Where 表达式中使用，Contains 翻译为 IN (SELECT ...)
    /// </summary>
    public interface ISubQuery<TResult>
    {
        bool Contains(TResult value);
    }
}
