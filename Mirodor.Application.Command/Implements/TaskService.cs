/*
 * Turns task and storage-cell requests into domain commands and runs each one, returning the
 * resulting id, states or message together with a Failure that is null on success. Most methods
 * map or build a command and send it to an IAggregateGrain addressed by Guid.Empty, so every such
 * call reaches the same grain identity. Disable, Enable, ReuploadHiWMS and Emergency instead go
 * through ICommandBus and read their outcome afterwards from the command object and the shared
 * notification list. Each dispatch sits in the same logging frame: a start entry, a warning when a
 * failure comes back (except in AgvApplyOut), and an end entry with elapsed milliseconds, all
 * tagged with the command's hash code. Complete adds one follow-up call that records an AGV
 * failure state on the task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Mirodor.Application.Command.Interfaces;
using Mirodor.Application.Command.ViewModels;
using Mirodor.Domain;
using Mirodor.Domain.Task.Commands;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Orleans;
using Task = System.Threading.Tasks.Task;

namespace Mirodor.Application.Command.Implements
{
    /// <summary>
    /// Keeps no state between calls besides the injected collaborators, which are assigned once in
    /// the constructor and only read afterwards.
    /// </summary>
    public class TaskService : ITaskService
    {
        private readonly ILogger<TaskService> _logger;
        /// <summary>
        /// Used only by the bus-routed methods, which read result values such as States or Message
        /// off the command after the await returns, so what the handler writes onto that object is
        /// the result channel.
        /// </summary>
        private readonly ICommandBus _bus;
        /// <summary>
        /// After a bus call the first entry, if any, is cast to Failure and returned as the error.
        /// Later entries are not looked at, and an entry that is not a Failure would make the
        /// explicit cast throw.
        /// </summary>
        private readonly INotification _notifications;
        /// <summary>
        /// Maps the ViewModels.Task input onto the specific command type, and the view-model Batch
        /// onto the domain Batch in AgvApplyOut. The mapping configuration decides which task
        /// fields reach the command.
        /// </summary>
        private readonly IMapper _mapper;
        /// <summary>
        /// Supplies the IAggregateGrain reference. Each method fetches it again with Guid.Empty as
        /// the key, which yields the same grain identity every time.
        /// </summary>
        private readonly IClusterClient _cluster;

        public TaskService(ILogger<TaskService> logger, ICommandBus bus, INotification notifications, IMapper mapper,
            IClusterClient cluster)
        {
            _logger = logger;
            _bus = bus;
            _notifications = notifications;
            _mapper = mapper;
            _cluster = cluster;
        }

        /// <summary>
        /// Maps the task to an InfeedCommand and sends it to the aggregate grain, returning the
        /// grain's (Id, Failure) pair unchanged. What Id holds when Failure is non-null is left to
        /// the grain.
        /// </summary>
        public async Task<(int Id, Failure Failure)> Infeed(ViewModels.Task task)
        {
            var stopwatch = new Stopwatch();
            var command = _mapper.Map<InfeedCommand>(task);
            // The hash code is only a tag that ties together the start, warning and end entries of
            // one call. Hash codes are not guaranteed unique, so two calls may share a tag.
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：创建上架任务：条码[{Barcode}]，起点[{Original}]，终点[{Destination}]，标签[{Tag}]。", hash,
                task.Barcode, task.Original, task.Destination, task.Tag);
            // Timing starts after mapping and the start entry, so the reported milliseconds cover
            // the grain round trip plus the warning log.
            stopwatch.Start();
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).Infeed(command);
            // A non-null Failure is only logged here, not thrown, so callers must inspect the
            // returned Failure themselves.
            if (result.Failure != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result.Failure);
            _logger.LogInformation("过程[{Hash}]结束：ID[{Id}]，耗时{TimeSpan}ms。", hash, result.Id,
                stopwatch.ElapsedMilliseconds);
            return result;
        }

        /// <summary>
        /// Same frame as Infeed, using an OutfeedCommand. The start entry omits the origin and logs
        /// only barcode, destination and tag.
        /// </summary>
        public async Task<(int Id, Failure Failure)> Outfeed(ViewModels.Task task)
        {
            var stopwatch = new Stopwatch();
            var command = _mapper.Map<OutfeedCommand>(task);
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：创建下架任务：条码[{Barcode}]，终点[{Destination}]，标签[{Tag}]。", hash,
                task.Barcode, task.Destination, task.Tag);
            stopwatch.Start();
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).Outfeed(command);
            if (result.Failure != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result.Failure);
            _logger.LogInformation("过程[{Hash}]结束：ID[{Id}]，耗时{TimeSpan}ms。", hash, result.Id,
                stopwatch.ElapsedMilliseconds);
            return result;
        }

        /// <summary>
        /// Same frame, using a TransferCommand. The whole task is mapped, but only barcode,
        /// destination and tag are logged.
        /// </summary>
        public async Task<(int Id, Failure Failure)> Transfer(ViewModels.Task task)
        {
            var stopwatch = new Stopwatch();
            var command = _mapper.Map<TransferCommand>(task);
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：创建移库任务。条码[{Barcode}]，终点[{Destination}]，标签[{Tag}]。", hash,
                task.Barcode, task.Destination, task.Tag);
            stopwatch.Start();
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).Transfer(command);
            if (result.Failure != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result.Failure);
            _logger.LogInformation("过程[{Hash}]结束：ID[{Id}]，耗时{TimeSpan}ms。", hash, result.Id,
                stopwatch.ElapsedMilliseconds);
            return result;
        }

        /// <summary>
        /// Same frame, using a BypassCommand, and it logs origin and destination as Infeed does.
        /// </summary>
        public async Task<(int Id, Failure Failure)> Bypass(ViewModels.Task task)
        {
            var stopwatch = new Stopwatch();
            var command = _mapper.Map<BypassCommand>(task);
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：创建输送任务。条码[{Barcode}]，起点[{Original}]，终点[{Destination}]，标签[{Tag}]。", hash,
                task.Barcode, task.Original, task.Destination, task.Tag);
            stopwatch.Start();
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).Bypass(command);
            if (result.Failure != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result.Failure);
            _logger.LogInformation("过程[{Hash}]结束：ID[{Id}]，耗时{TimeSpan}ms。", hash, result.Id,
                stopwatch.ElapsedMilliseconds);
            return result;
        }

        /// <summary>
        /// Builds the command from the id alone, with no mapping. The returned Failure is the whole
        /// result, and null means the grain accepted the execution.
        /// </summary>
        public async Task<Failure> Execute(int id)
        {
            var stopwatch = new Stopwatch();
            var command = new ExecuteCommand {Id = id};
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：执行任务[{Id}]。", hash, id);
            stopwatch.Start();
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).Execute(command);
            if (result != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);
            return result;
        }

        public async Task<Failure> Cancel(int id)
        {
            var stopwatch = new Stopwatch();
            // ManualFlg is fixed at 1 here, as in Complete, ReuploadHiWMS and both Recomplete
            // methods; no other value is sent from this class.
            var command = new CancelCommand {Id = id, ManualFlg = 1};
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：取消任务[{Id}]。", hash, id);
            stopwatch.Start();
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).Cancel(command);
            if (result != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);
            return result;
        }

        /// <summary>
        /// Completes the task. When the grain rejects it with an AGV failure, the method records
        /// that state on the task before returning the original Failure.
        /// </summary>
        public async Task<Failure> Complete(int id)
        {
            var stopwatch = new Stopwatch();
            var command = new CompleteCommand {Id = id, ManualFlg = 1};
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：完成任务[{Id}]。", hash, id);
            stopwatch.Start();
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).Complete(command);
            if (result != null)
            {
                _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
                // Both conditions must hold: the failure concerns the TaskState property and
                // carries the attempted value "AgvFail". The static Equals tolerates a null
                // AttemptedValue, and when it returns true the value is non-null, so ToString
                // below cannot see null. A failure on any other property skips the follow-up.
                if (result.PropertyName == "TaskState" && Equals(result.AttemptedValue, "AgvFail"))
                {
                    // State is copied from the attempted value, so here it is always "AgvFail",
                    // and the failure's ErrorMessage becomes the message.
                    var errorCommand = new SetTaskStateCommand
                    {
                        Id = id,
                        State = result.AttemptedValue.ToString(),
                        Message = result.ErrorMessage,
                        Type = "TaskWcs"
                    };
                    // The SetTaskState result is discarded, so the method returns the Complete
                    // failure either way. An exception thrown here propagates before the end entry
                    // is logged.
                    await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).SetTaskState(errorCommand);
                }
            }

            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);
            return result;
        }

        /// <summary>
        /// The reason text goes into both the command and the start entry.
        /// </summary>
        public async Task<Failure> Block(int id, string message)
        {
            var stopwatch = new Stopwatch();
            var command = new BlockCommand {Id = id, Message = message};
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：阻塞任务[{Id}]。原因[{Message}]。", hash, id, message);
            stopwatch.Start();
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).Block(command);
            if (result != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);
            return result;
        }

        /// <summary>
        /// Runs through the command bus rather than the grain. After the await, States is read from
        /// the command itself and the first notification becomes the Failure. The execute-then-read
        /// order is required, because reading earlier would miss what the handler wrote.
        /// </summary>
        public async Task<(IEnumerable<bool?> States, Failure Failure)> Disable(int warehouse, IEnumerable<string> cells,
            string celltag)
        {
            var stopwatch = new Stopwatch();
            var command = new DisableCommand {Warehouse = warehouse, Cells = cells, CellTag = celltag};
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：禁用货位[{Cells}]。", hash, cells);
            stopwatch.Start();
            await _bus.Execute(command);
            var result = (command.States, (Failure)_notifications.FirstOrDefault());
            if (result.Item2 != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result.Item2);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);
            return result;
        }

        /// <summary>
        /// Mirrors Disable without a cell tag, with the same bus-then-read order and the same
        /// first-notification rule.
        /// </summary>
        public async Task<(IEnumerable<bool?> States, Failure Failure)> Enable(int warehouse, IEnumerable<string> cells)
        {
            var stopwatch = new Stopwatch();
            var command = new EnableCommand {Warehouse = warehouse, Cells = cells};
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：启用货位[{Cells}]。", hash, cells);
            stopwatch.Start();
            await _bus.Execute(command);
            var result = (command.States, (Failure)_notifications.FirstOrDefault());
            if (result.Item2 != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result.Item2);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);
            return result;
        }

        /// <summary>
        /// Same frame as Infeed, using an ApplyOutCommand. The start entry lists the task's
        /// materials joined with commas, and string.Join throws if Materials is null, before the
        /// grain is reached.
        /// </summary>
        public async Task<(int Id, Failure Failure)> ApplyOut(ViewModels.Task task)
        {
            var stopwatch = new Stopwatch();
            var command = _mapper.Map<ApplyOutCommand>(task);
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：物料出库任务：物料[{1}]，终点[{Destination}]，标签[{Tag}]。", hash,
                string.Join(",", task.Materials), task.Destination, task.Tag);
            stopwatch.Start();
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).ApplyOut(command);
            if (result.Failure != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result.Failure);
            _logger.LogInformation("过程[{Hash}]结束：ID[{Id}]，耗时{TimeSpan}ms。", hash, result.Id,
                stopwatch.ElapsedMilliseconds);
            return result;
        }

        public async Task<(int Id, Failure Failure)> PalletOut(ViewModels.Task task)
        {
            var stopwatch = new Stopwatch();
            var command = _mapper.Map<PalletOutCommand>(task);
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：托盘出库任务：条码[{Barcode}]，终点[{Destination}]，标签[{Tag}]。", hash,
                task.Barcode, task.Destination, task.Tag);
            stopwatch.Start();
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).PalletOut(command);
            if (result.Failure != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result.Failure);
            _logger.LogInformation("过程[{Hash}]结束：ID[{Id}]，耗时{TimeSpan}ms。", hash, result.Id,
                stopwatch.ElapsedMilliseconds);
            return result;
        }

        /// <summary>
        /// Builds a PreApplyOutCommand directly from the arguments, mapping only the Batch through
        /// AutoMapper, and returns the grain's (resultCode, Failure) pair as is. Unlike the other
        /// methods it logs no warning on failure; the end entry carries the whole result instead.
        /// </summary>
        public async Task<(string resultCode, Failure Failure)> AgvApplyOut(string requestNo, string code, Batch batch,
            string qty, string targetNo, string postUser)
        {
            var stopwatch = new Stopwatch();


            // The grain reference is fetched before the command is built. It is the same
            // Guid.Empty identity the other methods use.
            var grain = _cluster.GetGrain<IAggregateGrain>(Guid.Empty);
            var command = new PreApplyOutCommand
            {
                RequestNo = requestNo,
                Batch = _mapper.Map<Domain.Stock.Models.Batch>(batch),
                Qty = qty,
                Code = code,
                Target = targetNo,
                Postuser = postUser
            };
            var hash = command.GetHashCode();
            // The arguments are logged as one JSON object. Batch is serialized on its own first,
            // so it appears inside that object as an escaped JSON string, not a nested object.
            _logger.LogInformation("过程[{Hash}]开始：AgvApplyOut参数-{1}]。", hash,
                JsonConvert.SerializeObject(new
                {
                    requestNo, code, batch = JsonConvert.SerializeObject(batch),
                    qty, targetNo, postUser
                }));
            stopwatch.Start();
            var result = await grain.PreApplyOut(command);
            // The braces hold a message-template placeholder name, not C# interpolation. The
            // result tuple is bound to it positionally and rendered by the logger.
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms 结果{JsonConvert.SerializeObject(result)}", hash,
                stopwatch.ElapsedMilliseconds, result);

            return result;
        }

        /// <summary>
        /// Bus-routed like Disable. Message is read from the command after the handler ran, and the
        /// first notification, if any, is cast to Failure only at the return.
        /// </summary>
        public async Task<(string Message, Failure Failure)> ReuploadHiWMS(int id)
        {
            var stopwatch = new Stopwatch();
            var command = new ReuploadTaskCommand {Id = id, ManualFlg = 1};
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：ReuploadHiWMS任务[{Id}]。", hash, id);
            stopwatch.Start();
            await _bus.Execute(command);
            var result = _notifications.FirstOrDefault();
            if (result is not null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);
            return (command.Message, (Failure)result);
        }

        /// <summary>
        /// Bus-routed. The operator argument goes only into the logged JSON; the command carries
        /// just the station code and model.
        /// </summary>
        public async Task<Failure> Emergency(string stationCode, string stationModel, int @operator)
        {
            var stopwatch = new Stopwatch();
            var command = new EmergencyCommand {StationCode = stationCode, StationModel = stationModel};
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：Emergency-入参[{1}]。", hash,
                JsonConvert.SerializeObject(new {stationCode, stationModel, @operator}));
            stopwatch.Start();
            await _bus.Execute(command);
            var failure = (Failure)_notifications.FirstOrDefault();
            if (failure != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, failure);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);
            return failure;
        }

        /// <summary>
        /// Sends a SetRollTaskCommand with a fixed Code "0", a fixed message text and the operator.
        /// It returns the command's Message, read after the grain call, together with the grain's
        /// Failure.
        /// </summary>
        public async Task<(string Message, Failure Failure)> SetRollTaskByLocalComplete(int id, int @operator)
        {
            var stopwatch = new Stopwatch();
            var command = new SetRollTaskCommand {Id = id, Code = "0", Message = "强制完成结果", Operator = @operator};
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：SetRollByLocalComplete-入参[{1}]。", hash,
                JsonConvert.SerializeObject(new {id, @operator}));
            stopwatch.Start();
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).SetRollTask(command);
            if (result != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);

            return (command.Message, result);
        }

        /// <summary>
        /// Builds a CompleteCommand straight from the task instead of mapping it, putting task.Tag
        /// into IsCancelAgv. It returns task.Id paired with the failure, and unlike Complete it
        /// records no AgvFail state when completion is rejected.
        /// </summary>
        public async Task<(int Id, Failure Failure)> RecompleteForNoAgv(ViewModels.Task task)
        {
            var stopwatch = new Stopwatch();
            var command = new CompleteCommand
            {
                Id = task.Id, ManualFlg = 1, IsCancelAgv = task.Tag,
                Operator = task.Operator
            };
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：RecompleteForNoAgv-入参[{1}]。", hash,
                JsonConvert.SerializeObject(new {task.Id, ManualFlg = 1, task.Tag, task.Operator}));
            stopwatch.Start();
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).Complete(command);
            if (result != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);
            return (task.Id, result);
        }

        /// <summary>
        /// Same as RecompleteForNoAgv, except that task.Tag goes into IsCancelHiwms.
        /// </summary>
        public async Task<(int Id, Failure Failure)> RecompleteForNoHiwms(ViewModels.Task task)
        {
            var stopwatch = new Stopwatch();
            var command = new CompleteCommand
            {
                Id = task.Id, ManualFlg = 1, IsCancelHiwms = task.Tag,
                Operator = task.Operator
            };
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：RecompleteForNoHiwms-入参[{1}]。", hash,
                JsonConvert.SerializeObject(new {task.Id, ManualFlg = 1, task.Tag, task.Operator}));
            stopwatch.Start();
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).Complete(command);
            if (result != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);
            return (task.Id, result);
        }

        /// <summary>
        /// Sends a CallDeleteCommand holding only the id; a null Failure means the grain accepted
        /// the request.
        /// </summary>
        public async Task<Failure> CallDelete(int id)
        {
            var stopwatch = new Stopwatch();
            var command = new CallDeleteCommand {Id = id};
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：请求删除任务[{Id}]。", hash, id);
            stopwatch.Start();
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).CallDelete(command);
            if (result != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);
            return result;
        }

        /// <summary>
        /// Maps the whole task to a SetPriorityCommand, so the mapping configuration decides which
        /// field carries the priority. Only task.Id is logged.
        /// </summary>
        public async Task<Failure> SetPriority(ViewModels.Task task)
        {
            var stopwatch = new Stopwatch();
            var command = _mapper.Map<SetPriorityCommand>(task);
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：设置任务优先级[{task.Id}]。", hash, task.Id);
            stopwatch.Start();
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).SetPriority(command);
            if (result != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);
            return result;
        }

        /// <summary>
        /// Identifies the request by requestNo, the same value AgvApplyOut passes as RequestNo, and
        /// passes the posting user along.
        /// </summary>
        public async Task<Failure> CancelAgvApplyOut(string requestNo, string postUser)
        {
            var stopwatch = new Stopwatch();
            var command =
                new CancelAgvApplyOutCommand {RequestNo = requestNo, PostUser = postUser};
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：取消出库申请[{requestNo}]。", hash, requestNo);
            stopwatch.Start();
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).CancelAgvApplyOut(command);
            if (result != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);
            return result;
        }

        /// <summary>
        /// Sends one AutoPalletOutCommand per station in a fixed list, one after another. Returns
        /// the first failure met, or null if every station succeeded.
        /// </summary>
        public async Task<Failure> AutoPalletOut()
        {
            Failure result = null;
            var lsStation = new List<string>
            {
                "12123", "22123"
            };
            foreach (var device in lsStation)
            {
                // These defaults would only survive for a station code missing from the switch,
                // which the fixed list never produces. In that case goodsId would stay 0.
                var infeedDevice = "12226";
                var goodsId = 0;
                // Each station code selects its infeed device and goods id: "12123" gets "12226"
                // and 5, and "22123" gets "22226" and 9.
                switch (device)
                {
                    case "12123":
                        infeedDevice = "12226";
                        goodsId = 5;
                        break;
                    case "22123":
                        infeedDevice = "22226";
                        goodsId = 9;
                        break;
                }


                var stopwatch = new Stopwatch();
                var command = new AutoPalletOutCommand {Device = device, InfeedDevice = infeedDevice,GoodsId = goodsId};
                var hash = command.GetHashCode();
                _logger.LogInformation("过程[{Hash}]开始：{device}自动处理空托盘出库。", hash, device);
                stopwatch.Start();
                var failure = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).AutoPalletOut(command);
                if (failure != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, failure);
                // ??= keeps the first non-null failure. If the first station fails with F1 and the
                // second with F2, F1 is returned; if only the second fails, F2 is returned. A
                // returned failure does not stop the loop, so the second station is still
                // attempted.
                result ??= failure;
                _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);
            }

            return result;
        }
    }
}
