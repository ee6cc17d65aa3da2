/*
 * Handles a request to delete a called task. After validation, a task that already has output is
 * not removed: it is marked CallDelete both in the WCS and in the task store. Any other task is
 * passed on as a CancelCommand through the command bus, which does the full cancel. Invalid
 * commands are reported back through the bus instead.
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
    public sealed class CallDeleteCommandHandler : CommandHandler<CallDeleteCommand>
    {
        private readonly ICommandBus commandBus;
        private readonly IMapper mapper;
        private readonly ITaskRepository taskRepository;
        private readonly IWarehouseRepository warehouseRepository;
        private readonly StockProxy stockProxy;
        private readonly WcsProxy wcsProxy;
        private readonly LedService ledService;

        public CallDeleteCommandHandler(ICommandBus commandBus, IMapper mapper, ITaskRepository taskRepository, StockProxy stockProxy, WcsProxy wcsProxy, LedService ledService, IWarehouseRepository warehouseRepository)
        {
            this.commandBus = commandBus;
            this.mapper = mapper;
            this.taskRepository = taskRepository;
            this.stockProxy = stockProxy;
            this.wcsProxy = wcsProxy;
            this.ledService = ledService;
            this.warehouseRepository = warehouseRepository;
        }

        public override async System.Threading.Tasks.Task Handle(CallDeleteCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                // 有出库的任务不能取消
                if (await taskRepository.HasOutput(command.Id))
                {
                    // The WCS is told first and the local record is then set to the same
                    // CallDelete state, so both sides agree and the task record stays in the
                    // store.
                    await this.wcsProxy.SetOutputStatus(command.Id, (int)TaskState.CallDelete);
                    await taskRepository.UpdateStatus(command.Id, TaskState.CallDelete);
                }
                else
                {
                    // Operator and ManualFlg are copied so the cancel handler can log them and
                    // decide on the WCS delete; CancellationToken.None means the caller's token
                    // cannot stop the cancel.
                    await  commandBus.Execute(new CancelCommand(){Id =command.Id, ManualFlg = command.ManualFlg, Operator = command.Operator},CancellationToken.None);
                }    
            }
            else
            {
                // Validation failures go out as notifications and nothing is changed.
                await this.commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }

    }

}
