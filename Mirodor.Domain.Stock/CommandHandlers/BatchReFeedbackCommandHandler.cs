/*
 * Re-sends recorded error feedback to the WMS service one id at a time. Each id is looked up in
 * the stock repository and re-sent through WmsAPIService with its stored method, input, barcode
 * and request number, and the outcome is written back before the next id is taken. Problems are
 * reported through the command bus instead of stopping the loop, so one bad id does not hold up
 * the rest; an invalid command only reports its validation result.
 */
using Mirodor.Domain.Stock.Commands;
using Mirodor.Domain.Stock.Repositories;
using Mirodor.Infrastructure.Soap.Drameza;

namespace Mirodor.Domain.Stock.CommandHandlers
{
    /// <summary>
    /// 重新发送芯片入库任务：错误反馈按记录的接口和入参重新上报 HiWMS，记下结果与次数。
    /// Feedback already re-sent with success is skipped; an unknown id or a refused re-send is
    /// notified and the other ids still go out.
    /// </summary>
    public sealed class BatchReFeedbackCommandHandler : CommandHandler<BatchReFeedbackCommand>
    {
        #region 构造函数
        private readonly ICommandBus _commandBus;
        private readonly IStockRepository _stockRepository;
        private readonly WmsAPIService _wmsService;

        public BatchReFeedbackCommandHandler(ICommandBus commandBus, IStockRepository stockRepository, WmsAPIService wmsService)
        {
            _commandBus = commandBus;
            _stockRepository = stockRepository;
            _wmsService = wmsService;
        }
        #endregion

        public override async Task Handle(BatchReFeedbackCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                foreach (var id in command.idList)
                {
                    var feedback = await _stockRepository.GetErrorFeedback(id);
                    if (feedback == null)
                    {
                        await _commandBus.Notify(nameof(command.idList), $"错误反馈[{id}]不存在", id, cancellationToken: cancellationToken);
                        continue;
                    }
                    // The comparison is exact and case-sensitive, so any other stored result,
                    // including null, is re-sent.
                    if (feedback.Value.Result == "Success") continue;

                    var result = await _wmsService.Resend(feedback.Value.Method, feedback.Value.ParamIn, feedback.Value.Barcode, feedback.Value.RequestNo);
                    // The outcome is stored whether or not the re-send worked. It keeps the reply
                    // body, or the message when the reply has none, and the local time of the
                    // attempt.
                    await _stockRepository.UpdateErrorFeedback(id, result.Success, result.ParamOut ?? result.Message, DateTime.Now);
                    if (!result.Success)
                    {
                        // This is reported only after the failed attempt has been stored, so the
                        // record is already updated when the notification goes out.
                        await _commandBus.Notify(nameof(command.idList), $"错误反馈[{id}]重发失败：{result.Message}", id, cancellationToken: cancellationToken);
                    }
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
