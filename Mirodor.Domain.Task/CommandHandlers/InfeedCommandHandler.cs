/*
 * Creates an infeed task from a start station to a storage cell. Handle rejects, through bus
 * notifications, invalid commands, bad barcodes, pallets that already have a task, stock already
 * held in a cell, an unsuitable start station, and an unusable destination. The destination is
 * either resolved from the command or chosen by the infeed strategy. The handler then raises the
 * executing event, locks the cell, runs an Entering avert unless the command is manual, saves the
 * task and raises the success event, checking the shared notifications after each event or nested
 * command.
 */
using AutoMapper;
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Enums;
using Mirodor.Domain.Task.Events;
using Mirodor.Domain.Task.Models;
using Mirodor.Domain.Task.Repositories;
using Mirodor.Domain.Task.SharedServices.Proxies;
using Mirodor.Domain.Task.Strategies;
using Mirodor.Infrastructure.Configuration;
using System;
using System.Linq;
using System.Threading;

namespace Mirodor.Domain.Task.CommandHandlers
{
    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// 入库：起点站台到货位。未指定终点时由入库策略挑选空闲货位。
    /// </summary>
    public sealed class InfeedCommandHandler : CommandHandler<InfeedCommand>
    {
        private readonly ICommandBus _commandBus;
        /// <summary>
        /// Holds the notifications shared across the request. Any entry after an event or nested
        /// command ends the handler early.
        /// </summary>
        private readonly INotification _notifications;
        private readonly IMapper _mapper;
        private readonly ITaskRepository _taskRepository;
        private readonly IWarehouseRepository _warehouseRepository;
        private readonly BarcodeInterpreter _barcodeInterpreter;
        private readonly BarcodeValidator _barcodeValidator;
        private readonly StockProxy _stockProxy;
        private readonly InfeedContext<InfeedStrategy_Simple> _infeedContext;

        public InfeedCommandHandler(ICommandBus commandBus, INotification notifications, IMapper mapper, ITaskRepository taskRepository, IWarehouseRepository warehouseRepository, BarcodeInterpreter barcodeInterpreter, BarcodeValidator barcodeValidator, StockProxy stockProxy, InfeedContext<InfeedStrategy_Simple> infeedContext)
        {
            _commandBus = commandBus;
            _notifications = notifications;
            _mapper = mapper;
            _taskRepository = taskRepository;
            _warehouseRepository = warehouseRepository;
            _barcodeInterpreter = barcodeInterpreter;
            _barcodeValidator = barcodeValidator;
            _stockProxy = stockProxy;
            _infeedContext = infeedContext;
        }

        public override async Task Handle(InfeedCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            if (!await _barcodeValidator.Validate(command.Barcode)) { await _commandBus.Notify(nameof(InfeedCommand.Barcode), "条码格式不正确", command.Barcode, default, cancellationToken); return; }
            if (await _taskRepository.HasTask(command.Barcode, default, default)) { await _commandBus.Notify(nameof(InfeedCommand.Barcode), "托盘正在执行任务", command.Barcode, default, cancellationToken); return; }

            var pallet = await _barcodeInterpreter.Interpret(command.Barcode);
            // The `is { } cell` pattern binds only a non-null stock cell id. The pallet is
            // rejected only when the repository confirms that id as a cell, so stock with no
            // location or a non-cell location may still be sent in.
            if (await _stockProxy.GetCell(command.Barcode) is { } cell && await _warehouseRepository.IsCell(cell) == true) { await _commandBus.Notify(nameof(InfeedCommand.Barcode), "不允许操作立库中的库存", command.Barcode, default, cancellationToken); return; }

            // 起点站台
            Station original = command.Original switch
            {
                Int32 id => await _warehouseRepository.GetStationById(id),
                Int64 id => await _warehouseRepository.GetStationById((int)id),
                String name when name.StartsWith("name:") => await _warehouseRepository.GetStationByName(name[5..], command.Warehouse),
                String device when device.StartsWith("device:") => await _warehouseRepository.GetStationByDevice(device[7..], command.Warehouse),
                Station station => station,
                _ => default
            };
            // A null Pallet or Spec on the station accepts anything. A Spec whose Adaptive returns
            // false for command.Spec rejects the station.
            if (original is null || !original.AllowIn || original.Pallet?.Contains(pallet) == false || original.Spec?.Adaptive(command.Spec) == false) { await _commandBus.Notify(nameof(InfeedCommand.Original), "操作位置不正确", command.Original, default, cancellationToken); return; }

            // 终点货位：未指定时由策略按起点设备挑选
            Cell destination = command.Destination switch
            {
                null => await _infeedContext.AutoDestination(pallet, original, command.Spec, command.Material),
                Int32 id => await _warehouseRepository.GetCellById(id),
                Int64 id => await _warehouseRepository.GetCellById((int)id),
                String name when name.StartsWith("name:") => await _warehouseRepository.GetCellByName(name[5..], command.Warehouse),
                String device when device.StartsWith("device:") => await _warehouseRepository.GetCellByDevice(device[7..], command.Warehouse),
                Cell vessel => vessel,
                _ => default
            };
            // A null Destination with no strategy result means no usable cell was found. A named
            // cell that cannot be found falls through to the next check instead.
            if (destination is null && command.Destination is null) { await _commandBus.Notify(nameof(InfeedCommand.Destination), "未找到可用货位", command.Destination, default, cancellationToken); return; }
            // When command.Warehouse is set, a missing cell gives null?.Warehouse, which differs
            // from it and rejects the cell before the member accesses that follow. A found cell
            // must also be enabled and empty, and must accept the pallet and spec.
            if (destination?.Warehouse != command.Warehouse || destination.State != CellState.Enabled || !destination.IsEmpty || destination.Pallet?.Contains(pallet) == false || destination.Spec?.Adaptive(command.Spec) == false) { await _commandBus.Notify(nameof(InfeedCommand.Destination), "目标位置不正确", command.Destination, default, cancellationToken); return; }

            command.Timestamp ??= DateTime.Now;
            var executingEvent = _mapper.Map<InfeedExecutingEvent>(command);
            executingEvent.Original = original;
            executingEvent.Destination = destination;
            await _commandBus.Trigger(executingEvent, cancellationToken);
            // This check comes before any locking, so a rejected executing event leaves the cell
            // unlocked.
            if (_notifications.Any()) return;

            await _warehouseRepository.LockCell(destination.Id);

            if (!command.Manual)
            {
                // A non-manual infeed runs an AvertCommand for entering the destination. Any id it
                // produces replaces command.Previous before the task is mapped.
                var avert = new AvertCommand() { Cell = destination, Behavior = AvertCommand.Entering, Priority = command.Priority, Previous = command.Previous, Timestamp = command.Timestamp };
                await _commandBus.Execute(avert, cancellationToken);
                if (_notifications.Any()) return;
                if (avert.Id.HasValue) command.Previous = avert.Id;
            }
            var task = _mapper.Map<Models.Task>(command);
            task.Type = TaskType.Infeed;
            task.Original = original.Id;
            task.Destination = destination.Id;
            // Type and both endpoint ids are set after mapping, so they override the mapped
            // values. The created id is published as the Id output.
            this.Output(nameof(InfeedCommand.Id), await _taskRepository.CreateTask(task));

            var successEvent = _mapper.Map<InfeedSuccessEvent>(command);
            successEvent.Original = original;
            successEvent.Destination = destination;
            await _commandBus.Trigger(successEvent, cancellationToken);

            // A manual infeed is completed straight away unless the success event raised
            // notifications.
            if (command.Manual && !_notifications.Any()) await _commandBus.Execute(new CompleteCommand { Id = command.Id }, cancellationToken);
        }
    }
}
