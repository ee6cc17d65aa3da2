using Mirodor.Domain.Wcs.Commands;
using Mirodor.Domain.Wcs.Enums;
using Mirodor.Domain.Wcs.Repositories;

namespace Mirodor.Domain.Wcs.CommandHandlers
{
    /// <summary>
    /// Pushes a control order's new state to its task: Running starts it, Completed completes it,
    /// a failure state is reported, and WcsService turns the report into the task's state.
    /// </summary>
    public sealed class SyncOutputCommandHandler : CommandHandler<SyncOutputCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDomain _domain;
        private readonly IWcsRepository _wcsRepository;

        public SyncOutputCommandHandler(ICommandBus commandBus, IDomain domain, IWcsRepository wcsRepository)
        {
            _commandBus = commandBus;
            _domain = domain;
            _wcsRepository = wcsRepository;
        }

        public override async Task Handle(SyncOutputCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                // A pass-move order (task 0) has no task to push to.
                if (command.Task > 0)
                {
                    if (command.State == (int)OutputState.Running)
                    {
                        await _domain["Task"].Item2["Execute"].Invoke(command.Task);
                    }
                    else if (command.State == (int)OutputState.Completed)
                    {
                        // Failures of the completion (HiWMS, AGV) stay in the notifications.
                        await _domain["Task"].Item2["Complete"].Invoke(command.Task);
                    }
                    else if (command.State > (int)OutputState.Completed)
                    {
                        await _commandBus.Notify(nameof(command.State), string.IsNullOrEmpty(command.Message) ? $"WCS指令执行失败：状态{command.State}" : command.Message, command.State, null, cancellationToken);
                    }
                }
                // Synced once even when the push failed: the failure becomes the task's state and is
                // not raised again. An exception leaves the order unsynced for the next poll.
                await _wcsRepository.SyncOutput(command.Id, command.State, command.State >= (int)OutputState.Completed);
            }
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
