/*
 * Handles an infeed through a quality-check station. After the validation, barcode and
 * start-station checks, it asks the repository for a pass-move end device of the start station's
 * device. If one exists, it raises only the success event, with no cell, lock or task. Otherwise
 * it resolves or picks a destination cell, locks it, runs an Entering avert unless the command is
 * manual, saves an Infeed task and raises the success event. It raises no executing event and does
 * not reject stock already held in a cell.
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
    /// 入库质检：工作站设备有过站终点时只过站（不建任务，WCS把托盘送到总站设备后再申请入库），
    /// 否则同入库，建立到货位的任务。
    /// </summary>
    public sealed class InfeedCheckCommandHandler : CommandHandler<InfeedCheckCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly INotification _notifications;
        private readonly IMapper _mapper;
        private readonly ITaskRepository _taskRepository;
        private readonly IWarehouseRepository _warehouseRepository;
        private readonly BarcodeInterpreter _barcodeInterpreter;
        private readonly BarcodeValidator _barcodeValidator;
        /// <summary>
        /// The infeed strategy is used only when the command names no destination.
        /// </summary>
        private readonly InfeedContext<InfeedStrategy_Simple> _infeedContext;

        public InfeedCheckCommandHandler(ICommandBus commandBus, INotification notifications, IMapper mapper, ITaskRepository taskRepository, IWarehouseRepository warehouseRepository, BarcodeInterpreter barcodeInterpreter, BarcodeValidator barcodeValidator, InfeedContext<InfeedStrategy_Simple> infeedContext)
        {
            _commandBus = commandBus;
            _notifications = notifications;
            _mapper = mapper;
            _taskRepository = taskRepository;
            _warehouseRepository = warehouseRepository;
            _barcodeInterpreter = barcodeInterpreter;
            _barcodeValidator = barcodeValidator;
            _infeedContext = infeedContext;
        }

        public override async Task Handle(InfeedCheckCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            if (!await _barcodeValidator.Validate(command.Barcode)) { await _commandBus.Notify(nameof(InfeedCheckCommand.Barcode), "条码格式不正确", command.Barcode, default, cancellationToken); return; }
            if (await _taskRepository.HasTask(command.Barcode, default, default)) { await _commandBus.Notify(nameof(InfeedCheckCommand.Barcode), "托盘正在执行任务", command.Barcode, default, cancellationToken); return; }

            string pallet = await _barcodeInterpreter.Interpret(command.Barcode);
            // Original accepts an int or long id, a 'name:' or 'device:' prefixed string looked up
            // within command.Warehouse, or a Station. Other values become null.
            Station original = command.Original switch
            {
                Int32 id => await _warehouseRepository.GetStationById(id),
                Int64 id => await _warehouseRepository.GetStationById((int)id),
                String name when name.StartsWith("name:") => await _warehouseRepository.GetStationByName(name[5..], command.Warehouse),
                String device when device.StartsWith("device:") => await _warehouseRepository.GetStationByDevice(device[7..], command.Warehouse),
                Station station => station,
                _ => default
            };
            // The station must allow infeed. A null Pallet or Spec skips that check, because the
            // ?. result is null rather than false.
            if (original is null || !original.AllowIn || original.Pallet?.Contains(pallet) == false || original.Spec?.Adaptive(command.Spec) == false) { await _commandBus.Notify(nameof(InfeedCheckCommand.Original), "操作位置不正确", (object)command.Original, default, cancellationToken); return; }

            // The timestamp is set before branching, so both the pass-through event and a saved
            // task carry it.
            command.Timestamp ??= DateTime.Now;
            // 过站：无货位、无任务，WCS指令由事件处理按过站终点下发
            if (!string.IsNullOrEmpty(await _warehouseRepository.GetPassMoveEndDevice(original.Device)))
            {
                // In the pass-through case, the event gets only Original assigned, and Destination
                // is left as the mapper produced it.
                var pass = _mapper.Map<InfeedCheckSuccessEvent>(command);
                pass.Original = original;
                await _commandBus.Trigger(pass, cancellationToken);
                return;
            }

            // A null Destination lets the strategy choose a cell from the pallet, start station,
            // spec and material. Any other value is looked up the way Original is, but as a cell.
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
            // This notice covers only the automatic case where the strategy returned no cell.
            if (destination is null && command.Destination is null) { await _commandBus.Notify(nameof(InfeedCheckCommand.Destination), "未找到可用货位", (object)command.Destination, default, cancellationToken); return; }
            // When command.Warehouse is set, a named cell that is missing fails the first test,
            // because null?.Warehouse differs from it. A found cell must also be enabled and
            // empty, and must accept the pallet and spec.
            if (destination?.Warehouse != command.Warehouse || destination.State != CellState.Enabled || !destination.IsEmpty || destination.Pallet?.Contains(pallet) == false || destination.Spec?.Adaptive(command.Spec) == false) { await _commandBus.Notify(nameof(InfeedCheckCommand.Destination), "目标位置不正确", (object)command.Destination, default, cancellationToken); return; }

            await _warehouseRepository.LockCell(destination.Id);

            if (!command.Manual)
            {
                // The Entering avert targets the destination cell. Its id, if any, becomes
                // command.Previous for the mapped task.
                var avert = new AvertCommand() { Cell = destination, Behavior = AvertCommand.Entering, Priority = command.Priority, Previous = command.Previous, Timestamp = command.Timestamp };
                await _commandBus.Execute(avert, cancellationToken);
                if (_notifications.Any()) return;
                if (avert.Id.HasValue) command.Previous = avert.Id;
            }
            var task = _mapper.Map<Models.Task>(command);
            task.Type = TaskType.Infeed;
            task.Original = original.Id;
            task.Destination = destination.Id;
            this.Output(nameof(InfeedCheckCommand.Id), await _taskRepository.CreateTask(task));

            var successEvent = _mapper.Map<InfeedCheckSuccessEvent>(command);
            successEvent.Original = original;
            successEvent.Destination = destination;
            await _commandBus.Trigger(successEvent, cancellationToken);

            // A manual infeed is completed at once if no notification was raised.
            if (command.Manual && !_notifications.Any()) await _commandBus.Execute(new CompleteCommand { Id = command.Id }, cancellationToken);
        }
    }
}
