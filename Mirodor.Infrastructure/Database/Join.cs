/*
 * Kinds of join for ISchema<T1, T2>.Join: Inner, Left or Right.
 */
namespace Mirodor.Infrastructure.Database
{
    /// <summary>
    /// 连接方式
    /// </summary>
    public enum Join
    {
        Inner,
        Left,
        Right
    }
}
