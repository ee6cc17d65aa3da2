using Mirodor.Domain.Wcs.Commands;
using Mirodor.Domain.Wcs.Models;

namespace Mirodor.Domain.Wcs.CommandHandlers
{
    /// <summary>
    /// Handles one WCS request by its function (<see cref="WcsFunction"/>) through the Task
    /// domain's shared service of that function. A refusal is left in the notifications, where the
    /// grain picks it up.
    /// </summary>
    public sealed class AcceptInputCommandHandler : CommandHandler<AcceptInputCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly INotification _notifications;
        private readonly IDomain _domain;

        public AcceptInputCommandHandler(ICommandBus commandBus, INotification notifications, IDomain domain)
        {
            _commandBus = commandBus;
            _notifications = notifications;
            _domain = domain;
        }

        public override async Task Handle(AcceptInputCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                if (!WcsFunction.All.TryGetValue(command.Function, out var function))
                {
                    await _commandBus.Notify(nameof(command.Function), $"未知的申请类型{command.Function}", command.Function, null, cancellationToken);
                    return;
                }

                var result = await _domain["Task"].Item2[function.Service].Invoke<object>(function.Arguments(command));
                if (_notifications.Any())
                {
                    // 降级：WcsService resends the request as the fallback function.
                    if (function.Fallback.HasValue)
                    {
                        Output(nameof(command.Fallback), Copy(command, function.Fallback.Value, null));
                    }
                }
                else if (result != null)
                {
                    // A service that answers (Report, HasTask) answers the WCS through Para02, which
                    // WcsService only reads from the fallback.
                    Output(nameof(command.Fallback), Copy(command, command.Function, result is bool has ? (has ? "1" : "0") : result.ToString()));
                }
            }
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }

        private static AcceptInputCommand Copy(AcceptInputCommand command, int function, string para02) => new()
        {
            Id = command.Id,
            Function = function,
            Warehouse = command.Warehouse,
            Device = command.Device,
            Barcode = command.Barcode,
            Task = command.Task,
            Parameters = command.Parameters,
            Para02 = para02,
        };
    }
}
