/*
 * Registers a pallet for inbound at a source area before it is placed. Stock lines are built from
 * the box data and the bill numbers, and the storage is created with the area and a request
 * number. An ApplyIn record is then written, and the request number is handed back through Source.
 * Every check happens before anything is written, so a refused request leaves no stock and no
 * record.
 */
using System.Globalization;
using Mirodor.Domain.Stock.Commands;
using Mirodor.Domain.Stock.Models;
using Mirodor.Domain.Stock.Repositories;

namespace Mirodor.Domain.Stock.CommandHandlers
{
    /// <summary>
    /// 申请入库：AGV 申请入库（条箱信息 Batchs）与 WCS 申请入库（单据 Sfc）。托盘登记到入库源区域，
    /// 尚未落位；标签（如 bypass 的目标区域）随库存保存。申请编号写回 Source：AGV 给出的申请编号，
    /// 或新生成的编号。
    /// A pallet already in a storage cell is refused; a pallet registered or left elsewhere is
    /// registered again with these lines.
    /// </summary>
    public sealed class PreScanInboundCommandHandler : CommandHandler<PreScanInboundCommand>
    {
        #region 构造函数
        private readonly ICommandBus _commandBus;
        private readonly IStockRepository _stockRepository;

        public PreScanInboundCommandHandler(ICommandBus commandBus, IStockRepository stockRepository)
        {
            _commandBus = commandBus;
            _stockRepository = stockRepository;
        }
        #endregion

        public override async Task Handle(PreScanInboundCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                // Source must be an integer area number; any text that is not an integer is
                // refused.
                if (!int.TryParse(command.Source, out var area))
                {
                    await _commandBus.Notify(nameof(command.Source), $"入库源[{command.Source}]不正确", command.Source, cancellationToken: cancellationToken);
                    return;
                }
                var cell = await _stockRepository.GetCell(command.Barcode);
                // Only a cell that the repository counts as a storage cell causes a refusal. A
                // pallet in some other kind of cell goes on, and that cell becomes the record's
                // source.
                if (cell != null && await _stockRepository.IsStorageCell(cell.Value))
                {
                    await _commandBus.Notify(nameof(command.Barcode), $"托盘[{command.Barcode}]已在立体库内", command.Barcode, cancellationToken: cancellationToken);
                    return;
                }

                // 中间过站信息：一个条箱一条明细，批次为条箱序列号
                var lines = new List<StockLine>();
                // A null box list is treated as empty, so a request with bills only still passes.
                foreach (var batch in command.Batchs ?? Enumerable.Empty<Batch>())
                {
                    // Each box's material code must resolve; one unknown code stops the whole
                    // request before any storage is created.
                    var material = await _stockRepository.GetMaterialByCode(batch.materialCode);
                    if (material == null)
                    {
                        await _commandBus.Notify(nameof(command.Batchs), $"物料[{batch.materialCode}]不存在", batch.materialCode, cancellationToken: cancellationToken);
                        return;
                    }
                    // The quantity is parsed with the invariant culture and the number style, so
                    // "1,200.5" reads as 1200.5.
                    if (!decimal.TryParse(batch.quantity, NumberStyles.Number, CultureInfo.InvariantCulture, out var quantity))
                    {
                        await _commandBus.Notify(nameof(command.Batchs), $"条箱[{batch.serialno}]数量[{batch.quantity}]不是数值", batch.quantity, cancellationToken: cancellationToken);
                        return;
                    }
                    lines.Add(new StockLine
                    {
                        Material = material.Value,
                        Quantity = quantity,
                        Batch = batch.serialno,
                        QualityState = batch.qualityState ?? command.Qc,
                        WorkorderNo = batch.workOrderNo,
                        ManufacturingDate = DateTime.TryParse(batch.productDate, out var date) ? date : null,
                        Postuser = command.Postuser,
                        Remark = command.Remark,
                    });
                }
                // 单据：一张单据一条明细
                foreach (var bill in command.Sfc ?? Array.Empty<string>())
                {
                    // Each bill becomes a line of quantity 1 with no material and the command's
                    // quality state, since the bill carries no box data.
                    lines.Add(new StockLine { Quantity = 1, Bill = bill, QualityState = command.Qc, Postuser = command.Postuser, Remark = command.Remark });
                }

                var now = DateTime.Now;
                // A request number given by the caller is kept; otherwise one is made from "IN"
                // and the current time to the millisecond.
                var requestId = string.IsNullOrEmpty(command.RequestNo) ? $"IN{now:yyyyMMddHHmmssfff}" : command.RequestNo;
                // The destination and full flag stay null; only the area and the request number
                // are stored with the lines.
                await _stockRepository.CreateStorage(command.Barcode, null, null, area, requestId, command.Tag, lines);

                // 记录
                await _stockRepository.Record("ApplyIn", command.Barcode, cell, null, command.Operator, command.Tag, now, now, lines);

                // This is written under the Source key only after the storage and record succeed,
                // so a refused request hands back no number.
                Output(nameof(command.Source), requestId);
            }
            //失败
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
