namespace Mirodor.Domain;

/// <summary>
/// 事件处理。Every handler of an event, in any domain, receives it from <see cref="ICommandBus.Trigger"/>.
/// </summary>
/// <typeparam name="TEvent">event</typeparam>
public abstract class EventHandler<TEvent> : MediatR.INotificationHandler<TEvent> where TEvent : MediatR.INotification
{
    /// <summary>
    /// 处理
    /// </summary>
    public abstract Task Handle(TEvent @event, CancellationToken cancellationToken);
}
