namespace Mirodor.Infrastructure.Database
{
    /// <summary>
    /// 默认数据库
    /// </summary>
    public interface IDefaultDb
    {
        /// <summary>
        /// 从表或视图 T 开始查询
        /// </summary>
        ISchema<T> From<T>();
        /// <summary>
        /// 从两张表开始查询，由 Join 连接
        /// </summary>
        ISchema<T1, T2> From<T1, T2>();
        /// <summary>
        /// 执行给定的带参数 SQL（参数名含 @）
        /// </summary>
        Task<IEnumerable<T>> SqlQuery<T>(string sql, IDictionary<string, object> parameters = null);
        /// <summary>
        /// 执行给定的 SQL
        /// </summary>
        Task<IEnumerable<T>> Query<T>(string sql);
        /// <summary>
        /// 插入非空属性，返回自增主键
        /// </summary>
        Task<long> Insert<T>(T entity);
        /// <summary>
        /// 执行给定的带参数 SQL，返回影响行数
        /// </summary>
        Task<int> Execute(string sql, IDictionary<string, object> parameters = null);
    }
}
