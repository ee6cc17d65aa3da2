/*
 * Cancels every task under one request number, but only when none of them has started. It loads
 * the tasks by RequestNo and stops with a notification if none are found or any task is not
 * Waiting. Otherwise it sends one CallDeleteCommand per task through the command bus. The state
 * check runs over all tasks before any delete is sent, so a single started task leaves every task
 * of the request untouched.
 */
using System;
using System.Threading;
using AutoMapper;
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Repositories;
using Mirodor.Domain.Task.SharedServices.Proxies;
using Mirodor.Infrastructure.Soap.LED;
using Mirodor.Domain.Task.Enums;
using Mirodor.Domain.Task.Events;

namespace Mirodor.Domain.Task.CommandHandlers
{
    
    public sealed class CancelAgvApplyOutCommandHandler : CommandHandler<CancelAgvApplyOutCommand>
    {
        private readonly ICommandBus commandBus;
        private readonly IMapper mapper;
        private readonly ITaskRepository taskRepository;
        private readonly IWarehouseRepository warehouseRepository;
        private readonly StockProxy stockProxy;
        private readonly WcsProxy wcsProxy;
        private readonly LedService ledService;

        public CancelAgvApplyOutCommandHandler(ICommandBus commandBus, IMapper mapper, ITaskRepository taskRepository, StockProxy stockProxy, WcsProxy wcsProxy, LedService ledService, IWarehouseRepository warehouseRepository)
        {
            this.commandBus = commandBus;
            this.mapper = mapper;
            this.taskRepository = taskRepository;
            this.stockProxy = stockProxy;
            this.wcsProxy = wcsProxy;
            this.ledService = ledService;
            this.warehouseRepository = warehouseRepository;
        }

        public override async System.Threading.Tasks.Task Handle(CancelAgvApplyOutCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {

                var tasks = await taskRepository.GetTaskByRequestNo(command.RequestNo);
                // Only a null result is reported here; an empty list passes through both loops and
                // sends nothing.
                if (tasks == null)
                {
                    await this.commandBus.Notify("requestNo", $"申请编号({command.RequestNo})的任务未找到，请核查申请编号", null, null, cancellationToken);
                    return;
                }

                foreach(var tsk in  tasks)
                {
                    // ManageStatus is a string, so it is compared with the enum name; a task in
                    // any state other than Waiting stops the whole request.
                    if(tsk.ManageStatus != TaskState.Waiting.ToString())
                    {
                        await this.commandBus.Notify("requestNo", $"申请编号({command.RequestNo})的任务已经执行，不能取消", null, null, cancellationToken);
                        return;
                    }
                }

              
                foreach (var task in tasks)
                {
                

                    var cmd = new CallDeleteCommand();
                    cmd.Id = task.Id;
                    // Each delete carries the fixed operator value -4 and leaves ManualFlg at its
                    // default.
                    cmd.Operator = -4;
                    // Each task then follows CallDeleteCommandHandler: it is kept and marked
                    // CallDelete if it has output, and fully cancelled otherwise.
                    await commandBus.Execute(cmd, cancellationToken);


                }



            }
            else
            {
                await this.commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }

    }
}
