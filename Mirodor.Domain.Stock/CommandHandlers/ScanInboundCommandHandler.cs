/*
 * Puts a scanned pallet into stock at its destination with a fresh request number, writes a
 * ScanInbound record, and hands the number back through Tag. A barcode that already has a cell is
 * refused before any write.
 */
using Mirodor.Domain.Stock.Commands;
using Mirodor.Domain.Stock.Repositories;

namespace Mirodor.Domain.Stock.CommandHandlers
{
    /// <summary>
    /// 扫描入库：托盘及其明细入库存并记录，申请编号写回 Tag。
    /// The request id is kept as the stock's request number, so the records of the pallet carry it.
    /// </summary>
    public sealed class ScanInboundCommandHandler : CommandHandler<ScanInboundCommand>
    {
        #region 构造函数
        private readonly ICommandBus _commandBus;
        private readonly IStockRepository _stockRepository;

        public ScanInboundCommandHandler(ICommandBus commandBus, IStockRepository stockRepository)
        {
            _commandBus = commandBus;
            _stockRepository = stockRepository;
        }
        #endregion

        public override async Task Handle(ScanInboundCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                if (await _stockRepository.GetCell(command.Barcode) != null)
                {
                    await _commandBus.Notify(nameof(command.Barcode), $"托盘[{command.Barcode}]已有库存", command.Barcode, cancellationToken: cancellationToken);
                    return;
                }

                var now = DateTime.Now;
                // The number is always generated here from "IN" and the current time to the
                // millisecond; unlike the apply-in handler, no caller number is taken.
                var requestId = $"IN{now:yyyyMMddHHmmssfff}";
                await _stockRepository.CreateStorage(command.Barcode, command.Destination, command.Full, null, requestId, command.Tag, command.Lines);

                // 记录
                await _stockRepository.Record("ScanInbound", command.Barcode, null, command.Destination, command.Operator, command.Tag, now, now, command.Lines);

                // The storage and record were written with the caller's tag, so only this output
                // carries the request number under the Tag key.
                Output(nameof(command.Tag), requestId);
            }
            //失败
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
