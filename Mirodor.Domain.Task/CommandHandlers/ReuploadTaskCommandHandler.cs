/*
 * Resends an existing task to the stock system through StockProxy.Reupload, using the task's type
 * name, barcode and request number, and returns the proxy's reply as output.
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
    public sealed class ReuploadTaskCommandHandler : CommandHandler<ReuploadTaskCommand>
    {
        #region 构造函数
        private readonly ICommandBus _commandBus;
        private readonly ITaskRepository _taskRepository;
        private readonly StockProxy _stockProxy;

        public ReuploadTaskCommandHandler(ICommandBus commandBus,
            StockProxy stockProxy,
            ITaskRepository taskRepository)
        {
            _commandBus = commandBus;
            _stockProxy = stockProxy;
            _taskRepository = taskRepository;
        }
        #endregion

        public override async Task Handle(ReuploadTaskCommand command, CancellationToken cancellationToken)
        {
            // 该命令实际是手工再下发第三方系统入库或者出库，不是下发到立体库
            if (command.ValidationResult.IsValid)
            {
                var task = await _taskRepository.GetTask(command.Id);
                // An unknown task id does nothing: no proxy call, no output and no notification.
                if (task != null)
                {
                    // 再下发的类型有入库和出库
                    var result = await _stockProxy.Reupload(task.Type.ToString(), task.Barcode, task.RequestNo, "2");
                    // The proxy's reply is returned under "Message". This handler passes "2" as
                    // the last argument, where the task state handler passes "1".
                    Output("Message", result);
                }
            }
            //失败
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
