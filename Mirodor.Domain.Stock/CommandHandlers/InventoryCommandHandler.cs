/*
 * Applies a stock count to one pallet. Each counted line is matched against a snapshot of the
 * pallet's lines and is then added, deleted or set to the counted quantity. One Inventory record
 * lists the counted lines, with the pallet's cell as both source and target.
 */
using Mirodor.Domain.Stock.Commands;
using Mirodor.Domain.Stock.Repositories;

namespace Mirodor.Domain.Stock.CommandHandlers
{
    /// <summary>
    /// 盘点：明细（按明细标识，或物料加批次）的数量改为盘点数量并记下盘点时间；盘点为 0 的明细删除，
    /// 库存里没有的明细新增。盘点的数量记录下来。
    /// </summary>
    public sealed class InventoryCommandHandler : CommandHandler<InventoryCommand>
    {
        #region 构造函数
        private readonly ICommandBus _commandBus;
        private readonly IStockRepository _stockRepository;

        public InventoryCommandHandler(ICommandBus commandBus, IStockRepository stockRepository)
        {
            _commandBus = commandBus;
            _stockRepository = stockRepository;
        }
        #endregion

        public override async Task Handle(InventoryCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                if (!await _stockRepository.HasStorage(command.Barcode))
                {
                    await _commandBus.Notify(nameof(command.Barcode), $"托盘[{command.Barcode}]库存不存在", command.Barcode, cancellationToken: cancellationToken);
                    return;
                }
                var cell = await _stockRepository.GetCell(command.Barcode);
                // The snapshot is read once, so lines added by this loop are not matched by later
                // counted lines.
                var stock = (await _stockRepository.GetLines(command.Barcode)).ToList();
                var now = DateTime.Now;
                foreach (var line in command.Lines)
                {
                    // An id above zero matches by id alone. Otherwise material and batch must both
                    // be equal, so a null batch matches only a stock line whose batch is null.
                    var existing = stock.FirstOrDefault(s => line.Id > 0 ? s.Id == line.Id : s.Material == line.Material && s.Batch == line.Batch);
                    // A line counted by its id is recorded with the material and batch it holds.
                    if (existing != null && line.Material == 0)
                    {
                        line.Material = existing.Material;
                        line.Batch ??= existing.Batch;
                    }
                    // The missing case is tested first, so a counted line with no stock match is
                    // added with whatever quantity it carries.
                    if (existing == null)
                    {
                        line.InventoryTime = now;
                        await _stockRepository.AddLines(command.Barcode, new[] { line });
                    }
                    else if (line.Quantity <= 0)
                    {
                        await _stockRepository.DeleteLine(existing.Id);
                    }
                    else
                    {
                        // Example: with stock of 10, a count of 7 sets the line to 7 and stamps
                        // the count time, while a count of 0 takes the delete branch above.
                        await _stockRepository.SetQuantity(existing.Id, line.Quantity, now);
                    }
                }

                // 记录
                await _stockRepository.Record("Inventory", command.Barcode, cell, cell, command.Operator, command.Tag, now, now, command.Lines);
            }
            //失败
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
