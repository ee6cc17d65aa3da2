/*
 * Builds a bypass task that carries a pallet from a resolved start station to the fixed station id
 * 29101. Handle runs guard checks in turn, and each one posts a notification through the command
 * bus and returns: barcode format, no running task, stock not in a storage cell, a resolvable
 * start station, and a barcode letter the warehouse allows. It then reads optional values from a
 * JSON bypass tag and raises the executing event. Only if the shared notification collection is
 * still empty does it save a Bypass task, output its id and raise the success event.
 */
using System;
using System.Linq;
using System.Threading;
using Mirodor.Domain.Task.Events;

namespace Mirodor.Domain.Task.CommandHandlers
{
    using global::AutoMapper;
    using Mirodor.Domain.Task.Commands;
    using Mirodor.Domain.Task.Enums;
    using Mirodor.Domain.Task.Repositories;
    using Mirodor.Domain.Task.SharedServices.Proxies;
    using Mirodor.Infrastructure.Configuration;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public sealed class BypassMivelorCommandHandler : CommandHandler<BypassMivelorCommand>
    {
        private readonly ICommandBus _commandBus;
        /// <summary>
        /// Holds the notifications shared across the request. Any entry after an event or nested
        /// command stops the handler before a task is saved.
        /// </summary>
        private readonly INotification _notifications;
        private readonly IMapper _mapper;
        private readonly ITaskRepository _taskRepository;
        private readonly IWarehouseRepository _warehouseRepository;
        private readonly BarcodeInterpreter _barcodeInterpreter;
        private readonly BarcodeValidator _barcodeValidator;
        private readonly StockProxy _stockProxy;

        public BypassMivelorCommandHandler(ICommandBus commandBus, INotification notifications, IMapper mapper,
            ITaskRepository taskRepository, IWarehouseRepository warehouseRepository,
            BarcodeInterpreter barcodeInterpreter, BarcodeValidator barcodeValidator, StockProxy stockProxy)
        {
            this._commandBus = commandBus;
            this._notifications = notifications;
            this._mapper = mapper;
            this._taskRepository = taskRepository;
            this._warehouseRepository = warehouseRepository;
            this._barcodeInterpreter = barcodeInterpreter;
            this._barcodeValidator = barcodeValidator;
            this._stockProxy = stockProxy;
        }

        public override async System.Threading.Tasks.Task Handle(BypassMivelorCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {

                if (!await this._barcodeValidator.Validate(command.Barcode))
                {
                    await this._commandBus.Notify("Barcode", "条码格式不正确", command.Barcode, null, cancellationToken);
                    return;
                }

                // A pallet that already has a task is rejected, so a second bypass is not created
                // while one is under way.
                if (await this._taskRepository.HasTask(command.Barcode))
                {
                    await this._commandBus.Notify("Barcode", "托盘正在执行任务", command.Barcode, null, cancellationToken);
                    return;
                }

                // 获取实际条码（可能经oms转换）
                await this._barcodeInterpreter.Interpret(command.Barcode);

                // 筛选起点库房
                var cell = await this._stockProxy.GetCell(command.Barcode);
                // GetCell returns null when the barcode has no stock location. Only a location
                // that the repository confirms as a cell blocks the bypass, so a null or false
                // result lets it continue.
                if (cell != null && await this._warehouseRepository.IsCell((int)cell) == true)
                {
                    await this._commandBus.Notify("Barcode", "不允许操作立库中的库存", command.Barcode, null, cancellationToken);
                    return;
                }

                // 获取指定起点
                var original = command.Original switch
                {
                    int o => await this._warehouseRepository.GetStationById(o),
                    long o => await this._warehouseRepository.GetStationById((int)o),
                    string o when o.StartsWith("name:") => await this._warehouseRepository.GetStationByName(o[5..^0],
                        command.Warehouse),
                    string o when o.StartsWith("device:") => await this._warehouseRepository.GetStationByDevice(o[7..^0],
                        command.Warehouse),
                    Models.Station o => o,
                    _ => default
                };
                // Original may be an int id, a long id (narrowed to int), a 'name:' or 'device:'
                // prefixed string, or a Station. For example, 'name:P1' is looked up as 'P1'
                // within command.Warehouse. Any other value, such as an unprefixed string,
                // resolves to null and is rejected here, as is an id or name the repository cannot
                // find.
                if (original == null)
                {
                    await this._commandBus.Notify("Original", "操作位置不正确", command.Original, null, cancellationToken);
                    return;
                }

                // The warehouse is taken from the resolved station, not from command.Warehouse.
                var warehouse = await this._warehouseRepository.GetWarehouse(original.Warehouse);

                // 检查条码第三个字符是否包含在库房代码中
                if (!warehouse.Code.Contains(command.Barcode[2..3]))
                {
                    // Barcode[2..3] is the one-character string at index 2. For example, 'P1A007'
                    // gives 'A', which must occur in warehouse.Code. A barcode shorter than three
                    // characters makes the slice throw.
                    await this._commandBus.Notify("Barcode", $"托盘({command.Barcode})不能进入({warehouse.Name})库房", command.Barcode, null, cancellationToken);
                    return;
                }

                // 获取旁路标记
                var tag = await _taskRepository.GetBypassTag(command.Barcode);
                // These defaults apply when there is no tag or a key is absent: empty strings and
                // area 0.
                var isAgv = string.Empty;
                var slTarget = string.Empty;
                var bypassArea = 0;
                var postUser = string.Empty;
                var requestNo = string.Empty;
                // The tag is JSON text, and JObject.Parse throws on malformed text. Keys match
                // case-sensitively, so 'BypassArea' is capitalised while the other keys are
                // camelCase.
                if (!string.IsNullOrEmpty(tag))
                {
                    command.Tag = tag;
                    var tagObj = JObject.Parse(tag);
                    if (tagObj.SelectToken("isAgv") != null)
                    {
                        isAgv = tagObj["isAgv"].ToString();
                    }
                    if (tagObj.SelectToken("slTarget") != null)
                    {
                        slTarget = tagObj["slTarget"].ToString();
                    }
                    if (tagObj.SelectToken("BypassArea") != null)
                    {
                        // A value such as 3 converts to 3; a value Convert.ToInt32 cannot convert
                        // throws.
                        bypassArea = Convert.ToInt32(tagObj["BypassArea"]);
                    }
                    if (tagObj.SelectToken("postUser") != null)
                    {
                        postUser = tagObj["postUser"].ToString();
                    }
                    if (tagObj.SelectToken("requestNo") != null)
                    {
                        requestNo = Convert.ToString(tagObj["requestNo"]);
                    }
                }

                // 输送接驳线终点
                var destination = await _warehouseRepository.GetStationById(29101);
                // The destination is always station 29101, whatever the tag or command says. If
                // that station is missing, the notice reports the bypassArea read from the tag.
                if (destination == null)
                {
                    await this._commandBus.Notify("Destination", $"输送终点区域未知({bypassArea})", bypassArea, null, cancellationToken);
                    return;
                }

                // Original and Destination are replaced with plain ids before mapping. The full
                // Station objects are assigned to each event after it is mapped.
                command.Original = original.Id;
                command.Destination = destination.Id;
                command.Timestamp ??= DateTime.Now;

                var executingEvent = this._mapper.Map<BypassMivelorExecutingEvent>(command);
                executingEvent.Original = original;
                executingEvent.Destination = destination;

                // 设置程序化请求
                await this._commandBus.Trigger(executingEvent, cancellationToken);

                // 设备下架没有后续过程
                if (!this._notifications.Any())
                {
                    // 保存任务
                    var task = this._mapper.Map<Models.Task>(command);
                    // Type and RequestNo are set after mapping, so they override whatever the
                    // mapper produced. RequestNo comes from the tag.
                    task.Type = TaskType.Bypass;
                    task.RequestNo = requestNo;
                    var id = await this._taskRepository.CreateTask(task);
                    this.Output("Id", id);

                    var successEvent = this._mapper.Map<BypassMivelorSuccessEvent>(command);
                    successEvent.Original = original;
                    successEvent.Destination = destination;

                    //设置终态为已完成
                    await this._commandBus.Trigger(successEvent, cancellationToken);

                    // 兼容未完全修改的WCS
                    if (command.Manual && !this._notifications.Any())
                    {
                        // A manual bypass is completed at once if the success event raised no
                        // notifications.
                        await this._commandBus.Execute(new CompleteCommand() { Id = command.Id }, cancellationToken);
                    }
                }
            }
            else
            {
                // For an invalid command, only the validation result is reported.
                await this._commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
