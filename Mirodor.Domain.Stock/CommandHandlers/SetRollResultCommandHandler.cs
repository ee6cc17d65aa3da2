/*
 * Sets the quality state of all stock lines in a batch from a roller-line result, and reports when
 * the batch has no stock.
 */
using Mirodor.Domain.Stock.Commands;
using Mirodor.Domain.Stock.Repositories;

namespace Mirodor.Domain.Stock.CommandHandlers
{
    /// <summary>
    /// 滚筒线结果回传（单据质检）：该批次的库存明细按结果编码设置质检状态，"0" 为合格（ok），
    /// 其他为不合格（ng），提示语记为明细备注。
    /// </summary>
    public sealed class SetRollResultCommandHandler : CommandHandler<SetRollResultCommand>
    {
        #region 构造函数
        private readonly ICommandBus _commandBus;
        private readonly IStockRepository _stockRepository;

        public SetRollResultCommandHandler(ICommandBus commandBus, IStockRepository stockRepository)
        {
            _commandBus = commandBus;
            _stockRepository = stockRepository;
        }
        #endregion

        public override async Task Handle(SetRollResultCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                // Only the exact code "0" gives ok; any other code, null or empty included, gives
                // ng. The message is stored along with the state.
                var count = await _stockRepository.SetQualityState(command.BatchNo, command.Code == "0" ? "ok" : "ng", command.Message);
                // Zero means no line had that batch number, so nothing was changed.
                if (count == 0)
                {
                    await _commandBus.Notify(nameof(command.BatchNo), $"批次[{command.BatchNo}]没有库存", command.BatchNo, cancellationToken: cancellationToken);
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
