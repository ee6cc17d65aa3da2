/*
 * Creates a conveyor task that moves a pallet from one station to another. Checks run in this
 * order: validation, barcode format, no running task, stock not in a racking cell, a usable
 * origin, and an existing destination. The first failure sends a notification and stops. Next it
 * fires BypassExecutingEvent, stores the task, outputs its id and fires BypassSuccessEvent. A
 * manual command is then completed at once.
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
    /// 输送：站台到站台，不进立库。
    /// </summary>
    public sealed class BypassCommandHandler : CommandHandler<BypassCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly INotification _notifications;
        private readonly IMapper _mapper;
        private readonly ITaskRepository _taskRepository;
        private readonly IWarehouseRepository _warehouseRepository;
        private readonly BarcodeInterpreter _barcodeInterpreter;
        private readonly BarcodeValidator _barcodeValidator;
        private readonly StockProxy _stockProxy;

        public BypassCommandHandler(ICommandBus commandBus, INotification notifications, IMapper mapper, ITaskRepository taskRepository, IWarehouseRepository warehouseRepository, BarcodeInterpreter barcodeInterpreter, BarcodeValidator barcodeValidator, StockProxy stockProxy)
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

        public override async Task Handle(BypassCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            if (!await _barcodeValidator.Validate(command.Barcode)) { await _commandBus.Notify(nameof(BypassCommand.Barcode), "条码格式不正确", command.Barcode, default, cancellationToken); return; }
            if (await _taskRepository.HasTask(command.Barcode, default, default)) { await _commandBus.Notify(nameof(BypassCommand.Barcode), "托盘正在执行任务", command.Barcode, default, cancellationToken); return; }

            string pallet = await _barcodeInterpreter.Interpret(command.Barcode);
            // Only stock in a racking cell is refused. A null cell, or IsCell returning false or
            // null, lets the check pass.
            if (await _stockProxy.GetCell(command.Barcode) is { } cell && await _warehouseRepository.IsCell(cell) == true) { await _commandBus.Notify(nameof(BypassCommand.Barcode), "不允许操作立库中的库存", command.Barcode, default, cancellationToken); return; }

            Station original = await Find((object)command.Original, command.Warehouse);
            // The == false comparisons mean a null Pallet list or Spec does not reject the origin.
            // A station fails only when it is missing, closed to input, lists other pallets, or
            // cannot fit the spec.
            if (original is null || !original.AllowIn || original.Pallet?.Contains(pallet) == false || original.Spec?.Adaptive(command.Spec) == false) { await _commandBus.Notify(nameof(BypassCommand.Original), "操作位置不正确", (object)command.Original, default, cancellationToken); return; }
            Station destination = await Find((object)command.Destination, command.Warehouse);
            if (destination is null) { await _commandBus.Notify(nameof(BypassCommand.Destination), "目标位置不正确", (object)command.Destination, default, cancellationToken); return; }

            // A timestamp supplied by the caller is kept. A missing one is set to now before the
            // mappings below.
            command.Timestamp ??= DateTime.Now;
            var executingEvent = _mapper.Map<BypassExecutingEvent>(command);
            executingEvent.Original = original;
            executingEvent.Destination = destination;
            await _commandBus.Trigger(executingEvent, cancellationToken);
            // A notification raised by any handler of the executing event stops the task from
            // being created.
            if (_notifications.Any()) return;

            var task = _mapper.Map<Models.Task>(command);
            task.Type = TaskType.Bypass;
            task.Original = original.Id;
            task.Destination = destination.Id;
            this.Output(nameof(BypassCommand.Id), await _taskRepository.CreateTask(task));

            var successEvent = _mapper.Map<BypassSuccessEvent>(command);
            successEvent.Original = original;
            successEvent.Destination = destination;
            await _commandBus.Trigger(successEvent, cancellationToken);

            // The CompleteCommand uses command.Id, not the value returned by CreateTask. It is
            // skipped if the success event raised a notification.
            if (command.Manual && !_notifications.Any()) await _commandBus.Execute(new CompleteCommand { Id = command.Id }, cancellationToken);
        }

        /// <summary>
        /// Resolves a location by its runtime type. An int or a long is a station id. A "name:" or
        /// "device:" string is looked up in the warehouse after the prefix is stripped, so
        /// "device:A12" searches for A12. A Station is returned as it is, and anything else gives
        /// null.
        /// </summary>
        private async System.Threading.Tasks.Task<Station> Find(object location, int warehouse) => location switch
        {
            Int32 id => await _warehouseRepository.GetStationById(id),
            Int64 id => await _warehouseRepository.GetStationById((int)id),
            String name when name.StartsWith("name:") => await _warehouseRepository.GetStationByName(name[5..], warehouse),
            String device when device.StartsWith("device:") => await _warehouseRepository.GetStationByDevice(device[7..], warehouse),
            Station station => station,
            _ => default
        };
    }
}
