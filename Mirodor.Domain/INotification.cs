namespace Mirodor.Domain;

/// <summary>
/// 通知集合。One per DI scope, shared by the bus, every handler and every call through
/// <see cref="IDomain"/> in that scope.
/// </summary>
public interface INotification : IEnumerable<NotificationEvent>
{
    /// <summary>
    /// 添加
    /// </summary>
    void Add(NotificationEvent notification);

    /// <summary>
    /// 清空
    /// </summary>
    void Clear();
}

/// <summary>
/// 通知集合
/// </summary>
internal sealed class Notification : List<NotificationEvent>, INotification
{
}
