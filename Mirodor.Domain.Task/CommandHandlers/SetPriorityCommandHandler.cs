/*
 * Raises a task's priority to a fixed value in two places, first through the WCS proxy and then in
 * the task repository; an invalid command only has its validation result reported.
 */
using MediatR;
using Mirodor.Domain.Seedwork;
using Mirodor.Domain.Task.Repositories;
using Mirodor.Domain.Task.SharedServices.Proxies;
using System.Threading;
using System.Threading.Tasks;
using Mirodor.Domain.Task.Commands;

namespace Mirodor.Domain.Task.CommandHandlers
{
    using Task = System.Threading.Tasks.Task;
    public sealed class SetPriorityCommandHandler : CommandHandler<SetPriorityCommand>
    {
        #region  构造器
        private readonly ICommandBus _commandBus;
        private readonly ITaskRepository _taskRepository;
        private readonly WcsProxy _wcsProxy;

        public SetPriorityCommandHandler(ICommandBus commandBus,
            ITaskRepository taskRepository,
            WcsProxy wcsProxy)
        {
            _commandBus = commandBus;
            _taskRepository = taskRepository;
            _wcsProxy = wcsProxy;
        }
        #endregion

        /// <summary>
        /// 调用处理方法
        /// </summary>
        public override async Task Handle(SetPriorityCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                // 将任务的优先级设置为10
                await _wcsProxy.SetPriority(command.Id, 10);
                // The repository is written after the WCS call, so if that call throws, the stored
                // priority is left unchanged.
                await _taskRepository.SetPriority(command.Id, 10);
                return;
            }
            //失败
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
