using FluentValidation.Results;

namespace Mirodor.Domain;

/// <summary>
/// 命令总线
/// </summary>
public interface ICommandBus
{
    /// <summary>
    /// 执行命令。The handler of the command's runtime type runs it; an invalid command is not
    /// rejected here, its handler checks <c>ValidationResult</c>.
    /// </summary>
    Task Execute<TCommand>(TCommand command, CancellationToken cancellationToken = default) where TCommand : ICommand;

    /// <summary>
    /// 触发事件。Every handler of the event in every domain runs, one after another.
    /// </summary>
    Task Trigger<TEvent>(TEvent @event, CancellationToken cancellationToken = default) where TEvent : MediatR.INotification;

    /// <summary>
    /// 通知校验失败，一条失败一个通知
    /// </summary>
    Task Notify(ValidationResult result, CancellationToken cancellationToken = default);

    /// <summary>
    /// 通知
    /// </summary>
    /// <param name="propertyName">字段名称</param>
    /// <param name="message">错误信息</param>
    /// <param name="attemptedValue">值</param>
    /// <param name="errorCode">错误代码</param>
    /// <param name="cancellationToken"></param>
    Task Notify(string propertyName, string message, object attemptedValue, object errorCode = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// 通知
    /// </summary>
    /// <param name="propertyName">字段名称</param>
    /// <param name="message">错误信息</param>
    /// <param name="token"></param>
    Task Notify(string propertyName = null, string message = null, CancellationToken token = default);
}
