/*
 * Turns a pallet-out request into a stored task of type PalletOut. It follows the same check chain
 * as the outfeed handler: barcode format, no running task, stock cell, enabled cell and resolved
 * destination. It then adds a final check that the chosen station allows outfeed and accepts the
 * pallet type and spec. After the executing event, and only while the notification collection is
 * empty, it locks the cell and sends an avert command unless the request is manual. It then saves
 * the task and triggers the success event, and for manual requests it executes a CompleteCommand.
 */
using AutoMapper;
using MediatR;
using Mirodor.Domain.Seedwork;
using Mirodor.Domain.Task.Models;
using Mirodor.Domain.Task.Repositories;
using Mirodor.Infrastructure.Configuration;
using Mirodor.Infrastructure.Soap;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Events;
using Mirodor.Domain.Task.Enums;
using Mirodor.Domain.Task.SharedServices.Proxies;

namespace Mirodor.Domain.Task.CommandHandlers
{
    using Task = System.Threading.Tasks.Task;
    public sealed class PalletOutCommandHandler : CommandHandler<PalletOutCommand>
    {
        private readonly ICommandBus _commandBus;
        /// <summary>
        /// Read with Any() after the executing event, after the avert command and before manual
        /// completion; anything present at those points stops the rest.
        /// </summary>
        private readonly INotification _notifications;
        private readonly IMapper _mapper;
        private readonly ITaskRepository _taskRepository;
        private readonly IWarehouseRepository _warehouseRepository;
        private readonly BarcodeInterpreter _barcodeInterpreter;
        private readonly BarcodeValidator _barcodeValidator;
        private readonly StockProxy _stockProxy;

        /// <summary>
        /// 构造函数，为属性赋值，通过依赖注入获取各类服务（仓储，代理等）的实例
        /// </summary>
        public PalletOutCommandHandler(ICommandBus commandBus,
            INotification notifications,
            IMapper mapper,
            ITaskRepository taskRepository,
            IWarehouseRepository warehouseRepository,
            BarcodeInterpreter barcodeInterpreter,
            BarcodeValidator barcodeValidator,
            StockProxy stockProxy)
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

        /// <summary>
        /// 托盘出库处理
        /// </summary>
        public override async Task Handle(PalletOutCommand command, CancellationToken cancellationToken)
        {
            // Destination can take several forms. An int below 1000 is an area (12). An int above
            // 1000 is a device code passed as text, so 2001 becomes "2001". A long is an area.
            // "name:" and "device:" strings are looked up with the prefix cut off. Any other
            // string is read as an area number, so "12" gives area 12. A Station is used as is. A
            // destination that is none of these or is not found is refused.
            // The pallet type returned by the barcode interpreter is kept for the destination
            // check further down.
            if (command.ValidationResult.IsValid)
            {
                // 检查输入数据的有效性
                if (!await _barcodeValidator.Validate(command.Barcode))
                {
                    // Format checking is left to the barcode validator; a failure is reported
                    // against the Barcode field, with the barcode as the value.
                    await _commandBus.Notify("Barcode","条码格式不正确", command.Barcode, cancellationToken: cancellationToken);
                    return;
                }

                //检查是否在执行任务中
                if (await _taskRepository.HasTask(command.Barcode))
                {
                    // A pallet that already has a task is refused before its barcode is
                    // interpreted or its stock looked up.
                    await _commandBus.Notify("Barcode", "托盘正在执行任务", command.Barcode, cancellationToken: cancellationToken);
                    return;
                }

                // 解析条码，获取托盘类型，见：Mirodor.Infrastructure.Configuration.BarcodeInterpreter
                string pallet = await _barcodeInterpreter.Interpret(command.Barcode);

                // 获取Cell的ID
                int? sourceId = await _stockProxy.GetCell(command.Barcode);
                // A null cell id from the stock proxy means there is no stock record for the
                // barcode.
                if (sourceId == null)
                {
                    await _commandBus.Notify("Barcode", "库存不存在", command.Barcode, cancellationToken: cancellationToken);
                    return;
                }
                
                // 根据Cell的ID获取Cell对象
                Cell original = await _warehouseRepository.GetCellById(sourceId.Value);
                // 检查Cell的状态是否为正常，若不是则提示出错
                if (original.State != CellState.Enabled)
                {
                    // Cells in any state other than Enabled are refused.
                    await _commandBus.Notify("Barcode", "库存位置不合法", command.Barcode, cancellationToken: cancellationToken);
                    return;
                }
                // 出库站查询
                Station destinationCache = command.Destination switch
                {
                    // 下发的目标地址是int或者long型时，按照Area或设备进行查找
                    int id when id < 1000 => await _warehouseRepository.GetCacheByArea(id),
                    int id when id > 1000 => await _warehouseRepository.GetStationByDevice(id.ToString(), command.Warehouse),
                    long id => await _warehouseRepository.GetCacheByArea((int)id),
                    // 下发的目标目录是带有冒号的字符串，根据冒号前面的字符内容进行分支处理，多种查找策略
                    string station when station.StartsWith("name:") => await _warehouseRepository.GetStationByName(station[5..], command.Warehouse),
                    string station when station.StartsWith("device:") => await _warehouseRepository.GetStationByDevice(station[7..], command.Warehouse),
                    string station when int.TryParse(station, out var area) => await _warehouseRepository.GetCacheByArea(area),
                    // 下发的目标地址本身就是站台时直接返回
                    Station station => station,
                    _ => null
                };
                // The int bounds here are 1000, not the outfeed handler's 100000. The "name:" and
                // "device:" lookups use command.Warehouse, while the area lookups do not. There is
                // no "cache:" prefix: a string such as "cache:C01" fails int.TryParse, reaches the
                // default arm and is refused here as null.
                if (destinationCache == null)
                {
                    await _commandBus.Notify("Destination", "目标位置不正确", command.Destination, cancellationToken: cancellationToken);
                    return;
                }

                // 匹配缓存
                Station? destination = destinationCache;

                // 对于传输站，通过源Cell与目标传输站进行匹配是否存在配置规则中
                if (destinationCache.Group == "Trans")
                {
                    int targetArea = destinationCache.Area;
                    // For a Trans station the area stands in for the target. The out station that
                    // the rules give for the source cell in that area replaces destination.
                    destination = await _warehouseRepository.GetOutStationByCell(original.Id, targetArea);

                    // Here the three-character pallet check runs only when the rule lookup found
                    // nothing, and it only chooses which message is posted. In the outfeed handler
                    // it runs first for every Trans destination.
                    if (destination == null)
                    {
                        // 下发的站台不支持该托盘类型
                        if (!destinationCache.Pallet.Contains(command.Barcode[..3]))
                        {
                            // The first three barcode characters must appear in the requested
                            // station's Pallet value.
                            await _commandBus.Notify("Destination", "托盘类型与出库站台不匹配，请检查出库站台", command.Destination, cancellationToken: cancellationToken);
                            return;
                        }

                        // 若规则下发目标地址最后一个终点不是当前下发的目标点则提示出错
                        if (await _warehouseRepository.GetOutStationByCellIgnorePath(original.Id, targetArea) == null)
                            await _commandBus.Notify("Destination", "未找到出库站台", command.Destination, cancellationToken: cancellationToken);
                        else
                            await _commandBus.Notify("Destination", "设备故障导致无法出库", command.Destination, cancellationToken: cancellationToken);
                        // Both message paths end here. If a lookup ignoring path rules finds a
                        // station, one exists but is blocked, and this is posted as a device
                        // fault. If it finds none, the not-found message is posted.
                        return;
                    }
                }

                // 站台不允许出库、站台不支持该托盘类型，
                // 或站台规格与托盘所在货位的规格不匹配时，就提示错误
                if (!destination.AllowOut || destination.Pallet?.Contains(pallet) == false
                        || destination.Spec?.Adaptive(await _stockProxy.GetSpec(command.Barcode) ?? original.Spec) == false)
                {
                    // The condition above receives a non-null destination from either branch, and
                    // a station with AllowOut false is refused. A station whose Pallet or Spec is
                    // null passes that part, because a null ?. result is not equal to false. The
                    // spec compared is the one the stock proxy gives for the barcode, or the
                    // cell's own Spec when that is null.
                    await _commandBus.Notify("Destination", "目标位置不正确", command.Destination, cancellationToken: cancellationToken);
                    return;
                }

                // 设置任务创建时间
                command.Timestamp ??= DateTime.Now;

                // 预出库消息
                PalletOutExecutingEvent executingEvent = _mapper.Map<PalletOutExecutingEvent>(command);
                // Timestamp is filled first so the events, avert command and task share it;
                // Original and Destination are set by hand after mapping.
                executingEvent.Original = original; //来源立体库位
                executingEvent.Destination = destination; //目的站台

                //触发预出库消息
                await _commandBus.Trigger(executingEvent, cancellationToken);

                // 有错误产生时则不进入下面的逻辑，否则继续执行下面的逻辑
                if (!_notifications.Any())
                {
                    // 锁定上面从条码（托盘ID）获取的Cell
                    await _warehouseRepository.LockCell(original.Id);

                    // 如果不是手动下发单据，则提前下发避让单
                    if (!command.Manual)
                    {
                        // 构造避让下发参数
                        AvertCommand avert = new AvertCommand()
                        {
                            Cell = original,
                            Behavior = AvertCommand.Leaving,
                            Priority = command.Priority,
                            Previous = command.Previous,
                            Timestamp = command.Timestamp
                        };
                        // 避让下发
                        await _commandBus.Execute(avert, cancellationToken);
                        // 有错误产生时则不进入下面的逻辑，否则继续执行下面的逻辑
                        if (_notifications.Any())
                            return;

                        // 避让ID返回不为空时，将避让ID赋值给上级ID
                        if (avert.Id != null)
                            command.Previous = avert.Id;
                    }

                    // 创建出库任务
                    var task = _mapper.Map<Models.Task>(command);
                    // Unlike the outfeed handler, the type is PalletOut whatever the barcode
                    // holds.
                    task.Type = TaskType.PalletOut;
                    task.Original = original.Id;
                    task.Destination = destination.Id;
                    //保存任务
                    int id = await _taskRepository.CreateTask(task);
                    // The saved task id is returned under "Id".
                    Output("Id", id);
                    // 出库消息
                    PalletOutSuccessEvent successEvent = _mapper.Map<PalletOutSuccessEvent>(command);
                    successEvent.Original = original;
                    successEvent.Destination = destination;
                    // 触发出库消息
                    await _commandBus.Trigger(successEvent, cancellationToken);

                    // 手动下发单据时直接执行完成命令
                    if (command.Manual && !_notifications.Any())
                    {
                        // Manual orders skip the avert command and are completed straight away
                        // when the success event left no notification.
                        await _commandBus.Execute(new CompleteCommand() { Id = command.Id }, cancellationToken);
                    }
                }
            }
            else
            {
                // 添加错误
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
