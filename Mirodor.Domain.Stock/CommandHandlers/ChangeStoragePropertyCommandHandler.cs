/*
 * Freezes or unfreezes stock lines by serial number with a single repository update, and reports
 * when nothing matched.
 */
using Mirodor.Domain.Stock.Commands;
using Mirodor.Domain.Stock.Repositories;

namespace Mirodor.Domain.Stock.CommandHandlers
{
    /// <summary>
    /// 修改库存属性：序列号（条箱批次）的库存明细按冻结状态冻结（"1"）或解冻（"0"）。
    /// </summary>
    public sealed class ChangeStoragePropertyCommandHandler : CommandHandler<ChangeStoragePropertyCommand>
    {
        #region 构造函数
        private readonly ICommandBus _commandBus;
        private readonly IStockRepository _stockRepository;

        public ChangeStoragePropertyCommandHandler(ICommandBus commandBus, IStockRepository stockRepository)
        {
            _commandBus = commandBus;
            _stockRepository = stockRepository;
        }
        #endregion

        public override async Task Handle(ChangeStoragePropertyCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                // Only "1" freezes; any other status, null included, enables the lines. The serial
                // number goes in the slot that PreSetQcStatus fills with its Batch filter, and
                // every other filter is null.
                var count = await _stockRepository.SetEnabled(command.FreezenStatus != "1", null, command.Serialno, null, null, null, null, null, null, null);
                // A zero count means no line carried that serial number, so nothing changed.
                if (count == 0)
                {
                    await _commandBus.Notify(nameof(command.Serialno), $"序列号[{command.Serialno}]没有库存", command.Serialno, cancellationToken: cancellationToken);
                }
            }
            //失败
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
