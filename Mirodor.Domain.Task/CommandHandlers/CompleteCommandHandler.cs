/*
 * Completes one task and then reissues any follow-on tasks waiting for repair. For ordinary tasks
 * it frees the cells, raises CompleteSuccessEvent and deletes the record unless its stored state
 * is a WMS-wait or error state. ApplyOut, PalletOut and Bypass tasks take a separate path: they
 * report the output to the stock service and may send an AGV instruction. They also free and empty
 * cells, delete the task and show the result on the destination LED. A manual completion first
 * rewrites the task's JSON Tag and may delete the WCS task. The notification collector is read
 * several times, and any entry in it stops the output steps and the follow-on link update. Last,
 * every task from GetRepairFollowed is deleted, its cells are released, and it is reissued as a
 * new command built from its type name.
 */
using System;
using System.Linq;
using System.Threading;
using AutoMapper;
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Repositories;
using Mirodor.Domain.Task.SharedServices.Proxies;
using Mirodor.Infrastructure.Soap.LED;
using Mirodor.Domain.Task.Enums;
using Mirodor.Domain.Task.Events;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Mirodor.Domain.Task.CommandHandlers
{
    using Newtonsoft.Json.Linq;

    public sealed class CompleteCommandHandler : CommandHandler<CompleteCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IMapper _mapper;
        private readonly ITaskRepository _taskRepository;
        private readonly IWarehouseRepository _warehouseRepository;
        private readonly StockProxy _stockProxy;
        private readonly WcsProxy _wcsProxy;
        private readonly LedService _ledService;
        /// <summary>
        /// Only read here: whether it holds any entry decides whether the output steps and the
        /// follow-on link update run, and its first entry's ErrorMessage becomes the LED error
        /// text.
        /// </summary>
        private readonly INotification _notifications;

        private readonly ILogger<CompleteCommandHandler> _logger;

        public CompleteCommandHandler(ICommandBus commandBus, IMapper mapper, ITaskRepository taskRepository,
            IWarehouseRepository warehouseRepository, WcsProxy wcsProxy, LedService ledService,
            ILogger<CompleteCommandHandler> logger, INotification notifications, StockProxy stockProxy)
        {
            this._commandBus = commandBus;
            this._mapper = mapper;
            this._taskRepository = taskRepository;
            this._warehouseRepository = warehouseRepository;
            this._wcsProxy = wcsProxy;
            this._stockProxy = stockProxy;
            this._ledService = ledService;

            this._notifications = notifications;
            this._logger = logger;
        }

        public override async System.Threading.Tasks.Task Handle(CompleteCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                // 释放原始储位
                var task = await this._taskRepository.GetTask(command.Id);
                // A task in ScanError is skipped unless the completion is manual; a missing or
                // skipped task goes straight to the follow-on pass below.
                if (task != null && (task.ManageStatus != TaskState.ScanError.ToString() || command.ManualFlg == 1))
                {
                    // Output-type tasks are excluded here because their own branch below releases
                    // the cells.
                    if (task.Type != TaskType.ApplyOut && task.Type != TaskType.PalletOut && task.Type != TaskType.Bypass)
                    {
                        var cell = await this._stockProxy.GetCell(task.Barcode);
                        var originalCellId = cell ?? task.Original;

                        await this._warehouseRepository.ReleaseCell(new[]
                        {
                       task.TransitPlace==0? originalCellId : task.TransitPlace,
                       task.Destination
                        });
                    }


                    string requestNo = string.Empty;
                    // Tasks whose Tag equals AvertCommand.Feature skip the WCS delete in the
                    // manual block; for them the non-output branch deletes the WCS task instead.
                    bool bDeleteWcs = task.Tag != AvertCommand.Feature;

                    //2022/5/12 complete增加了ManualFlg，如是1就增加到tag，再传到
                    if (command.ManualFlg == 1)
                    {
                        // An existing tag is merged into; an empty tag, or one equal to the
                        // Feature marker, is replaced by a fresh minimal object.
                        if (!string.IsNullOrEmpty(task.Tag) && task.Tag != AvertCommand.Feature)
                        {
                            try
                            {
                                var tagObj = JObject.Parse(task.Tag);
                                // Keys already present are kept, except Operator, which is always
                                // overwritten with the command's operator.
                                if (tagObj.SelectToken("ManualFlg") == null)
                                {
                                    tagObj.Add("ManualFlg", command.ManualFlg);
                                }
                                if (tagObj.SelectToken("Transaction") == null)
                                {
                                    tagObj.Add("Transaction", task.Type.ToString());
                                }
                                if (tagObj.SelectToken("Operator") == null)
                                {
                                    tagObj.Add("Operator", command.Operator);
                                }
                                else
                                {
                                    tagObj["Operator"] = command.Operator;
                                }
                                if (command.IsCancelAgv == "1")
                                {
                                    // Cancelling the AGV part sets isAgv to "0", which later stops
                                    // the slTarget suffix on the LED text.
                                    tagObj["isAgv"] = "0";
                                }
                                if (command.IsCancelHiwms == "1")
                                {
                                    // 添加取消Hiwms的标识
                                    tagObj.Add("IsCancelHiwms", command.IsCancelHiwms);
                                    // 取消Hiwms的订单时，删除订单信息和备份订单信息
                                    tagObj.Remove("orderInfo");
                                    // Order data is dropped from the tag when the HiWMS side is
                                    // cancelled.
                                    tagObj.Remove("backupOrderInfo");
                                }
                                tagObj["isAgv"]?.ToString();

                                task.Tag = JsonConvert.SerializeObject(tagObj);
                            }
                            catch
                            {
                                // If the tag is not valid JSON, or an Add meets a key that is
                                // already present (JObject.Add throws then), the tag becomes a
                                // minimal object whose type field is named TaskTyle rather than
                                // Transaction.
                                task.Tag = JsonConvert.SerializeObject(new { ManualFlg = command.ManualFlg, TaskTyle = task.Type.ToString(), Operator = command.Operator });
                            }
                        }
                        else
                        {
                            task.Tag = JsonConvert.SerializeObject(new { ManualFlg = command.ManualFlg, TaskTyle = task.Type.ToString(), Operator = command.Operator });
                        }
                        // Non-output tasks get their WCS task deleted here; output tasks do it
                        // later in their own branch, and only while no notification is pending.
                        if (task.Type!=TaskType.ApplyOut && task.Type !=TaskType.PalletOut && bDeleteWcs)
                            {
                               await this._wcsProxy.DeleteWcs(task.Id, "人工完成");
                            }
                    }

                    if (task.Type == TaskType.ApplyOut || task.Type == TaskType.PalletOut ||task.Type ==TaskType.Bypass )
                    {
                        // The output is reported to the stock service with the code "2" before any
                        // local cleanup.
                        await this._stockProxy.SendOutToHiWMS(task.Type.ToString(), task.Barcode, task.RequestNo, "2");

                        if (!this._notifications.Any()) //设备下架发只空标签在输送线就不走下面的过程
                        {
                            //发送给AGV输送自动上架的指令
                            if (task.Destination == 29101 || task.Destination == 22017)
                            {
                                // The AGV instruction is sent only for destinations 29101 and
                                // 22017, and only while no notification is pending.
                                await this._stockProxy.SendAGV(task.Barcode,task.Tag,task.Destination);
                            }
                        }

                        // Checked again after the AGV step, so any entry present by now skips the
                        // WCS delete, the cell cleanup and the task deletion.
                        if (!this._notifications.Any()) //设备下架发只空标签在输送线就不走下面的过程
                        {

                            //判定是否须立即执行完成、删除WCS任务
                            if (command.ManualFlg == 1)
                            {
                                await _wcsProxy.DeleteWcs(task.Id, "人工完成");
                            }

                            //删除任务

                            // 释放原始储位
                            var cell = await this._stockProxy.GetCell(task.Barcode);
                            var originalCellId = cell ?? task.Original;

                            await this._warehouseRepository.ReleaseCell(new[]
                            {
                                task.TransitPlace==0? originalCellId : task.TransitPlace,
                                task.Destination
                            });
                            // The cell released as source is also marked Empty: the transit place
                            // if set, otherwise the looked-up or Original cell.
                            if (task.TransitPlace == 0)
                            {
                                await this._warehouseRepository.UpdateCell(originalCellId, "Empty");
                            }
                            else
                            {
                                await this._warehouseRepository.UpdateCell(task.TransitPlace, "Empty");
                            }

                            await this._taskRepository.DeleteTask(command.Id);


                            // AutoOut runs after the record is deleted and uses the task values
                            // held in memory.
                            await this._stockProxy.AutoOut(task.Type.ToString(), task.Barcode, task.Original,
     task.Destination, task.Operator, task.Tag, task.Timestamp);
                        }

                        var slTarget = string.Empty;
                        var isSlTarget = string.Empty;
                        // A JSON tag with isAgv "1" and a non-empty slTarget adds a suffix:
                        // {"isAgv":"1","slTarget":"A3"} turns the LED line into barcode + "出库-A3".
                        if (task.Tag?.StartsWith("{") == true)
                        {
                            var tagObj = JObject.Parse(task.Tag);
                            var isAgv = tagObj.SelectToken("isAgv");
                            var slTargetObj = tagObj.SelectToken("slTarget");
                            if (isAgv != null && slTargetObj != null
                                    && tagObj["isAgv"].ToString() == "1"
                                    && !string.IsNullOrEmpty(tagObj["slTarget"].ToString()))
                            {
                                isSlTarget = $@"-{tagObj["slTarget"]}";
                            }
                        }

                        var mesg1 = task.Barcode + "出库" + isSlTarget;
                        var mesg2 = "请搬运";

                        if (task.Tag?.StartsWith("{") == true)
                        {
                            var tagObj = JObject.Parse(task.Tag);
                            var isAgvObj = tagObj.SelectToken("isAgv");
                            
                        }

                        // A pending notification replaces both LED lines with an error; the second
                        // line is empty when the first entry has no ErrorMessage.
                        if (this._notifications.Any())
                        {
                            // 通知错误
                            mesg1 = task.Barcode + "出库错误";
                            mesg2 = this._notifications.FirstOrDefault().ErrorMessage ?? "";
                        }


                        await this._ledService.Invoke( 
                            task.Destination.ToString(), 
                            mesg1, 
                            mesg2
                            );

                    }
                    else
                    {
                        // 触发事件
                        var successEvent = this._mapper.Map<CompleteSuccessEvent>(task);
                        successEvent.Id = command.Id;
                        successEvent.Timestamp = DateTime.Now;
                        // The event's Tag carries the request number, not the task's JSON tag.
                        successEvent.Tag = task.RequestNo; 
                        await this._commandBus.Trigger(successEvent, cancellationToken);

                        //判定是否须立即执行完成、删除WCS任务
                        if (!bDeleteWcs)
                        {
                            // Only Feature-tagged tasks reach this delete, since bDeleteWcs is
                            // false just for them.
                            await _wcsProxy.DeleteWcs(task.Id, "人工完成");
                        }

                        //删除任务
                        try
                        {


                            // The task is read again, so the deletion check uses the stored state
                            // rather than the copy in memory; any exception in this block is
                            // swallowed.
                            task = await _taskRepository.GetTask(command.Id);
                            if (task != null)
                            {
                                // Tasks waiting for a WMS result or in one of the listed error
                                // states are kept in the store.
                                if (task.ManageStatus != TaskState.WaiteWmsResult.ToString() &&
                               task.ManageStatus != TaskState.UploadError.ToString() &&
                               task.ManageStatus != TaskState.WmsResultFail.ToString() &&
                               task.ManageStatus != TaskState.ScanError.ToString() &&
                               task.ManageStatus != TaskState.AgvFail.ToString())
                                {
                                    await this._taskRepository.DeleteTask(command.Id);
                                }
                            }

                            
                        }
                        catch { }
                    }
                }

      
                //处理那些需要补发的后续任务
                try
                {
                    // This pass runs after every valid command, even when the task was missing or
                    // skipped above.
                    var tasks = await this._taskRepository.GetRepairFollowed();
                    foreach(var tsk in tasks)
                    {
                        _logger.LogInformation($@"找到需要补发后续任务({tsk.Id})");
                        // The old record is deleted and its cells released before the reissue, so
                        // the new command can reserve cells again.
                        await this._taskRepository.DeleteTask(tsk.Id);

                        var cell = await this._stockProxy.GetCell(tsk.Barcode);
                        var originalCellId = cell ?? tsk.Original;

                        await this._warehouseRepository.ReleaseCell(new[]
                        {
                           tsk.TransitPlace==0? originalCellId : tsk.TransitPlace,
                           tsk.Destination
                        });
                        // 补发后需要重置前置任务的
                        tsk.Previous = null;
                        {
                            tsk.Warehouse = (await this._warehouseRepository.GetCellById(tsk.Original))==null? 0 : (await this._warehouseRepository.GetCellById(tsk.Original)).Warehouse;
                        }

                        if (tsk.Tag?.Contains("isAgv") != true)
                        {
                            // Tags without an isAgv key are cleared; tags that have one are
                            // carried over to the new command.
                            tsk.Tag = "";
                        }
                            
                        // The command type is found by name: a task of type X becomes
                        // Mirodor.Domain.Task.Commands.XCommand, filled by mapping from
                        // Models.Task.
                        var newcommand = this._mapper.Map(tsk, typeof(Models.Task), Type.GetType($"Mirodor.Domain.Task.Commands.{tsk.Type}Command")) as ICommand;
                        await this._commandBus.Execute(newcommand, cancellationToken);

                        if (!this._notifications.Any())
                        {
                            _logger.LogInformation($@"需要补发后续任务({tsk.Id})生成新的后续任务({Convert.ToInt32(newcommand.GetType().GetProperty("Id").GetValue(newcommand))})");
                            // The old task id is linked to the new command's Id, read by
                            // reflection, only when no notification is pending.
                            await this._taskRepository.UpdatePrevious(tsk.Id, Convert.ToInt32(newcommand.GetType().GetProperty("Id").GetValue(newcommand)));
                        }
                    }
                }
                catch(Exception ex) { _logger.LogInformation(@"需要补发后续任务处理异常，原因："+ex.StackTrace); }
            }
            else
            {
                await this._commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
