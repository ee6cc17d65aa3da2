/*
 * Enables or disables every stock line that matches the command's filters in one repository call,
 * and hands the resulting count back to the caller. An invalid command is only reported.
 */
using Mirodor.Domain.Stock.Commands;
using Mirodor.Domain.Stock.Repositories;

namespace Mirodor.Domain.Stock.CommandHandlers
{
    /// <summary>
    /// 设置条箱(物料)冻结：筛选条件选中的库存明细冻结（不可用）或解冻，输出涉及的托盘条码数。
    /// Every given filter must hold (material, batch, manufacturing and inbound date ranges with
    /// their last day included, barcode, supplier, barcode list).
    /// </summary>
    public sealed class PreSetQcStatusCommandHandler : CommandHandler<PreSetQcStatusCommand>
    {
        #region 构造函数
        private readonly ICommandBus _commandBus;
        private readonly IStockRepository _stockRepository;

        public PreSetQcStatusCommandHandler(ICommandBus commandBus, IStockRepository stockRepository)
        {
            _commandBus = commandBus;
            _stockRepository = stockRepository;
        }
        #endregion

        public override async Task Handle(PreSetQcStatusCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                // Unlike the serial-number freeze, a zero count is not notified here; it is simply
                // output.
                var count = await _stockRepository.SetEnabled(command.Enable, command.GoodsCode, command.Batch, command.ManufacturingDateFrom, command.ManufacturingDateTo,
                    command.InboundTimeFrom, command.InboundTimeTo, command.Barcode, command.Supplier, command.BarcodeList);
                // The count is whatever SetEnabled returns, output under the BarcodeCount key.
                Output(nameof(command.BarcodeCount), count);
            }
            //失败
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
