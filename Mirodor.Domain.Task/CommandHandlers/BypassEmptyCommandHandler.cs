/*
 * Moves an empty pallet along a bypass route. It first checks the barcode format, that the pallet
 * has no running task, and that it is not stored in a cell the warehouse repository recognises,
 * and then resolves the start station from the command's Original value. A pallet without a stock
 * cell is registered through PalletIn with material looked up for its interpreted pallet type; a
 * pallet that has one must already hold pallet material. The destination area comes from a stored
 * bypass tag or a barcode-prefix default and is resolved to a station before an executing event is
 * triggered. A task, a success event and, for manual commands, a CompleteCommand follow only while
 * no notifications exist, and each failed check notifies through the command bus and ends the
 * handling.
 */
using AutoMapper;
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Enums;
using Mirodor.Domain.Task.Events;
using Mirodor.Domain.Task.Models;
using Mirodor.Domain.Task.Repositories;
using Mirodor.Domain.Task.SharedServices.Proxies;
using Mirodor.Infrastructure.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Threading;
using static System.Convert;
using static System.DateTime;
#nullable enable

namespace Mirodor.Domain.Task.CommandHandlers
{
    using Task = System.Threading.Tasks.Task;

    public sealed class BypassEmptyCommandHandler : CommandHandler<BypassEmptyCommand>
    {
        private readonly ICommandBus _commandBus;
        /// <summary>
        /// Read after each event is triggered, so an entry added by anything handling those events
        /// stops task creation and completion.
        /// </summary>
        private readonly INotification _notifications;
        private readonly IMapper _mapper;
        private readonly ITaskRepository _taskRepository;
        private readonly IWarehouseRepository _warehouseRepository;
        private readonly BarcodeInterpreter _barcodeInterpreter;
        private readonly BarcodeValidator _barcodeValidator;
        private readonly StockProxy _stockProxy;
        private readonly MaterialProxy _materialProxy;

        public BypassEmptyCommandHandler(
            ICommandBus commandBus,
            INotification notifications,
            IMapper mapper,
            ITaskRepository taskRepository,
            IWarehouseRepository warehouseRepository,
            BarcodeInterpreter barcodeInterpreter,
            BarcodeValidator barcodeValidator,
            StockProxy stockProxy,
            MaterialProxy materialProxy) =>
            (_commandBus, _notifications, _mapper, _taskRepository, _warehouseRepository, _barcodeInterpreter, _barcodeValidator, _stockProxy, _materialProxy) =
            (commandBus, notifications, mapper, taskRepository, warehouseRepository, barcodeInterpreter, barcodeValidator, stockProxy, materialProxy);

        /// <summary>
        /// An invalid command only forwards its ValidationResult. Every other path ends in one
        /// notification or runs the event and task sequence at the bottom.
        /// </summary>
        public override async Task Handle(BypassEmptyCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                if (!await _barcodeValidator.Validate(command.Barcode))
                    await _commandBus.Notify(nameof(command.Barcode), "条码格式不正确", command.Barcode, cancellationToken: cancellationToken);
                else if (await _taskRepository.HasTask(command.Barcode))
                    await _commandBus.Notify(nameof(command.Barcode), "托盘正在执行任务", command.Barcode, cancellationToken: cancellationToken);
                else
                {
                    var pallet = await _barcodeInterpreter.Interpret(command.Barcode);
                    // The pallet is rejected only when stock reports a cell and IsCell returns
                    // true for it. A null cell, or an IsCell result of false or null, lets it
                    // continue.
                    if (await _stockProxy.GetCell(command.Barcode) is { } cell && await _warehouseRepository.IsCell(cell) == true)
                        await _commandBus.Notify(nameof(command.Barcode), "不允许操作立库中的库存", command.Barcode, cancellationToken: cancellationToken);
                    else
                    {
                        // Original may be an int id, a long narrowed to int, a string prefixed
                        // with "name:" or "device:" whose remainder is looked up within
                        // command.Warehouse, or a Station itself. For example, "device:A1" looks
                        // up device "A1". Any other value gives null and the location notification
                        // below.
                        var start = command.Original switch
                        {
                            int id => await _warehouseRepository.GetStationById(id),
                            long id => await _warehouseRepository.GetStationById((int)id),
                            string pattern when pattern.StartsWith("name:") => await _warehouseRepository.GetStationByName(pattern[5..], command.Warehouse),
                            string pattern when pattern.StartsWith("device:") => await _warehouseRepository.GetStationByDevice(pattern[7..], command.Warehouse),
                            Station station => station,
                            _ => null
                        };

                        // Pallet and Spec limits apply only when set, because a null list or spec
                        // makes the ?. expression null, and null == false is false.
                        if (start is null || !start.AllowIn || start.Pallet?.Contains(pallet) == false || start.Spec?.Adaptive(command.Spec) == false)
                            await _commandBus.Notify(nameof(command.Original), "操作位置不正确", command.Original, cancellationToken: cancellationToken);
                        else if ((start.Device.StartsWith("1") || start.Device.StartsWith("2")) && (start.Device != "12226" && start.Device != "22226") && (await _warehouseRepository.GetWarehouse(start.Warehouse) is { } warehouse && warehouse.Code != command.Barcode[..3]))
                            await _commandBus.Notify(nameof(command.Barcode), $"托盘({command.Barcode})不能进入({warehouse.Name})库房", command.Barcode, cancellationToken: cancellationToken);
                        else
                        {
                            // Having no stock cell means the pallet is unknown to stock, so it is
                            // registered as an empty pallet at the start station before any task
                            // is created.
                            if ((await _stockProxy.GetCell(command.Barcode)) is null)
                            {
                                var startId = start?.Id;
                                var materialJson = await _materialProxy.GetMaterial(null, pallet, true);
                                // A material JSON that deserializes to null stops handling here,
                                // before anything is written to stock.
                                if (JsonConvert.DeserializeObject<Material>(materialJson) is not { } material)
                                {
                                    await _commandBus.Notify(nameof(command.Original), "空托盘条码解析类型失败", command.Original, cancellationToken: cancellationToken);
                                    return;
                                }
                                var materialId = material.Id;

                                var carrierTypeId = 110000;//空栈板区编码
                                // Barcodes beginning with W1JPB or M2C keep area 110000 and all
                                // others get 210000. The range slices need at least five and three
                                // characters respectively.
                                if (command.Barcode[..5] == "W1JPB" || command.Barcode[..3] == "M2C")
                                {
                                    carrierTypeId = 110000;
                                }
                                else
                                {
                                    carrierTypeId = 210000;

                                }
                                // This Tag travels with PalletIn. It is replaced further down when
                                // a stored bypass tag exists.
                                command.Tag = JsonConvert.SerializeObject(new { unloadType = "1", carrierTypeId = carrierTypeId, postUser = "系统", isSurePallet = "" });

                                command.Operator = -1;
                                await _stockProxy.PalletIn(command.Barcode, startId.Value, materialId, command.Operator, command.Tag);
                            }
                            else if (!await _taskRepository.IsPallet((int)(await _stockProxy.GetStorageMaterial(command.Barcode))))
                            {
                                await _commandBus.Notify(nameof(command.Barcode), $"托盘({command.Barcode})已经有库存，无法空托盘入库", command.Barcode, cancellationToken: cancellationToken);
                                return;
                            }

                            // A stored bypass tag replaces the command's Tag, and its BypassArea,
                            // when present, picks the destination area.
                            var tag = await _taskRepository.GetBypassTag(command.Barcode);

                            int carrierTypeID = 0;

                            if (!string.IsNullOrEmpty(tag))
                            {
                                command.Tag = tag;

                                JObject tagObj = JObject.Parse(tag);

                                if (tagObj.SelectToken("BypassArea") != null)
                                {
                                    carrierTypeID = ToInt32(tagObj["BypassArea"]);
                                }
                            }

                            // A missing tag, a tag without BypassArea, or a BypassArea of 0 all
                            // fall back to the same prefix rule used for registration.
                            if (carrierTypeID == 0)
                            {
                                carrierTypeID = 110000;//空栈板区编码
                                if (command.Barcode[..5] == "W1JPB" || command.Barcode[..3] == "M2C")
                                {
                                    carrierTypeID = 110000;
                                }
                                else
                                {
                                    carrierTypeID = 210000;

                                }
                                command.Operator = -1;


                            }

                            if (await _warehouseRepository.GetCacheByArea(carrierTypeID) is not { } destination)
                                await _commandBus.Notify(nameof(command.Destination), $"输送终点区域未知({carrierTypeID})", carrierTypeID, cancellationToken: cancellationToken);
                            else if ((destination.Group is "Trans" ? await _warehouseRepository.GetBypassStationByCell(start!.Id, destination.Area, command.Barcode[..5]) : destination) is not { } to)
                                await _commandBus.Notify(nameof(command.Destination), "未找到输送站台", command.Destination, cancellationToken: cancellationToken);
                            else
                            {
                                // Original and Destination are set to ids before mapping, so the
                                // mapped events and task carry ids, while the event properties
                                // then receive the full Station objects.
                                command.Original = start!.Id;
                                command.Destination = to.Id;
                                // An existing timestamp is kept; only a missing one is set to the
                                // current time.
                                command.Timestamp ??= Now;
                                var @event = _mapper.Map<BypassEmptyExecutingEvent>(command);
                                @event.Original = start;
                                @event.Destination = to;
                                await _commandBus.Trigger(@event, cancellationToken);
                                // Handlers of the executing event may add notifications, and
                                // checking here keeps any such failure from leaving a created task
                                // behind.
                                if (!_notifications.Any())
                                {
                                    var task = _mapper.Map<Models.Task>(command);
                                    task.Type = TaskType.Bypass;
                                    // The id returned by CreateTask is published as the handler's
                                    // output under the name of Task.Id.
                                    Output(nameof(Models.Task.Id), await _taskRepository.CreateTask(task));
                                    var successEvent = _mapper.Map<BypassEmptySuccessEvent>(command);
                                    successEvent.Original = start;
                                    successEvent.Destination = to;
                                    await _commandBus.Trigger(successEvent, cancellationToken);
                                    // Manual commands are completed at once, but only if the
                                    // success event also raised no notifications.
                                    if (command.Manual && !_notifications.Any())
                                        await _commandBus.Execute(new CompleteCommand { Id = command.Id }, cancellationToken);
                                }
                            }
                        }
                    }
                }
            }
            else
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
        }
    }
}
