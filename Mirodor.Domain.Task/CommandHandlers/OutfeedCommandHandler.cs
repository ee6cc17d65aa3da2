/*
 * Turns an outfeed request for one pallet barcode into a stored task. Handle runs a chain of
 * checks, and each failing check posts a notification through the command bus and returns. The
 * checks are the barcode format, no running task for the barcode, a stock cell found through the
 * stock proxy, that cell being enabled, and a destination resolved from the command. It then
 * stamps the time and triggers an executing event. Only if the notification collection is still
 * empty does it lock the cell, send an avert command unless the request is manual, save the task
 * and trigger a success event. Manual requests are then completed at once by a CompleteCommand.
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
    public sealed class OutfeedCommandHandler : CommandHandler<OutfeedCommand>
    {
        private readonly ICommandBus _commandBus;
        /// <summary>
        /// Notification collection read with Any() after the executing event, after the avert
        /// command and before the manual completion; anything in it at those points stops the
        /// remaining steps.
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
        public OutfeedCommandHandler(ICommandBus commandBus,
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
        /// 出库处理 调用栈（1）申请出库（2）普通出库
        /// 普通出库（2）从这里开始
        /// </summary>
        public override async Task Handle(OutfeedCommand command, CancellationToken cancellationToken)
        {
            // An invalid command skips every check below and only reports its validation result in
            // the else branch.
            if (command.ValidationResult.IsValid)
            {
                // 检查输入数据的有效性
                if (!await _barcodeValidator.Validate(command.Barcode))
                {
                    await _commandBus.Notify("Barcode","条码格式不正确", command.Barcode, cancellationToken: cancellationToken);
                    return;
                }

                //检查是否在执行任务中
                if (await _taskRepository.HasTask(command.Barcode))
                {
                    // A barcode that already has a task is refused, so a second outfeed is not
                    // created here for a pallet that is still busy.
                    await _commandBus.Notify("Barcode", "托盘正在执行任务", command.Barcode, cancellationToken: cancellationToken);
                    return;
                }

                // 解析条码
                await _barcodeInterpreter.Interpret(command.Barcode);

                // 获取Cell的ID
                int? sourceId = await _stockProxy.GetCell(command.Barcode);
                // A null cell id from the stock proxy means the barcode has no stock record, and
                // the handler stops before using the warehouse repository.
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
                    // Only a cell in the Enabled state can be emptied; any other state is refused,
                    // with the barcode reported as the value.
                    await _commandBus.Notify("Barcode", "库存位置不合法", command.Barcode, cancellationToken: cancellationToken);
                    return;
                }
                // 出库站查询
                Station destinationCache = command.Destination switch
                {
                    // 下发的目标地址是int或者long型时，按照Area或站台ID进行查找
                    int id when id > 100000 => await _warehouseRepository.GetCacheByArea(id),
                    int id when id < 100000 => await _warehouseRepository.GetStationById(id),
                    long id => await _warehouseRepository.GetCacheByArea((int)id),
                    // 下发的目标目录是带有冒号的字符串，根据冒号前面的字符内容进行分支处理，多种查找策略
                    string station when station.StartsWith("name:") => await _warehouseRepository.GetStationByName(station[5..], command.Warehouse),
                    string station when station.StartsWith("device:") => await _warehouseRepository.GetStationByDevice(station[7..], command.Warehouse),
                    string station when station.StartsWith("cache:") => await _warehouseRepository.GetCacheByCode(station[6..]),
                    // 下发的目标地址本身就是站台时直接返回
                    Station station => station,
                    _ => null
                };
                // The switch above picks a lookup from the runtime type and text of Destination.
                // 250000 is an int above 100000 and is looked up as an area, while 305 is looked
                // up as a station id. A long is cast to int and used as an area. "name:Out1"
                // becomes station name "Out1" within command.Warehouse, "device:" strings are
                // looked up by device, "cache:C01" becomes cache code "C01", and a Station object
                // is used directly. Anything else, or a lookup that finds nothing, leaves null and
                // is refused here.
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
                    // 检查托盘类型是否与出库站台托盘类型匹配，若下发目标点托盘类型都无法支持目标地址会提出相关提示
                    if (!destinationCache.Pallet.Contains(command.Barcode[..3]))
                    {
                        // The first three characters of the barcode, "ABC" for "ABC0001", must be
                        // found in the station's Pallet value; this check runs before any rule
                        // lookup.
                        await _commandBus.Notify("Destination", "托盘类型与出库站台不匹配，请检查出库站台", command.Destination, cancellationToken: cancellationToken);
                        return;
                    }

                    // A Trans station stands for an area. The out station that the rules give for
                    // the source cell id in that area replaces destination for the task and both
                    // events.
                    destination = await _warehouseRepository.GetOutStationByCell(original.Id, destinationCache.Area);

                    // 正常情况下此处不应该为空，因为下发的目标点肯定在规则中，不过目标点不支持下发的托盘类型则会在托盘类型检查处进行提示
                    // 若规则下发目标地址最后一个终点不是当前下发的目标点则提示出错
                    if (destination == null)
                    {
                        // The same lookup without path rules decides the message. If it finds
                        // nothing, no outfeed station exists for the cell and area. If it finds a
                        // station, one exists but the path lookup rejected it, and this is posted
                        // as a device fault.
                        if (await _warehouseRepository.GetOutStationByCellIgnorePath(original.Id, destinationCache.Area) == null)
                            await _commandBus.Notify("Destination", "未找到出库站台", command.Destination, cancellationToken: cancellationToken);
                        else
                            await _commandBus.Notify("Destination", "设备故障导致无法出库", command.Destination, cancellationToken: cancellationToken);
                        return;
                    }
                }

                // 设置任务创建时间
                command.Timestamp ??= DateTime.Now;

                // 预出库消息
                OutfeedExecutingEvent executingEvent = _mapper.Map<OutfeedExecutingEvent>(command);
                // Timestamp was filled just above, before any mapping, so the executing event,
                // avert command, task and success event all carry the same time. Original and
                // Destination are set by hand after mapping, as full Cell and Station objects.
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
                    // By this point the cell is locked. For non-manual requests command.Previous
                    // may already hold the avert id, and it is set before the command is mapped to
                    // the task. Type comes from the third barcode character: "ABG001" gives
                    // Outfeed, "ABP001" gives ApplyOut.
                    if (task.Barcode.Substring(2, 1) == "G")
                        task.Type = TaskType.Outfeed;
                    else
                        task.Type = TaskType.ApplyOut;
                    task.Original = original.Id;
                    // destination is the rule-resolved station for Trans groups and the looked-up
                    // station otherwise; it cannot be null here because both cases returned on
                    // null.
                    task.Destination = destination.Id;
                    //保存任务
                    int id = await _taskRepository.CreateTask(task);
                    // The new task id is handed back through the handler's output under the key
                    // "Id".
                    Output("Id", id);
                    // 出库消息
                    OutfeedSuccessEvent successEvent = _mapper.Map<OutfeedSuccessEvent>(command);
                    successEvent.Original = original;
                    successEvent.Destination = destination;
                    // 触发出库消息
                    await _commandBus.Trigger(successEvent, cancellationToken);

                    // 手动下发单据时直接执行完成命令
                    if (command.Manual && !_notifications.Any())
                    {
                        // Manual requests skip the avert step and are completed straight away, but
                        // only if the success event left no notification.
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
