using Mirodor.Domain.Stock.Repositories;
using Mirodor.Infrastructure.Soap.Drameza;

namespace Mirodor.Domain.Stock.SharedServices;

/// <summary>
/// 出库上报：任务完成后向 HiWMS 反馈出库。HiWMS 拒绝或不可达时记入错误反馈（BatchReFeedback 重发），
/// 并通知任务状态 WmsResultFail。
/// A task without a request number was not asked for by HiWMS and is not reported. While a failed
/// report of the same request and pallet waits for re-feedback, completing the task again does not
/// report it a second time, so the task can be completed by hand.
/// </summary>
public sealed class SendOutToHiWMS
{
    private readonly ICommandBus _commandBus;
    private readonly IStockRepository _stockRepository;
    private readonly WmsAPIService _wmsService;

    public SendOutToHiWMS(ICommandBus commandBus, IStockRepository stockRepository, WmsAPIService wmsService)
    {
        _commandBus = commandBus;
        _stockRepository = stockRepository;
        _wmsService = wmsService;
    }

    public async Task Handler(string transaction, string barcode, string requestNo, string feedbackStatus)
    {
        if (string.IsNullOrEmpty(requestNo)) return;
        if (await _stockRepository.HasErrorFeedback(WmsAPIService.FeedbackMethod, requestNo, barcode)) return;

        var start = DateTime.Now;
        var result = await _wmsService.Feedback(transaction, barcode, requestNo, feedbackStatus);
        if (!result.Success)
        {
            await _stockRepository.AddErrorFeedback(WmsAPIService.FeedbackMethod, requestNo, barcode, result.ParamIn, result.ParamOut ?? result.Message, start);
            await _commandBus.Notify("TaskState", $"HiWMS出库上报失败：{result.Message}", "WmsResultFail");
        }
    }
}
