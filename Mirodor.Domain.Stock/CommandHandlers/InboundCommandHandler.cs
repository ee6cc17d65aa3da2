/*
 * Puts a pallet into stock at the command's destination. It refuses a barcode whose cell is
 * already known, then creates the storage with the lines and full flag and writes an Inbound
 * record. Nothing is written when the pallet is refused.
 */
using Mirodor.Domain.Stock.Commands;
using Mirodor.Domain.Stock.Repositories;

namespace Mirodor.Domain.Stock.CommandHandlers
{
    /// <summary>
    /// 入库：托盘及其明细入库存，落位到目标位置，并记录。
    /// A pallet already placed somewhere is refused (lines are added by Combine); a pallet that is
    /// only registered by an apply-in gets these lines and the destination.
    /// </summary>
    public sealed class InboundCommandHandler : CommandHandler<InboundCommand>
    {
        #region 构造函数
        private readonly ICommandBus _commandBus;
        private readonly IStockRepository _stockRepository;

        public InboundCommandHandler(ICommandBus commandBus, IStockRepository stockRepository)
        {
            _commandBus = commandBus;
            _stockRepository = stockRepository;
        }
        #endregion

        public override async Task Handle(InboundCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                // The refusal rests only on the repository reporting a cell for the barcode; the
                // notification carries the barcode as its value.
                if (await _stockRepository.GetCell(command.Barcode) != null)
                {
                    await _commandBus.Notify(nameof(command.Barcode), $"托盘[{command.Barcode}]已有库存", command.Barcode, cancellationToken: cancellationToken);
                    return;
                }

                await _stockRepository.CreateStorage(command.Barcode, command.Destination, command.Full, null, null, command.Tag, command.Lines);

                // 记录
                var now = DateTime.Now;
                // The record has no source cell, since the pallet had none, and the lines are the
                // command's own.
                await _stockRepository.Record("Inbound", command.Barcode, null, command.Destination, command.Operator, command.Tag, now, now, command.Lines);
            }
            //失败
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
