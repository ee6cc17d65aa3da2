/*
 * Merges command lines into a pallet's stock. A pallet without stock gets a new storage built from
 * the lines. An existing pallet has the lines appended and is moved or marked full only when
 * asked. Every valid call ends with a Combine record.
 */
using Mirodor.Domain.Stock.Commands;
using Mirodor.Domain.Stock.Repositories;

namespace Mirodor.Domain.Stock.CommandHandlers
{
    /// <summary>
    /// 合包：明细并入托盘库存；托盘尚无库存时建立。给出目标位置或满托时托盘随之更新。
    /// </summary>
    public sealed class CombineCommandHandler : CommandHandler<CombineCommand>
    {
        #region 构造函数
        private readonly ICommandBus _commandBus;
        private readonly IStockRepository _stockRepository;

        public CombineCommandHandler(ICommandBus commandBus, IStockRepository stockRepository)
        {
            _commandBus = commandBus;
            _stockRepository = stockRepository;
        }
        #endregion

        public override async Task Handle(CombineCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                // This is read before any change, so the record keeps the cell the pallet was in
                // before the merge.
                var cell = await _stockRepository.GetCell(command.Barcode);
                if (!await _stockRepository.HasStorage(command.Barcode))
                {
                    await _stockRepository.CreateStorage(command.Barcode, command.Destination, command.Full, null, null, command.Tag, command.Lines);
                }
                else
                {
                    await _stockRepository.AddLines(command.Barcode, command.Lines);
                    // With neither a destination nor a full flag, the pallet stays where it is.
                    // With only Full given, it is moved to its current cell so that the flag is
                    // updated.
                    if (command.Destination != null || command.Full != null)
                    {
                        await _stockRepository.MoveStorage(command.Barcode, command.Destination ?? cell, full: command.Full);
                    }
                }

                // 记录
                var now = DateTime.Now;
                await _stockRepository.Record("Combine", command.Barcode, cell, command.Destination ?? cell, command.Operator, command.Tag, now, now, command.Lines);
            }
            //失败
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
