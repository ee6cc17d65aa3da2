/*
 * Turns an outbound request into storage tasks, one per requested material, after resolving the
 * destination from an area number, a "name:" or "device:" string, or a Station. For each material
 * it asks StockProxy for a storage cell, reads that cell and its barcode, and for a "Trans"
 * destination finds the outbound station that serves that cell. It then raises an executing event,
 * locks the cell, runs an avert command for non-manual requests, creates the task and raises a
 * success event. Problems, including exceptions, are reported as notifications through the command
 * bus and end the request rather than being thrown.
 */
using AutoMapper;
using Mirodor.Domain.Seedwork;
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Enums;
using Mirodor.Domain.Task.Events;
using Mirodor.Domain.Task.Models;
using Mirodor.Domain.Task.Repositories;
using Mirodor.Domain.Task.SharedServices.Proxies;
using Mirodor.Infrastructure.Configuration;
namespace Mirodor.Domain.Task.CommandHandlers
{
    public sealed class ApplyOutCommandHandler : CommandHandler<ApplyOutCommand>
    {
        private readonly ICommandBus _commandBus;
        /// <summary>
        /// Shared notification collection; the handler checks it after the executing event, after
        /// the avert command and after the success event to decide whether to go on.
        /// </summary>
        private readonly INotification _notifications;
        private readonly IMapper _mapper;
        private readonly ITaskRepository _taskRepository;
        private readonly IWarehouseRepository _warehouseRepository;
        private readonly BarcodeInterpreter _barcodeInterpreter;
        private readonly BarcodeValidator _barcodeValidator;
        private readonly StockProxy _stockProxy;
        public ApplyOutCommandHandler(ICommandBus commandBus, INotification notifications, IMapper mapper, ITaskRepository taskRepository, IWarehouseRepository warehouseRepository, BarcodeInterpreter barcodeInterpreter, BarcodeValidator barcodeValidator, StockProxy stockProxy)
        {
            _commandBus = commandBus;
            _notifications = notifications;
            _mapper = mapper;
            _taskRepository = taskRepository;
            _warehouseRepository = warehouseRepository;
            _barcodeInterpreter = barcodeInterpreter;
            _barcodeValidator = barcodeValidator;
            _stockProxy = stockProxy;
        }
        public override async System.Threading.Tasks.Task Handle(ApplyOutCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                // Resolves the destination by the runtime type of command.Destination. An int or
                // long is an area number. A string starting with "name:" or "device:" has that
                // prefix cut off and is looked up as a station name or device within
                // command.Warehouse. A digit string is parsed as an area, and a Station is used as
                // is. For example "device:1201" looks up device "1201"; any other value yields
                // null.
                var destinationCache = command.Destination switch
                {
                    int id => await _warehouseRepository.GetCacheByArea(id),
                    long id => await _warehouseRepository.GetCacheByArea((int)id),
                    string name when name.StartsWith("name:") => await _warehouseRepository.GetStationByName(name[5..], command.Warehouse),
                    string name when name.StartsWith("device:") => await _warehouseRepository.GetStationByDevice(name[7..], command.Warehouse),
                    string name when int.TryParse(name, out var area) => await _warehouseRepository.GetCacheByArea(area),
                    Station station => station,
                    _ => default
                };
                // An unresolved destination ends the request before any cell is chosen, and the
                // problem is reported against the Destination field.
                if (destinationCache == null)
                {
                    await _commandBus.Notify(nameof(command.Destination), "目标位置不正确", command.Destination, cancellationToken: cancellationToken);
                    return;
                }
                // countIndex counts the materials tried so far and volQty sums the storage lines
                // of the chosen cells; both feed the shortage messages below.
                var countIndex = 0;
                var volQty = 0;
                try
                {
                    foreach (var item in command.Materials)
                    {
                        // With a positive Qty, the request ends once the collected lines reach it,
                        // even if materials remain. For example, with Qty 10 and cells holding 6
                        // and 5 lines, the loop stops before the third material.
                        if (command.Qty > 0)
                        {
                            if (volQty >= command.Qty)
                            {
                                return;
                            }
                        }
                        countIndex++;
                        
                        // The cell is chosen for the destination Id when that Id is above 100000,
                        // otherwise for its Area. A null Batch passes empty strings for all four
                        // batch filters.
                        var cell = await _stockProxy.ChooseStorageCell(destinationCache.Id > 100000 ? destinationCache.Id : destinationCache.Area, item, command.enable, command.IsLocal, command.Batch == null ? "" : command.Batch.materialType, command.Batch == null ? "" : command.Batch.workOrderNo, command.Batch == null ? "" : command.Batch.qualityState, command.Batch == null ? "" : command.Batch.productDate);
                        if (cell == null)
                        {
                            // A shortage stops the loop and is reported in the request's own
                            // terms; tasks already created for earlier materials are not undone
                            // here. For pallet counts, countIndex has already been advanced for
                            // the failing material, so three materials failing on the second
                            // report 1 of 3.
                            if (command.Qty > 0)
                            {
                                await _commandBus.Notify(message: $"可用极片数量({volQty}),不满足需求数量({command.Qty})", token: cancellationToken);
                                return;
                            }
                            else
                            {
                                await _commandBus.Notify(message: $"可用库存托盘数量({countIndex - 1}),不满足需求数量({command.Materials.Count()})", token: cancellationToken);
                                return;
                            }
                        }
                        else if (command.Qty > 0)
                        {
                            volQty += await _stockProxy.GetStorageLinesNum(cell);
                        }
                        var original = await _warehouseRepository.GetCellById(cell.Value);
                        // The chosen cell's barcode is written onto the command, so the mappings
                        // below carry it into the events and the task.
                        command.Barcode = await _stockProxy.GetBarcode(cell.Value);

                        var destination = destinationCache;
                        // For a Trans destination the actual station depends on the cell. If the
                        // normal lookup finds none, the path-ignoring lookup only decides which
                        // message is sent: no outbound station found, or an equipment fault that
                        // prevents the outbound.
                        if (destinationCache.Group == "Trans")
                        {
                            destination = await _warehouseRepository.GetOutStationByCell(original.Id, destinationCache.Area);
                            if (destination is null)
                            {
                                if (await _warehouseRepository.GetOutStationByCellIgnorePath(original.Id, destinationCache.Area) is null)
                                {
                                    await _commandBus.Notify(nameof(command.Destination), $"未找到出库站台", command.Destination, cancellationToken: cancellationToken);
                                    return;
                                }
                                else
                                {
                                    await _commandBus.Notify(nameof(command.Destination), $"设备故障导致无法出库", command.Destination, cancellationToken: cancellationToken);
                                    return;
                                }

                            }
                        }
                        // Set on the first material only, so every task created from this command
                        // shares one timestamp.
                        command.Timestamp = command.Timestamp ?? DateTime.Now;

                        //通知前置任务完成
                        var executingEvent = _mapper.Map<ApplyOutExecutingEvent>(command);
                        executingEvent.Original = original;
                        executingEvent.Destination = destination;
                        await _commandBus.Trigger(executingEvent, cancellationToken);

                        // A notification raised while handling the executing event skips locking
                        // and task creation for this material.
                        if (!_notifications.Any())
                        {

                            await _warehouseRepository.LockCell(new[] { original.Id });
                            // Non-manual requests first run an avert command with Leaving behavior
                            // for the cell. If it sets an Id, that Id becomes command.Previous,
                            // which links this task and the tasks of later materials to it.
                            if (!command.Manual)
                            {
                                var avert = new AvertCommand
                                {
                                    Cell = original,
                                    Behavior = AvertCommand.Leaving,
                                    Priority = command.Priority,
                                    Previous = command.Previous,
                                    Timestamp = command.Timestamp
                                };

                                await _commandBus.Execute(avert, cancellationToken);
                                // A notification from the avert step ends the whole request.
                                if (_notifications.Any())
                                {
                                    return;
                                }
                                if (avert.Id is not null)
                                {
                                    command.Previous = avert.Id;
                                }
                            }



                            var task = _mapper.Map<Models.Task>(command);
                            // Transaction sets the type for ApplyOut and PalletOut; other values
                            // keep the type the mapper produced. A destination with Id 22009
                            // overrides either type with Outfeed.
                            switch (command.Transaction)
                            {
                                case "ApplyOut":
                                    task.Type = TaskType.ApplyOut;
                                    break;
                                case "PalletOut":
                                    task.Type = TaskType.PalletOut;
                                    break;
                            }
                            if (destination.Id == 22009)
                            {
                                task.Type = TaskType.Outfeed;
                            }
                            task.Original = original.Id;
                            task.Destination = destination.Id;
                            Output(nameof(command.Barcode), command.Barcode);
                            // cell is reused to hold the new task's Id, which is then output as
                            // the command's Id.
                            cell = await _taskRepository.CreateTask(task);
                            Output(nameof(command.Id), cell);
                            var successEvent = _mapper.Map<ApplyOutSuccessEvent>(command);
                            successEvent.Original = original;
                            successEvent.Destination = destination;
                            await _commandBus.Trigger(successEvent, cancellationToken);

                            // Manual requests skip the avert step and are completed at once here,
                            // unless the success event raised a notification.
                            if (command.Manual && !_notifications.Any())
                            {
                                await _commandBus.Execute(new CompleteCommand { Id = command.Id }, cancellationToken);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the repositories, the proxy or the bus becomes a
                    // notification carrying its message and ends the request.
                    await _commandBus.Notify(message: ex.Message, token: cancellationToken);
                    return;
                }
            }
            else
            {
                // An invalid command creates nothing and hands its validation result to the bus.
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
