/*
 * Deletes interface records older than a cutoff worked out from the command's month count, and
 * logs how many were removed.
 */
using Mirodor.Domain.Stock.Commands;
using Mirodor.Domain.Stock.Repositories;
using Microsoft.Extensions.Logging;

namespace Mirodor.Domain.Stock.CommandHandlers
{
    /// <summary>
    /// 清除记录：删除创建时间早于若干月以前的接口记录。The month count is taken as a size, so 3
    /// and -3 both keep the last three months.
    /// </summary>
    public sealed class ClearRecordCommandHandler : CommandHandler<ClearRecordCommand>
    {
        #region 构造函数
        private readonly ICommandBus _commandBus;
        private readonly IStockRepository _stockRepository;
        private readonly ILogger<ClearRecordCommandHandler> _logger;

        public ClearRecordCommandHandler(ICommandBus commandBus, IStockRepository stockRepository, ILogger<ClearRecordCommandHandler> logger)
        {
            _commandBus = commandBus;
            _stockRepository = stockRepository;
            _logger = logger;
        }
        #endregion

        public override async Task Handle(ClearRecordCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                // Example: AddMonth 6 or -6 gives now minus six months. AddMonth 0 gives now, so
                // every record created before this moment is removed.
                var before = DateTime.Now.AddMonths(-Math.Abs(command.AddMonth));
                var count = await _stockRepository.ClearInterfaceRecords(before);
                // Nothing is notified on success; the count returned by the repository reaches
                // only the log.
                _logger.LogInformation("清除接口记录：{Before}以前{Count}条。", before, count);
            }
            //失败
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
