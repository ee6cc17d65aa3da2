/*
 * Routes commands and events to MediatR and turns validation failures and ad-hoc errors into
 * NotificationEvent entries on the injected notification collection. The Notify overloads add
 * their entries synchronously and return an already completed task.
 */
using FluentValidation.Results;
using MediatR;

namespace Mirodor.Domain;

/// <summary>
/// 命令总线。Handlers come from the scope the bus was resolved in.
/// </summary>
internal sealed class CommandBus : ICommandBus
{
    private readonly IMediator _mediator;
    private readonly INotification _notifications;

    public CommandBus(IMediator mediator, INotification notifications)
    {
        _mediator = mediator;
        _notifications = notifications;
    }

    public Task Execute<TCommand>(TCommand command, CancellationToken cancellationToken = default) where TCommand : ICommand
    {
        // Send(object) looks the handler up by the runtime type, so a command typed ICommand reaches its own handler.
        return _mediator.Send((object)command, cancellationToken);
    }

    /// <summary>
    /// As in Execute, the cast lets the runtime event type choose the handlers; Publish runs every
    /// handler registered for that event.
    /// </summary>
    public Task Trigger<TEvent>(TEvent @event, CancellationToken cancellationToken = default) where TEvent : MediatR.INotification
    {
        return _mediator.Publish((object)@event, cancellationToken);
    }

    public Task Notify(ValidationResult result, CancellationToken cancellationToken = default)
    {
        // Adds one entry per validation error, keeping its code, message, property and attempted
        // value; a valid result adds nothing.
        foreach (var error in result.Errors)
        {
            _notifications.Add(new NotificationEvent
            {
                ErrorCode = error.ErrorCode,
                ErrorMessage = error.ErrorMessage,
                PropertyName = error.PropertyName,
                AttemptedValue = error.AttemptedValue,
            });
        }
        return Task.CompletedTask;
    }

    public Task Notify(string propertyName, string message, object attemptedValue, object errorCode = null, CancellationToken cancellationToken = default)
    {
        _notifications.Add(new NotificationEvent
        {
            ErrorCode = errorCode,
            ErrorMessage = message,
            PropertyName = propertyName,
            AttemptedValue = attemptedValue,
        });
        return Task.CompletedTask;
    }

    public Task Notify(string propertyName = null, string message = null, CancellationToken token = default)
    {
        // Delegates with no attempted value and no error code, so Notify("State", "failed") yields
        // an entry with only those two fields set.
        return Notify(propertyName, message, null, null, token);
    }
}
