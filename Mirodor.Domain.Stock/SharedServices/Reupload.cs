using Mirodor.Domain.Stock.Repositories;
using Mirodor.Infrastructure.Soap.Drameza;

namespace Mirodor.Domain.Stock.SharedServices;

/// <summary>
/// 补报：任务的入库或出库再反馈 HiWMS（反馈状态 "1" 开始、"2" 完成、"3" 取消），返回 HiWMS 的提示语。
/// The task's request number comes in the tag slot. A task without one was not asked for by
/// HiWMS and is not reported. A failed report is kept in T_ERROR_FEEDBACK for BatchReFeedback;
/// the callers (cancel, state change) go on, so it is not notified.
/// </summary>
public sealed class Reupload
{
    private readonly IStockRepository _stockRepository;
    private readonly WmsAPIService _wmsService;

    public Reupload(IStockRepository stockRepository, WmsAPIService wmsService)
    {
        _stockRepository = stockRepository;
        _wmsService = wmsService;
    }

    public async Task<string> Handler(string transaction, string barcode, string tag, string feedbackStatus)
    {
        if (string.IsNullOrEmpty(tag)) return $"托盘[{barcode}]没有申请编号，无需上报";
        var start = DateTime.Now;
        var result = await _wmsService.Feedback(transaction, barcode, tag, feedbackStatus);
        if (!result.Success)
        {
            await _stockRepository.AddErrorFeedback(WmsAPIService.FeedbackMethod, tag, barcode, result.ParamIn, result.ParamOut ?? result.Message, start);
        }
        return result.Message;
    }
}
