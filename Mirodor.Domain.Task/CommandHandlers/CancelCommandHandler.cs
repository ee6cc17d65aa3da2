/*
 * Fully cancels one task. It reports the cancel to the stock service, frees the cells the task
 * held and deletes the task record. It then raises a CancelSuccessEvent and writes a log record.
 * When the cancel is manual it also deletes the WCS task, and it ends by showing a message on the
 * LED at the destination. A missing task ends the handler without any notification. The task is
 * read once at the start, so every later step uses the values it had before deletion.
 */
using System;
using System.Threading;
using AutoMapper;
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Repositories;
using Mirodor.Domain.Task.SharedServices.Proxies;
using Mirodor.Infrastructure.Soap.LED;
using Mirodor.Domain.Task.Events;
using Newtonsoft.Json;
using Mirodor.Domain.Task.Models;

namespace Mirodor.Domain.Task.CommandHandlers
{
    public sealed class CancelCommandHandler : CommandHandler<CancelCommand>
    {
        private readonly ICommandBus commandBus;
        private readonly IMapper mapper;
        private readonly ITaskRepository taskRepository;
        private readonly IWarehouseRepository warehouseRepository;
        private readonly StockProxy stockProxy;
        private readonly WcsProxy wcsProxy;
        private readonly LedService ledService;

        public CancelCommandHandler(ICommandBus commandBus, IMapper mapper, ITaskRepository taskRepository, StockProxy stockProxy, WcsProxy wcsProxy, LedService ledService, IWarehouseRepository warehouseRepository)
        {
            this.commandBus = commandBus;
            this.mapper = mapper;
            this.taskRepository = taskRepository;
            this.stockProxy = stockProxy;
            this.wcsProxy = wcsProxy;
            this.ledService = ledService;
            this.warehouseRepository = warehouseRepository;
        }

        public override async System.Threading.Tasks.Task Handle(CancelCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                var task = await taskRepository.GetTask(command.Id);
                if (task != null)
                {

                    // Tells the stock service about the cancel with the task type, barcode,
                    // request number and the code "3".
                    await this.stockProxy.Reupload (task.Type.ToString (), task.Barcode,task.RequestNo ,"3");

                    var cell = await this.stockProxy.GetCell(task.Barcode);
                    // The cell that the stock service reports for the barcode wins; the task's
                    // Original cell is used only when that lookup gives null.
                    var originalCellId = cell ?? task.Original;


                    // Two cells are released: the transit place if one is set (non-zero),
                    // otherwise the source cell, plus the destination. With TransitPlace 0, a null
                    // lookup, Original 101 and Destination 205, cells 101 and 205 are released.
                    await this.warehouseRepository.ReleaseCell(new[] {task.TransitPlace==0? originalCellId: task.TransitPlace,task.Destination});

                    // 清理任务
                    await taskRepository.DeleteTask(command.Id);
                        
                    // 触发事件
                    var successEvent = this.mapper.Map<CancelSuccessEvent>(task);
                    // The mapped event is given the command's id and the current local time before
                    // it is triggered.
                    successEvent.Id = command.Id;
                    successEvent.Timestamp = DateTime.Now;
                    await this.commandBus.Trigger(successEvent, cancellationToken);

                    // 记录日志
                    await this.stockProxy.Record("Cancel", task.Barcode, task.Original, task.Destination, command.Operator,
                        JsonConvert.SerializeObject(new
                        {
                            ManualFlg = command.ManualFlg,
                                TaskTyle = task.Type.ToString(),
                            TaskOperator = command.Operator == 0 ? -1 : command.Operator
                        }), task.Timestamp, DateTime.Now);
                    //判定是否须立即执行完成、删除WCS任务
                    if (command.ManualFlg == 1) {
                        // Only a manual cancel (ManualFlg 1) also removes the WCS task; otherwise
                        // the WCS side is left as it is.
                        await wcsProxy.DeleteWcs(task.Id, "人工取消");
                    }

                    var mesg1 = task.Barcode + "出库取消";
                    var mesg2 = "请重新上架";
                    // The LED is addressed by the destination number as a string and shows the
                    // barcode line plus a second line.
                    await  this.ledService.Invoke( task.Destination.ToString(), mesg1, mesg2);
                        
                }
                    
            }
            else
            {
                await this.commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }

    }
}
