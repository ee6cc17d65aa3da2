/*
 * Overwrites a pallet's stock lines with the command's lines and records the change. A pallet with
 * no stock is refused before any write.
 */
using Mirodor.Domain.Stock.Commands;
using Mirodor.Domain.Stock.Repositories;

namespace Mirodor.Domain.Stock.CommandHandlers
{
    /// <summary>
    /// 更新：以明细覆盖托盘的库存明细，按交易类型（Update）记录。
    /// </summary>
    public sealed class UpdateCommandHandler : CommandHandler<UpdateCommand>
    {
        #region 构造函数
        private readonly ICommandBus _commandBus;
        private readonly IStockRepository _stockRepository;

        public UpdateCommandHandler(ICommandBus commandBus, IStockRepository stockRepository)
        {
            _commandBus = commandBus;
            _stockRepository = stockRepository;
        }
        #endregion

        public override async Task Handle(UpdateCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                if (!await _stockRepository.HasStorage(command.Barcode))
                {
                    await _commandBus.Notify(nameof(command.Barcode), $"托盘[{command.Barcode}]库存不存在", command.Barcode, cancellationToken: cancellationToken);
                    return;
                }
                // This is read before the lines are replaced, so the record can name the pallet's
                // cell as both source and target; the pallet does not move.
                var cell = await _stockRepository.GetCell(command.Barcode);
                await _stockRepository.ReplaceLines(command.Barcode, command.Lines);

                // 记录
                var now = DateTime.Now;
                // A Transaction given by the caller names the record; without one it is recorded
                // as Update. The record carries the command's lines as given.
                await _stockRepository.Record(command.Transaction ?? "Update", command.Barcode, cell, cell, command.Operator, command.Tag, now, now, command.Lines);
            }
            //失败
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
