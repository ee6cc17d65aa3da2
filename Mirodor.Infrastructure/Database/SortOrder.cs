/*
 * Direction given to OrderBy; Desc appends DESC to each translated key.
 */
namespace Mirodor.Infrastructure.Database
{
    /// <summary>
    /// 排序方向
    /// </summary>
    public enum SortOrder
    {
        Asc = 0,
        Desc = 1
    }
}
