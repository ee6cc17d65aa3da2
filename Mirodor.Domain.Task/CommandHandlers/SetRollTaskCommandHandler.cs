/*
 * Forwards a roller execution result for one stored task to the stock system. The task is looked
 * up by the command's Id and only its barcode is used, and the warehouse control side is never
 * called.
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
    public sealed class SetRollTaskCommandHandler : CommandHandler<SetRollTaskCommand>
    {
        #region 构造函数
        private readonly ICommandBus _commandBus;
        /// <summary>
        /// The repository is only read here, so this handler changes no stored task state.
        /// </summary>
        private readonly ITaskRepository _taskRepository;
        private readonly StockProxy _stockProxy;

        public SetRollTaskCommandHandler(ICommandBus commandBus,
            StockProxy stockProxy,
            ITaskRepository taskRepository)
        {
            _commandBus = commandBus;
            _stockProxy = stockProxy;
            _taskRepository = taskRepository;
        }
        #endregion

        /// <summary>
        /// Nothing is passed to Output, so a caller gets no result from the stock call even when it
        /// succeeds.
        /// </summary>
        public override async Task Handle(SetRollTaskCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                var task = await _taskRepository.GetTask(command.Id);
                // An unknown task Id is ignored without a notification, and nothing is sent. The
                // barcode comes from the stored task, while code, message and operator pass
                // through from the command.
                if (task != null)
                {
                    // 获取立体库任务后，向外部系统下发滚筒执行结果
                    await _stockProxy.SetRollResult(task.Barcode, command.Code, command.Message, command.Operator);
                }
            }
            //失败
            else
            {
                // An invalid command stops here before any task lookup, and its validation errors
                // become notifications.
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
