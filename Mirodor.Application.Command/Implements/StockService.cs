/*
 * Drives stock operations by building a command, either mapped from a view model or filled from
 * arguments, and sending it to one aggregate grain keyed by Guid.Empty. Every call in this class
 * therefore reaches the same grain. Most methods follow one shape: log a start line tagged with
 * the command's hash code, start a stopwatch, await the grain, log a warning when a failure comes
 * back, then log an end line with the elapsed milliseconds. A null Failure, or a null second tuple
 * item, means success. The AGV and WCS apply-in paths also derive source codes and routing tags
 * before the call.
 */
using AutoMapper;
using Mirodor.Application.Command.Interfaces;
using Mirodor.Application.Command.ViewModels;
using Mirodor.Domain.Stock.Commands;
using Mirodor.Domain.Stock.Models;
using Batch = Mirodor.Application.Command.ViewModels.Batch;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Orleans;
using System.Diagnostics;

namespace Mirodor.Application.Command.Implements
{
    /// <summary>
    /// Keeps no state between calls beyond the injected logger, mapper and cluster client; each
    /// method creates its own stopwatch and command.
    /// </summary>
    public class StockService : IStockService
    {
        private readonly ILogger<StockService> _logger;
        private readonly IMapper _mapper;
        /// <summary>
        /// Cluster client used to resolve the aggregate grain on every call.
        /// </summary>
        private readonly IClusterClient _cluster;

        public StockService(ILogger<StockService> logger, IMapper mapper, IClusterClient cluster)
        {
            _logger = logger;
            _mapper = mapper;
            _cluster = cluster;
        }

        /// <summary>
        /// 入库
        /// </summary>
        /// <param name="stock"></param>
        /// <returns></returns>
        public async Task<Failure> Inbound(Stock stock, bool? full, int? destination)
        {
            var stopwatch = new Stopwatch();
            var command = _mapper.Map<InboundCommand>(stock);

            // Destination and Full are set after mapping, so these arguments override anything the
            // mapper copied; null values are passed on as null.
            command.Destination = destination;
            command.Full = full;

            // The hash tags the start, interruption and end log lines of this call so they can be
            // matched.
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：入库：条码[{Barcode}]，标签[{Tag}]。", hash, stock.Barcode, stock.Tag);
            // The stopwatch starts after the start line is written, so the elapsed time covers
            // only the grain call and the warning log.
            stopwatch.Start();
            // A null result means the grain reported no failure; any other value is logged as an
            // interruption and still returned to the caller.
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).Inbound(command);
            if (result != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);
            return result;
        }

        /// <summary>
        /// 出库
        /// </summary>
        /// <param name="stock"></param>
        /// <returns></returns>
        public async Task<Failure> Outbound(Stock stock)
        {
            var stopwatch = new Stopwatch();
            // No destination or full flag applies here; the mapped command goes to the grain as
            // is.
            var command = _mapper.Map<OutboundCommand>(stock);
            var hash = command.GetHashCode();
            // Only the barcode and tag from the view model appear in the start line; the rest of
            // the command is not logged.
            _logger.LogInformation("过程[{Hash}]开始：出库：条码[{Barcode}]，标签[{Tag}]。", hash, stock.Barcode, stock.Tag);
            stopwatch.Start();
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).Outbound(command);
            if (result != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);
            return result;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="stock"></param>
        /// <returns></returns>
        public async Task<Failure> Update(Stock stock)
        {
            var stopwatch = new Stopwatch();
            var command = _mapper.Map<UpdateCommand>(stock);

            // Transaction is fixed to "Update" after mapping, overriding any mapped value.
            command.Transaction = "Update";

            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：更新：条码[{Barcode}]，标签[{Tag}]。", hash, stock.Barcode, stock.Tag);
            stopwatch.Start();
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).Update(command);
            if (result != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);
            return result;
        }

        /// <summary>
        /// 合包
        /// </summary>
        /// <param name="stock"></param>
        /// <returns></returns>
        public async Task<Failure> Combine(Stock stock, bool? full, int? destination)
        {
            var stopwatch = new Stopwatch();
            // Combine sets Destination and Full the same way as Inbound, then calls the grain's
            // Combine.
            var command = _mapper.Map<CombineCommand>(stock);

            command.Destination = destination;
            command.Full = full;

            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：合并：条码[{Barcode}]，标签[{Tag}]。", hash, stock.Barcode, stock.Tag);
            stopwatch.Start();
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).Combine(command);
            if (result != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);
            return result;
        }

        /// <summary>
        /// 盘点
        /// </summary>
        /// <param name="stock"></param>
        /// <returns></returns>
        public async Task<Failure> Inventory(Stock stock)
        {
            var stopwatch = new Stopwatch();
            // Inventory sends the mapped command with no added fields.
            var command = _mapper.Map<InventoryCommand>(stock);
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：盘点：条码[{Barcode}]，标签[{Tag}]。", hash, stock.Barcode, stock.Tag);
            stopwatch.Start();
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).Inventory(command);
            if (result != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);
            return result;
        }

        /// <summary>
        /// 扫描入库
        /// </summary>
        /// <param name="stock"></param>
        /// <returns></returns>
        public async Task<(string, Failure)> ScanInbound(Stock stock, bool? full, int? destination)
        {
            var stopwatch = new Stopwatch();
            var command = _mapper.Map<ScanInboundCommand>(stock);
            command.Destination = destination;
            command.Full = full;

            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：扫描入库：条码[{Barcode}]，标签[{Tag}]。", hash, stock.Barcode, stock.Tag);
            stopwatch.Start();
            // The grain returns a string together with the failure. Only the failure part decides
            // whether a warning is written, and the warning logs the whole tuple.
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).ScanInbound(command);
            if (result.Item2 != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);
            return result;
        }

        /// <summary>
        /// 托盘入库
        /// </summary>
        /// <param name="stock"></param>
        /// <returns></returns>
        public async Task<Failure> PalletIn(Stock stock, bool? full, int? destination)
        {
            var stopwatch = new Stopwatch();
            // Same flow as Inbound but with a PalletIn command; Destination and Full override the
            // mapped values.
            var command = _mapper.Map<PalletInCommand>(stock);
            command.Destination = destination;
            command.Full = full;
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：托盘入库：条码[{Barcode}]，标签[{Tag}]。", hash, stock.Barcode, stock.Tag);
            stopwatch.Start();
            var result = await _cluster.GetGrain<IAggregateGrain>(Guid.Empty).PalletIn(command);
            if (result != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);
            return result;
        }


        /// <summary>
        /// Agv申请入库
        /// </summary>
        /// <returns></returns>
        public async Task<(string, Failure)> AgvApplyIn(string requestNo, string barcode, string postUser, string targetNo, IEnumerable<Batch> batchs)
        {
            (string, Failure) result = (string.Empty, new Failure());
            // result starts as an empty string with a fresh Failure, so the unknown-target branch
            // can fill in its ErrorMessage and return it without calling the grain.
            var stopwatch = new Stopwatch();
            var grain = _cluster.GetGrain<IAggregateGrain>(Guid.Empty);
            // The command is filled by hand from the arguments; only the batches go through the
            // mapper.
            var command = new PreScanInboundCommand();
            command.RequestNo = requestNo;
            command.Barcode = barcode;
            // Source and Operator are fixed values for every AGV request, whatever the arguments.
            command.Source ="300000"; //AGV入库源固定
            command.Postuser = postUser;
            command.Operator = -4;
            command.Batchs = _mapper.Map<IEnumerable<Mirodor.Domain.Stock.Models.Batch>>(batchs);  //中间过站信息

            // A targetNo of "ASRS" skips the switch and leaves Tag unset; any other value must
            // match a case below. A null targetNo throws NullReferenceException here because
            // Equals is called on it.
            if (!targetNo.Equals("ASRS"))
            {
                string transaction = "bypass";
                int bypassArea = 0;
                // Each known target code picks a bypass area number, e.g. "L2-1" gives 160001. An
                // unmatched code returns early with an error message naming the code, before any
                // logging or grain call.
                switch (targetNo)
                                {
                    case "L1-1"://一楼平面库西一壁库 
                        bypassArea = 150001;
                        break;
                    case "L1-2"://一楼平面库西二壁库 
                        bypassArea = 150002;
                        break;
                    case "L2-1":// 二楼平面库西一壁库
                        bypassArea = 160001;
                        break;
                    case "L2-2":// 二楼平面库西二壁库
                        bypassArea = 160002;
                        break;
                    case "L3-1":// 三楼平面库西一壁库
                        bypassArea = 170001;
                        break;
                    case "L3-2":// 三楼平面库西二壁库
                        bypassArea = 170002;
                        break;
                    case "L4-1":// 四楼平面库东一壁库
                        bypassArea = 250001;
                        break;
                    case "L4-2":// 四楼平面库东二壁库
                        bypassArea = 250002;
                        break;
                    case "L5-1":// 五楼平面库东一壁库
                        bypassArea = 260001;
                        break;
                    case "L5-2":// 五楼平面库东二壁库
                        bypassArea = 260002;
                        break;
                    case "L6-1":// 六楼平面库东一壁库
                        bypassArea = 270001;
                        break;
                    case "L6-2":// 六楼平面库东二壁库
                        bypassArea = 270002;
                        break;
                    case "BException"://一楼异常库
                        bypassArea = 120000;
                        break;
                    case "AException"://二楼异常库
                        bypassArea = 220000;
                        break;
                    default:
                        // The error is reported in the Failure created at the top of the method,
                        // with an empty string as the first item.
                        result.Item2.ErrorMessage = $"目标地址({targetNo})不正确，请检查";
                        return result;
                }
                // Tag carries the routing as JSON; for "L2-1" and user "u1" it becomes
                // {"command":"bypass","user":"u1","destination":160001}.
                command.Tag = JsonConvert.SerializeObject(new
                {
                    command = transaction,
                    user = postUser,
                    destination= bypassArea
                });
            }
            var hash = command.GetHashCode();
            // The start line logs the raw arguments as JSON rather than the built command.
            _logger.LogInformation("过程[{Hash}]开始：AgvApplyIn参数-{1}]。", hash, JsonConvert.SerializeObject(new { requestNo, barcode, postUser, targetNo, batchs }));
            stopwatch.Start();
            // The grain's result replaces the initial tuple, so on this path the caller gets
            // exactly what PreScanInbound returned.
            result = await grain.PreScanInbound(command);
            if (result.Item2 != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。结果{Failure}", hash, stopwatch.ElapsedMilliseconds, result);
            return result;
        }


        /// <summary>
        /// 滚筒线结果回传
        /// </summary>
        /// <returns></returns>
        public async Task<Failure> SetRollResult(string batchNo, string code, string message, int @operator)
        {
            var stopwatch = new Stopwatch();
            var grain = _cluster.GetGrain<IAggregateGrain>(Guid.Empty);
            // Built directly from the arguments. Unlike most methods here, no warning is logged
            // for a failure; only the end line carries the result.
            var command = new SetRollResultCommand();
            command.BatchNo = batchNo;
            command.Code = code;
            command.Message = message;
            command.Operator = @operator;
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：SetRollResult参数-{1}]。", hash, JsonConvert.SerializeObject(new { batchNo, code, message, @operator }));
            stopwatch.Start();
            var result = await grain.SetRollResult(command);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。结果{Failure}", hash, stopwatch.ElapsedMilliseconds, result);
            return result;
        }

        /// <summary>
        /// WCS申请入库
        /// </summary>
        /// <returns></returns>
        public async Task<(string, Failure)> ApplyIn(Stock stock, bool? full, int? destination)
        {
            var stopwatch = new Stopwatch();
            var grain = _cluster.GetGrain<IAggregateGrain>(Guid.Empty);
            // Uses the same pre-scan command as AgvApplyIn but fills it from the Stock model, with
            // AgvApplyInFlag set to false.
            var command = new PreScanInboundCommand();

            command.Barcode = stock.Barcode;
            // Sfc collects the Bill of every line, in line order.
            command.Sfc = stock.Lines.Select(r => r.Bill).ToArray();
            // Source defaults to 110000 and becomes 210000 when the barcode starts with "M2A" or
            // "W1JPA"; e.g. "M2A0001" gives 210000. A null barcode throws NullReferenceException
            // at StartsWith.
            var source = "110000"; //硬件普通入库源固定
            if (stock.Barcode.StartsWith("M2A"))
            {
                source = "210000"; //M2A条码入库源固定
            }
            if (stock.Barcode.StartsWith("W1JPA")) //成烟入库源固定
            {
                source = "210000";
            }
            command.Source = source; 
            // Postuser, Remark and Qc come from the first line only; when there are no lines,
            // First throws InvalidOperationException.
            command.Postuser = stock.Lines.First().Postuser;
            command.Operator = stock.Operator;
            command.Remark = stock.Lines.First().Remark;
            command.Qc = stock.Lines.First().QualityState;
            command.Tag = stock.Tag;
            command.AgvApplyInFlag = false;
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：ApplyIn参数-{1}]。", hash, JsonConvert.SerializeObject(new { command.Barcode, command.Sfc, command.Source, command.Operator }));
            stopwatch.Start();
            // No warning is logged here; the result appears only in the end line.
            var result = await grain.PreScanInbound(command);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。结果{Failure}", hash, stopwatch.ElapsedMilliseconds, result);
            return result;
        }

        /// <summary>
        /// 设置条箱(物料)冻结
        /// </summary>
        /// <returns></returns>
        public async Task<(int, Failure)> SetQcStatus(
            int @operator,
            string operation,
            int? code,
            string batch,
            DateTime? mfgFrom,
            DateTime? mfgTo,
            DateTime? inboundTimeFrom,
            DateTime? inboundTimeTo,
            string barcode,
            string supplier, string[] barcodes)
        {

            var stopwatch = new Stopwatch();
            var grain = _cluster.GetGrain<IAggregateGrain>(Guid.Empty);
            // Each filter argument is copied onto the command as given, nulls included.
            PreSetQcStatusCommand command = new PreSetQcStatusCommand();
            // Enable is false only for the exact string "freeze"; any other operation, e.g.
            // "unfreeze", gives true. A null operation throws NullReferenceException.
            command.Enable  = operation.Equals("freeze") ? false : true;
            command.Operator = @operator;
            command.GoodsCode = code;
            command.Batch = batch;
            command.ManufacturingDateFrom = mfgFrom;
            command.ManufacturingDateTo = mfgTo;
            command.InboundTimeFrom = inboundTimeFrom;
            command.InboundTimeTo = inboundTimeTo;
            command.Barcode = barcode;
            command.Supplier = supplier;
            command.Operator = @operator;
            command.BarcodeList = barcodes;
            // The barcode list is sent on the command but left out of the start log line.
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：SetQcStatus参数-{1}]。", hash, JsonConvert.SerializeObject(new { @operator, operation, code, batch, mfgFrom, mfgTo, inboundTimeFrom, inboundTimeTo, barcode, supplier }));
            stopwatch.Start();
            // The grain returns an integer together with the failure; a non-null failure is logged
            // as an interruption.
            var result = await grain.PreSetQcStatus(command);
            if (result.Item2 != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。结果{Failure}", hash, stopwatch.ElapsedMilliseconds, result);
            return result;
        }

        public async Task<Failure> ChangeStorageProperty(string requestNo, Batch batch, string freezenStatus)
        {
            // The initial Failure is always replaced by the grain's result before it is read.
            Failure result = new Failure();
            var stopwatch = new Stopwatch();
            var grain = _cluster.GetGrain<IAggregateGrain>(Guid.Empty);
            ChangeStoragePropertyCommand command = new ChangeStoragePropertyCommand();
            command.RequestNo = requestNo;
            // Serialno is copied from the batch view model, and the whole batch is also mapped to
            // the domain Batch. A null batch throws NullReferenceException here.
            command.Serialno = batch.serialno;
            command.FreezenStatus = freezenStatus;
            command.Batch = _mapper.Map<Mirodor.Domain.Stock.Models.Batch>(batch);
            var hash = command.GetHashCode();
            // The batch is serialized on its own first, so it appears in the log as a JSON string
            // nested inside the outer JSON.
            _logger.LogInformation("过程[{Hash}]开始：ChangeStorageProperty-{1}]。", hash, JsonConvert.SerializeObject(new { requestNo, freezenStatus, batch = JsonConvert.SerializeObject(batch) }));
            stopwatch.Start();
            result = await grain.ChangeStorageProperty(command);
            if (result != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。结果{Failure}", hash, stopwatch.ElapsedMilliseconds, result);
            return result;
        }

        /// <summary>
        /// 重新发送芯片入库任务
        /// </summary>
        /// <returns></returns>
        public async Task<Failure> BatchReFeedback(int[] id)
        {
            Failure result = new Failure();
            var stopwatch = new Stopwatch();
            var grain = _cluster.GetGrain<IAggregateGrain>(Guid.Empty);
            BatchReFeedbackCommand command = new BatchReFeedbackCommand();
            // The id array is passed on as is; the log joins it with commas, e.g. [3, 7] is logged
            // as "3,7".
            command.idList = id;
            var hash = command.GetHashCode();
            _logger.LogInformation("过程[{Hash}]开始：BatchReFeedback-{1}]。", hash, JsonConvert.SerializeObject(new { Id = string.Join(",",id)}));
            stopwatch.Start();
            result = await grain.BatchReFeedback(command);
            // A non-null failure is logged as a warning and returned; null means no failure was
            // reported.
            if (result != null) _logger.LogWarning("过程[{Hash}]中断：{Failure}。", hash, result);
            _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。结果{Failure}", hash, stopwatch.ElapsedMilliseconds, result);
            return result;
        }
    }
}
