namespace Mirodor.Domain.Seedwork;

/// <summary>
/// 领域事件。An event raised through <see cref="ICommandBus.Trigger"/>.
/// </summary>
public abstract class Event : MediatR.INotification
{
}
