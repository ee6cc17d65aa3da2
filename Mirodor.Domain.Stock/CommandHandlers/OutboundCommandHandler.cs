/*
 * Takes stock off a pallet either whole or line by line. With no lines, the pallet's full stock is
 * recorded and its storage deleted. With lines, each one is matched and its quantity subtracted in
 * memory, and the record, the line updates and any storage deletion are written only after every
 * line has passed.
 */
using Mirodor.Domain.Stock.Commands;
using Mirodor.Domain.Stock.Models;
using Mirodor.Domain.Stock.Repositories;

namespace Mirodor.Domain.Stock.CommandHandlers
{
    /// <summary>
    /// 出库：不带明细时整托出库；带明细时按明细扣减（明细标识，或物料加批次），扣完的明细删除，
    /// 托盘没有明细时库存删除。出库的数量记录下来。
    /// A line with no quantity takes the whole stock line. Every line is checked before anything
    /// changes, so a refused outbound leaves the stock as it was.
    /// </summary>
    public sealed class OutboundCommandHandler : CommandHandler<OutboundCommand>
    {
        #region 构造函数
        private readonly ICommandBus _commandBus;
        private readonly IStockRepository _stockRepository;

        public OutboundCommandHandler(ICommandBus commandBus, IStockRepository stockRepository)
        {
            _commandBus = commandBus;
            _stockRepository = stockRepository;
        }
        #endregion

        public override async Task Handle(OutboundCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                if (!await _stockRepository.HasStorage(command.Barcode))
                {
                    await _commandBus.Notify(nameof(command.Barcode), $"托盘[{command.Barcode}]库存不存在", command.Barcode, cancellationToken: cancellationToken);
                    return;
                }
                var cell = await _stockRepository.GetCell(command.Barcode);
                var stock = (await _stockRepository.GetLines(command.Barcode)).ToList();
                var now = DateTime.Now;

                // 整托出库
                if (command.Lines == null || !command.Lines.Any())
                {
                    // The record is written before the deletion, using the stock read above, so it
                    // lists every line the pallet held.
                    await _stockRepository.Record("Outbound", command.Barcode, cell, null, command.Operator, command.Tag, now, now, stock);
                    await _stockRepository.DeleteStorage(command.Barcode);
                    return;
                }

                // 按明细出库
                var outbound = new List<StockLine>();
                // This holds each stock line once even when several command lines hit it, so each
                // line is written back a single time.
                var touched = new HashSet<StockLine>();
                foreach (var line in command.Lines)
                {
                    // With an id above zero, only the id counts. Otherwise the material must
                    // match, and a null batch accepts the first line of that material in any
                    // batch.
                    var existing = stock.FirstOrDefault(s => line.Id > 0 ? s.Id == line.Id : s.Material == line.Material && (line.Batch == null || s.Batch == line.Batch));
                    if (existing == null)
                    {
                        await _commandBus.Notify(nameof(command.Lines), $"托盘[{command.Barcode}]没有物料[{line.Material}]批次[{line.Batch}]的库存", line.Id > 0 ? line.Id : line.Material, cancellationToken: cancellationToken);
                        return;
                    }
                    // A quantity of zero or less means the whole remaining line. Example: with
                    // stock of 10, a request for 4 leaves 6, and a second request on the same line
                    // for 0 then takes those 6.
                    var quantity = line.Quantity > 0 ? line.Quantity : existing.Quantity;
                    // The check is against the quantity already reduced by earlier command lines,
                    // so two requests of 6 against a line of 10 fail on the second.
                    if (quantity > existing.Quantity)
                    {
                        await _commandBus.Notify(nameof(command.Lines), $"出库数量({quantity})大于库存数量({existing.Quantity})", quantity, cancellationToken: cancellationToken);
                        return;
                    }
                    existing.Quantity -= quantity;
                    touched.Add(existing);
                    // The outbound copy carries the quantity taken and the stock line's own
                    // properties, so the record shows what left rather than what remains.
                    outbound.Add(new StockLine
                    {
                        Material = existing.Material, Quantity = quantity, Batch = existing.Batch, QualityState = existing.QualityState, Bill = existing.Bill,
                        Supplier = existing.Supplier, WorkorderNo = existing.WorkorderNo, ManufacturingDate = existing.ManufacturingDate, Postuser = existing.Postuser,
                        Remark = existing.Remark,
                    });
                }

                await _stockRepository.Record("Outbound", command.Barcode, cell, null, command.Operator, command.Tag, now, now, outbound);
                foreach (var existing in touched)
                {
                    if (existing.Quantity <= 0) await _stockRepository.DeleteLine(existing.Id);
                    else await _stockRepository.SetQuantity(existing.Id, existing.Quantity);
                }
                // The touched lines are the same objects as in the snapshot, so their reduced
                // quantities count here. When none is above zero, the pallet's storage is deleted
                // too.
                if (stock.All(s => s.Quantity <= 0)) await _stockRepository.DeleteStorage(command.Barcode);
            }
            //失败
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
