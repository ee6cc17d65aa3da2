/*
 * Marks a task as failed and stores the supplied message, or reports validation errors if the
 * command is invalid.
 */
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Enums;
using Mirodor.Domain.Task.Repositories;
using System.Threading;

namespace Mirodor.Domain.Task.CommandHandlers
{
    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// 设为错误任务：任务状态置为异常并记录原因
    /// </summary>
    public sealed class ErrorCommandHandler : CommandHandler<ErrorCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly ITaskRepository _taskRepository;

        public ErrorCommandHandler(ICommandBus commandBus, ITaskRepository taskRepository)
        {
            _commandBus = commandBus;
            _taskRepository = taskRepository;
        }

        public override async Task Handle(ErrorCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                // The id and Message go straight to the repository with TaskState.Fail. This
                // handler makes no check that the task exists or what state it is in.
                await _taskRepository.UpdateStatus(command.Id, TaskState.Fail, command.Message);
            }
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
