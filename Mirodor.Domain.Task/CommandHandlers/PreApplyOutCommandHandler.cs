/*
 * Turns a manual request for a number of pallets of one material into a single ApplyOutCommand run
 * through the command bus. A request number that already has a task is refused with a
 * notification. So are a missing or non-numeric quantity, an unknown target code and an unknown
 * material. The target code is resolved to a station whose area becomes the apply-out destination.
 * The material category chooses the transaction name, and the material id is repeated once per
 * pallet. The barcode the apply-out run leaves on its command is copied back to this command.
 */
using AutoMapper;
using MediatR;
using Mirodor.Domain.Seedwork;
using Mirodor.Domain.Task.Models;
using Mirodor.Domain.Task.Repositories;
using Mirodor.Domain.Task.SharedServices.Proxies;
using System.Threading;
using System.Threading.Tasks;
using Mirodor.Domain.Task.Commands;
using System.Collections.Generic;
using Newtonsoft.Json;
using System;

namespace Mirodor.Domain.Task.CommandHandlers
{
    using Task = System.Threading.Tasks.Task;
    /// <summary>
    /// 手动下发申请出库单处理
    /// 申请出库（1）从这里开始
    /// </summary>
    public sealed class PreApplyOutCommandHandler : CommandHandler<PreApplyOutCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly INotification _notifications;
        private readonly IMapper _mapper;
        private readonly MaterialProxy _materialProxy;
        private readonly ITaskRepository _taskRepository;
        private readonly IWarehouseRepository _warehouseRepository;

        /// <summary>
        /// 构造函数，为属性赋值，通过依赖注入获取各类服务（仓储，代理等）的实例
        /// </summary>
        public PreApplyOutCommandHandler(ICommandBus commandBus,
            INotification notifications,
            IMapper mapper,
            MaterialProxy materialProxy,
            IWarehouseRepository warehouseRepository,
            ITaskRepository taskRepository)
        {
            _commandBus = commandBus;
            _notifications = notifications;
            _mapper = mapper;
            _materialProxy = materialProxy;
            _taskRepository = taskRepository;
            _warehouseRepository = warehouseRepository;
        }

        /// <summary>
        /// 大致过程为：
        /// 1. 根据传过来的点位代码和物料代码获取物料信息
        /// 2. 如果物料是相关的类型，则任务类型为申请出库（WMS系统上看到的单据类型为WMS申请出库）
        /// 3. 若是立体库物料，则任务类型为托盘出库(WMS系统上看到的单据类型为手动出库)
        /// </summary>
        public override async Task Handle(PreApplyOutCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                //如果根据领料单编号Requestno检查到已经存在出库任务，则直接提示，不往后面走流程
                if (await _taskRepository.HasTaskByRequestno(command.RequestNo))
                {
                    // A request number that already has a task stops here, before any command is
                    // built.
                    await _commandBus.Notify("RequestNo", "申请编号" + command.RequestNo + "已经下达任务", command.RequestNo, cancellationToken: cancellationToken);
                    return;
                }
                int qty = 0;
                // A null Qty is refused before any conversion is tried.
                if (command.Qty == null)
                {
                    await _commandBus.Notify("Qty", "托盘数量" + command.Qty + "不能为空", command.Qty, cancellationToken: cancellationToken);
                    return;
                }
                try
                {
                    // Convert.ToInt32 turns "3" or 3 into 3; any exception, such as for "abc", is
                    // reported as not a number. A result of 0 or below passes and leaves the
                    // material list below empty.
                    qty = Convert.ToInt32(command.Qty);
                }
                catch
                {
                    await _commandBus.Notify("Qty", "托盘数量" + command.Qty + "不是数值", command.Qty, cancellationToken: cancellationToken);
                    return;
                }
 
                //构造申请出创建出库单的参数
                ApplyOutCommand applyoutcommand = new ApplyOutCommand();
                applyoutcommand.RequestNo = command.RequestNo;
                // Qty on the apply-out command stays 0; the pallet count travels as the length of
                // Materials instead.
                applyoutcommand.Qty = 0;
                applyoutcommand.enable = true;
                //是否原位退库
                applyoutcommand.IsLocal = "2";

                //作业员
                applyoutcommand.Operator = -4;
                // The tag is JSON: the poster, and what the AGV leg reads at the AGV station. For
                // example, Postuser "op1", Target "L6-2" and RequestNo "AGV002" give
                // {"LgName":"op1","isAgv":"1","slTarget":"L6-2","requestNo":"AGV002"}.
                applyoutcommand.Tag = JsonConvert.SerializeObject(new { LgName = command.Postuser, isAgv = "1", slTarget = command.Target, requestNo = command.RequestNo });

                // 根据Target获得料箱下发的目标地址
                Station destinationCache = await _warehouseRepository.GetCacheByCode(command.Target);
                // Target is looked up as a cache code, and only that station's Area is passed on
                // as the destination.
                if (destinationCache == null)
                {
                    await _commandBus.Notify("Target", "目标地址" + command.Target + "未知，请检查", command.Target, cancellationToken: cancellationToken);
                    return;
                }
                // 设置立体库任务的目标地址
                applyoutcommand.Destination = destinationCache.Area;
                // 设置立体库任务的优先级
                applyoutcommand.Priority = 0;
                //手动就是false
                applyoutcommand.Manual = false;
                //获取物料数量，是托盘的数量，一个托盘对应一个立体库任务
                List<int> lsGoods = new List<int>();

                // 获取物料信息
                Material material = JsonConvert.DeserializeObject<Material>(await _materialProxy.GetMaterial(null, command.Code, false));
                // A null material after deserializing is reported as an unknown material code.
                if (material == null)
                {
                    await _commandBus.Notify("Material", "未找到物料编码(" + command.Code + ")信息，请正确输入", command.Code, cancellationToken: cancellationToken);
                    return;
                }

                // 一个托盘匹配一个物料
                for (int i = 0; i < qty; i++)
                {
                    // Qty 3 with material id 42 gives [42, 42, 42], one entry per pallet.
                    lsGoods.Add(material.Id);
                }
                //若是流转型的原材料进行特殊处理
                if (material.Category == 2 || material.Category == 3)
                {
                    // Categories 2 and 3 use "ApplyOut" and categories 5, 6 and 9 use "PalletOut";
                    // any other category leaves Transaction unset.
                    applyoutcommand.Transaction = "ApplyOut";
                }

                //若是立体库的原材料进行特殊处理
                if (material.Category == 5 || material.Category == 6 || material.Category == 9)
                {
                    applyoutcommand.Transaction = "PalletOut";
                }

                // 更新把物料ID和批次设置到立体库任务中
                applyoutcommand.Materials = lsGoods;
                // Batch is passed through unchanged.
                applyoutcommand.Batch = command.Batch;

                // 执行申请出库命令
                await _commandBus.Execute(applyoutcommand, cancellationToken);
                // 申请出库命令执行后会给申请出库单设置条码，这里拿出来设置到手动下发申请出库的接口返回值
                command.Barcode = applyoutcommand.Barcode;
            }
            else
            {
                // When the command is invalid, only its validation result is reported.
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }

            return;
        }
    }
}
