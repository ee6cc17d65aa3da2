/*
 * Moves a task to the running state when the command is valid; otherwise it only reports the
 * validation result.
 */
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Enums;
using Mirodor.Domain.Task.Repositories;
using System.Threading;

namespace Mirodor.Domain.Task.CommandHandlers
{
    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// 开始执行：WCS已开始执行任务，任务状态置为执行中
    /// </summary>
    public sealed class ExecuteCommandHandler : CommandHandler<ExecuteCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly ITaskRepository _taskRepository;

        public ExecuteCommandHandler(ICommandBus commandBus, ITaskRepository taskRepository)
        {
            _commandBus = commandBus;
            _taskRepository = taskRepository;
        }

        public override async Task Handle(ExecuteCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                // Only the id and TaskState.Running are sent. Unlike the failure path, no message
                // is stored, and the task's current state is not checked here.
                await _taskRepository.UpdateStatus(command.Id, TaskState.Running);
            }
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
