/*
 * Sets a task's state in the task repository, on the WCS side, or both, chosen by substrings of
 * the command's Type. It asks the stock system to resend the task when the new state is Wcsgot.
 */
using System;
using MediatR;
using Mirodor.Domain.Seedwork;
using Mirodor.Domain.Task.Repositories;
using Mirodor.Domain.Task.SharedServices.Proxies;
using System.Threading;
using System.Threading.Tasks;
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Enums;

namespace Mirodor.Domain.Task.CommandHandlers
{
    using Task = System.Threading.Tasks.Task;
    public sealed class SetTaskStateCommandHandler : CommandHandler<SetTaskStateCommand>
    {
        #region 构造函数
        private readonly ICommandBus _commandBus;
        private readonly ITaskRepository _taskRepository;
        private readonly WcsProxy _wcsProxy;
        private readonly StockProxy _stockProxy;

        public SetTaskStateCommandHandler(ICommandBus commandBus,
            WcsProxy wcsProxy,
            StockProxy stockProxy,
            ITaskRepository taskRepository)
        {
            _commandBus = commandBus;
            _taskRepository = taskRepository;
            _stockProxy = stockProxy;
            _wcsProxy = wcsProxy;
        }
        #endregion

        #region 针对不同的任务状态进行统一调用的调用处理方法
        public override async Task Handle(SetTaskStateCommand command, CancellationToken cancellationToken)
        {
            // State is parsed with Enum.Parse, which is case-sensitive and throws for a name that
            // is not a TaskState member. An unknown state therefore ends the handler with an
            // exception before any update.
            if (command.ValidationResult.IsValid)
            {
                //尝试将输入参数的state转换为TaskState的枚举值
                var taskState = (TaskState)Enum.Parse(typeof(TaskState), command.State);
                //任务
                if (command.Type.Contains("Task"))
                {
                    // Type is matched by substring: "Task" updates the repository and "Wcs" the
                    // WCS side. A value such as "TaskWcs" does both, in that order, and a Type
                    // with neither updates nothing.
                    await _taskRepository.UpdateStatus(command.Id, taskState, command.Message);
                }
                //Wcs端
                if (command.Type.Contains("Wcs"))
                {
                    // WCS receives the numeric value of the enum, not its name.
                    await _wcsProxy.SetOutputStatus(command.Id, (int)taskState);
                }

                //获取立体库任务
                var task = await _taskRepository.GetTask(command.Id);

                //滚筒终止后通知系统重新下发
                if (taskState == TaskState.Wcsgot && task != null)
                {
                    // The task is read after the status update. A Wcsgot state asks the stock
                    // system to resend the task, passing "1"; an unknown task is left alone.
                    await _stockProxy.Reupload(task.Type.ToString(), task.Barcode, task.RequestNo, "1");
                }
            }
            //失败
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
        #endregion
    }
}
