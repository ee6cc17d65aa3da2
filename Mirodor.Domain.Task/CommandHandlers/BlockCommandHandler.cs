/*
 * Marks a task as blocked. A valid command writes TaskState.Blocked and the command's message in a
 * single repository update. An invalid command is only reported through the command bus, and the
 * task is left unchanged.
 */
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Enums;
using Mirodor.Domain.Task.Repositories;
using System.Threading;

namespace Mirodor.Domain.Task.CommandHandlers
{
    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// 阻塞：任务状态置为阻塞并记录原因
    /// </summary>
    public sealed class BlockCommandHandler : CommandHandler<BlockCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly ITaskRepository _taskRepository;

        public BlockCommandHandler(ICommandBus commandBus, ITaskRepository taskRepository)
        {
            _commandBus = commandBus;
            _taskRepository = taskRepository;
        }

        public override async Task Handle(BlockCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                // The handler does not read the task's current state first, so whatever state the
                // task was in is overwritten.
                await _taskRepository.UpdateStatus(command.Id, TaskState.Blocked, command.Message);
            }
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
