/*
 * Appends one interface call record, passing the command's fields through unchanged; an invalid
 * command is only reported.
 */
using Mirodor.Domain.Stock.Commands;
using Mirodor.Domain.Stock.Repositories;

namespace Mirodor.Domain.Stock.CommandHandlers
{
    /// <summary>
    /// 接口记录：追加一条外部接口调用记录。The request time is the start time (now when none is
    /// given); the record counts as a success when RESULT is "Success".
    /// </summary>
    public sealed class InterfaceRecordCommandHandler : CommandHandler<InterfaceRecordCommand>
    {
        #region 构造函数
        private readonly ICommandBus _commandBus;
        private readonly IStockRepository _stockRepository;

        public InterfaceRecordCommandHandler(ICommandBus commandBus, IStockRepository stockRepository)
        {
            _commandBus = commandBus;
            _stockRepository = stockRepository;
        }
        #endregion

        public override async Task Handle(InterfaceRecordCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                // No value is filled in or converted here. Direction, method, barcode, times,
                // parameters, result and request number reach the repository exactly as received,
                // so any default for a missing time is left to the repository or the caller.
                await _stockRepository.AddInterfaceRecord(command.DIRECTION, command.METHOD, command.BARCODE, command.START_TIME, command.END_TIME,
                    command.PARAM_IN, command.PARAM_OUT, command.RESULT, command.CREATE_TIME, command.REQUEST_NO);
            }
            //失败
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
