/*
 * Creates an outfeed task that moves a pallet from the cell holding its stock to a chosen station.
 * Handle stops with a bus notification at the first failed check: validation, barcode format, an
 * existing task, missing stock, a cell that is not enabled, or an unsuitable destination.
 * Otherwise it raises the executing event, locks the source cell, runs a Leaving avert unless the
 * command is manual, saves the task and raises the success event. It rechecks the shared
 * notifications between these steps.
 */
using AutoMapper;
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Enums;
using Mirodor.Domain.Task.Events;
using Mirodor.Domain.Task.Models;
using Mirodor.Domain.Task.Repositories;
using Mirodor.Domain.Task.SharedServices.Proxies;
using Mirodor.Infrastructure.Configuration;
using System;
using System.Linq;
using System.Threading;

namespace Mirodor.Domain.Task.CommandHandlers
{
    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// 直接出库：托盘从所在货位出到指定站台，任务类型为出库。
    /// </summary>
    public sealed class DirectOutboundCommandHandler : CommandHandler<DirectOutboundCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly INotification _notifications;
        private readonly IMapper _mapper;
        private readonly ITaskRepository _taskRepository;
        private readonly IWarehouseRepository _warehouseRepository;
        private readonly BarcodeInterpreter _barcodeInterpreter;
        private readonly BarcodeValidator _barcodeValidator;
        private readonly StockProxy _stockProxy;

        public DirectOutboundCommandHandler(ICommandBus commandBus, INotification notifications, IMapper mapper, ITaskRepository taskRepository, IWarehouseRepository warehouseRepository, BarcodeInterpreter barcodeInterpreter, BarcodeValidator barcodeValidator, StockProxy stockProxy)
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

        public override async Task Handle(DirectOutboundCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            if (!await _barcodeValidator.Validate(command.Barcode)) { await _commandBus.Notify(nameof(DirectOutboundCommand.Barcode), "条码格式不正确", command.Barcode, default, cancellationToken); return; }
            if (await _taskRepository.HasTask(command.Barcode, default, default)) { await _commandBus.Notify(nameof(DirectOutboundCommand.Barcode), "托盘正在执行任务", command.Barcode, default, cancellationToken); return; }

            var pallet = await _barcodeInterpreter.Interpret(command.Barcode);
            var cell = await _stockProxy.GetCell(command.Barcode);
            // The stock must have a cell id; a null id ends the handler here.
            if (!cell.HasValue) { await _commandBus.Notify(nameof(DirectOutboundCommand.Barcode), "库存不存在", command.Barcode, default, cancellationToken); return; }
            Cell original = await _warehouseRepository.GetCellById(cell.Value);
            // original?.State is null for an id the repository cannot find, and null is not
            // Enabled, so both missing and disabled cells are rejected.
            if (original?.State != CellState.Enabled) { await _commandBus.Notify(nameof(DirectOutboundCommand.Barcode), "库存位置不合法", command.Barcode, default, cancellationToken); return; }
            // The destination accepts an int or long id, a 'name:' or 'device:' prefixed string
            // looked up within command.Warehouse, or a Station. Any other value becomes null.
            Station destination = (object)command.Destination switch
            {
                Int32 id => await _warehouseRepository.GetStationById(id),
                Int64 id => await _warehouseRepository.GetStationById((int)id),
                String name when name.StartsWith("name:") => await _warehouseRepository.GetStationByName(name[5..], command.Warehouse),
                String device when device.StartsWith("device:") => await _warehouseRepository.GetStationByDevice(device[7..], command.Warehouse),
                Station station => station,
                _ => default
            };
            // A null Pallet or Spec on the station skips that test, because the ?. comparison
            // yields null rather than false. The spec tested is the stock's spec, or the cell's
            // spec when the proxy returns null.
            if (destination is null || !destination.AllowOut || destination.Pallet?.Contains(pallet) == false || destination.Spec?.Adaptive(await _stockProxy.GetSpec(command.Barcode) ?? original.Spec) == false) { await _commandBus.Notify(nameof(DirectOutboundCommand.Destination), "目标位置不正确", (object)command.Destination, default, cancellationToken); return; }

            command.Timestamp ??= DateTime.Now;
            var executingEvent = _mapper.Map<DirectOutboundExecutingEvent>(command);
            executingEvent.Original = original;
            executingEvent.Destination = destination;
            await _commandBus.Trigger(executingEvent, cancellationToken);
            // If the executing event raised notifications, no cell is locked and no task is saved.
            if (_notifications.Any()) return;

            await _warehouseRepository.LockCell(original.Id);

            if (!command.Manual)
            {
                // A non-manual outfeed first runs an AvertCommand for leaving the cell. When the
                // avert yields an id, that id becomes command.Previous, so the mapped task carries
                // it.
                var avert = new AvertCommand() { Cell = original, Behavior = AvertCommand.Leaving, Priority = command.Priority, Previous = command.Previous, Timestamp = command.Timestamp };
                await _commandBus.Execute(avert, cancellationToken);
                if (_notifications.Any()) return;
                if (avert.Id.HasValue) command.Previous = avert.Id;
            }
            var task = _mapper.Map<Models.Task>(command);
            // Type and both endpoint ids are set after mapping, so they override the mapped
            // values.
            task.Type = TaskType.Outfeed;
            task.Original = original.Id;
            task.Destination = destination.Id;
            this.Output(nameof(DirectOutboundCommand.Id), await _taskRepository.CreateTask(task));

            var successEvent = _mapper.Map<DirectOutboundSuccessEvent>(command);
            successEvent.Original = original;
            successEvent.Destination = destination;
            await _commandBus.Trigger(successEvent, cancellationToken);

            // A manual outfeed is completed straight away unless the success event raised
            // notifications.
            if (command.Manual && !_notifications.Any()) await _commandBus.Execute(new CompleteCommand { Id = command.Id }, cancellationToken);
        }
    }
}
