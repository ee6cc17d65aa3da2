/*
 * Polls the WCS through the command bus and sends each pending record to one aggregate grain. Each
 * Access method runs a scan command and then handles each record in turn. It maps the record to a
 * grain command and writes start and end log lines tagged with that command's hash code and the
 * elapsed time; an exception for one record is written to the debug log. Failed inputs are logged,
 * recorded and then replayed through their fallback chain. Failed outputs set the state of the
 * linked task, and station failures are only logged.
 */
using AutoMapper;
using Mirodor.Application.Command.Interfaces;
using Mirodor.Domain;
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Wcs.Commands;
using Mirodor.Domain.Wcs.Models;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using ViewModels = Mirodor.Application.Command.ViewModels;

namespace Mirodor.Application.Command.Implements
{
    public class WcsService : IWcsService
    {
        private readonly ILogger<WcsService> _logger;
        private readonly ICommandBus _bus;
        private readonly INotification _notifications;
        private readonly IMapper _mapper;

        private readonly IClusterClient _cluster;
        public WcsService(ILogger<WcsService> logger, ICommandBus bus, INotification notifications, IMapper mapper, IClusterClient cluster)
        {
            _logger = logger;  
            _bus = bus;
            _notifications = notifications;
            _mapper = mapper;
            _cluster = cluster;
        }
        public async Task AccessInputs() 
        {

            var command = new ScanInputsCommand();
            await _bus.Execute(command); 

            // Skips the stopwatch and the grain lookup when the scan found no inputs.
            if (command.Inputs.Any())
            {
                var watch = new Stopwatch();
                  
                // Every record goes to the one IAggregateGrain keyed by Guid.Empty, so all calls
                // share a single grain identity.
                var grain =_cluster.GetGrain<IAggregateGrain>(Guid.Empty);
                foreach (var item in command.Inputs)
                {
                    // A Remark that is empty or "0" leaves Parameters as scanned. Any other Remark
                    // replaces it before mapping, so the accept command carries it: Remark "E5"
                    // gives Parameters "errorMessage:E5".
                    if (string.IsNullOrEmpty(item.Remark) || item.Remark == "0")
                    {
                    }
                    else
                    {
                        item.Parameters = "errorMessage:" + item.Remark;
                    }
                    var accept = _mapper.Map<AcceptInputCommand>(item);
                    // The hash only tags this record's log lines, so its start, interruption and
                    // end lines can be matched.
                    var hash = accept.GetHashCode();
                    _logger.LogInformation("过程[{Hash}]开始：WCS申请：ID[{Id}]，类型[{Function}]，设备[{Device}]，条码[{Barcode}]，参数[{Parameters}]", hash, item.Id, item.Function, item.Device, item.Barcode, item.Parameters);

                    // One Stopwatch serves all items: it is started here and zeroed by Reset after
                    // the end line or the exception.
                    watch.Start();

                    try
                    {
                        // fallback is the command's Fallback after the handler ran; failure is the
                        // first notification, or null when none was raised.
                        var (fallback, failure) = await grain.AcceptInput(accept); // 启动子过程：处理指令,via Grain 
                        var errorMessage = failure?.ErrorMessage;
                        // The log command is mapped from the scanned record, not from the accept
                        // command.
                        var log = _mapper.Map<LogInputCommand>(item); // 启动子过程：记录日志 
                        if (errorMessage is null)
                        {
                            // On success the fallback is not run; only its Para02 is copied into
                            // the log record.
                            if(fallback != null)
                            {
                                log.Para02 = fallback.Para02;
                            }    
                            await _bus.Execute(log);
                            // Empties this service's notification list before the next record is
                            // handled.
                            _notifications.Clear(); // Clear Notifications
                        }
                        else
                        {
                            _logger.LogWarning("过程[{Hash}]中断：{Failure}", hash, failure);
                            // The failure message goes into the log record, so the stored log
                            // shows why processing stopped.
                            log.ErrorMessage = errorMessage;
                            await _bus.Execute(log);
                            _notifications.Clear(); // Clear Notifications
                                                    // Run While Fallback is not null

                            while (fallback is not null)
                            {
                                // Each fallback is sent back to the grain and replaced by the
                                // fallback it returns, until one comes back null; failures raised
                                // inside this chain are neither logged nor recorded.
                                _logger.LogInformation("过程[{Hash}]中断：降级：{Function}", hash, fallback.Function);
                                (fallback, failure) = await grain.AcceptInput(fallback);
                            }
                        }
                         // The elapsed time covers the grain call, the log command and any
                         // fallback chain.
                         _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, watch.ElapsedMilliseconds);
                        watch.Reset();
                    }
                    catch (Exception ex)
                    {
                        // An exception from the grain or the bus ends only this record and is
                        // logged at Debug level. The loop moves on, and the stopwatch is zeroed
                        // for the next record.
                        _logger.LogDebug("过程[{Hash}]异常：原因:{0}", hash, ex.Message);
                        watch.Reset();
                    }
                }

            }
        }
 
        /// <summary>
        /// Follows the same per-record pattern as AccessInputs for UnsyncedOutputs. A failure is
        /// not retried; it is written onto the state of the linked task instead.
        /// </summary>
        public async Task AccessOutputs() 
        {
            var command = new ScanOutputsCommand();
            await _bus.Execute(command); 
            if (command.UnsyncedOutputs.Any())
            {
                var watch = new Stopwatch(); 
                var grain =_cluster.GetGrain<IAggregateGrain>(Guid.Empty);
                foreach (var item in command.UnsyncedOutputs)
                {
                    var sync = _mapper.Map<SyncOutputCommand>(item);
                    var hash = sync.GetHashCode();
                    _logger.LogInformation("过程[{Hash}]开始：WCS同步：ID[{Id}]，条码[{Barcode}]，状态[{PreState}->{State}]，, Manage任务[{Task}]", hash, item.Id, item.Barcode, item.PreState, item.State, item.Task);

                    watch.Start();

                    try
                    {
                        var result = await grain.SyncOutput(sync); // 通知：反馈到 Manage 任务 via Grain  
                        // A non-null result is the first notification raised while syncing.
                        if (result is not null)
                        {
                            _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
                            // Equals(object, object) compares the boxed AttemptedValue with each
                            // string. For example, "AgvFail" sets the task state to "AgvFail",
                            // while any other property or value, such as PropertyName "Barcode",
                            // sets "Fail".
                            if (result.PropertyName == "TaskState" && (Equals(result.AttemptedValue, "AgvFail") || Equals(result.AttemptedValue, "WmsResultFail")))
                            {
                                var errorCommand = new Domain.Task.Commands.SetTaskStateCommand();
                                errorCommand.Id = item.Task;
                                // AttemptedValue is non-null here because it matched a string
                                // literal.
                                errorCommand.State = result.AttemptedValue!.ToString();
                                errorCommand.Message = result.ErrorMessage;
                                errorCommand.Type = "TaskWcs";
                                await grain.SetTaskState(errorCommand);
                            }
                            else
                            {
                                var errorCommand = new Domain.Task.Commands.SetTaskStateCommand();
                                errorCommand.Id = item.Task;
                                errorCommand.State = "Fail";
                                errorCommand.Message = result.ErrorMessage;
                                errorCommand.Type = "TaskWcs";
                                await grain.SetTaskState(errorCommand);
                            }
                        }

                        _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, watch.ElapsedMilliseconds);
                        watch.Reset();
                    }
                    catch (Exception e)
                    {
                        _logger.LogDebug("过程[{Hash}]异常：原因:{0}", hash, e.Message);
                        watch.Reset();
                    }
                }

            }
        }
        /// <summary>
        /// Syncs each unsynced station through the grain; failures are only logged as warnings,
        /// with no task update.
        /// </summary>
        public async Task AccessStation()
        {
            var command = new ScanStationCommand();
            await _bus.Execute(command);

            if (command.UnsyncedStationModels.Any())
            {
                var watch = new Stopwatch();
                var grain = _cluster.GetGrain<IAggregateGrain>(Guid.Empty);
                foreach (var item in command.UnsyncedStationModels)
                {
                    var sync = _mapper.Map<SyncStationCommand>(item);
                    var hash = sync.GetHashCode();
                    _logger.LogInformation($"过程[{hash}]开始：WCS Station同步：站台[{item.Device}],IsFull[{item.Isfull}]");

                    watch.Start();

                    try
                    {
                        var result = await grain.SyncStation(sync); // 通知：反馈到 Manage 任务 via Grain  
                        if (result is not null)
                        {
                            _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
                        }

                        _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, watch.ElapsedMilliseconds);
                        watch.Reset();
                    }
                    catch (Exception e)
                    {
                        _logger.LogDebug("过程[{Hash}]异常：原因:{0}", hash, e.Message);
                        watch.Reset();
                    }
                }

            }
        }
    }
}
