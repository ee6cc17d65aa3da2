/*
 * Reports a roll result to HiWMS through WmsAPIService and stores any failure for a later resend.
 * The start time is taken before the call, so an error record shows when the attempt began. The
 * HiWMS message is returned whether or not the call succeeded.
 */
using Mirodor.Domain.Stock.Repositories;
using Mirodor.Infrastructure.Soap.Drameza;

namespace Mirodor.Domain.Stock.SharedServices;

/// <summary>
/// 滚筒提示：向 HiWMS 下发托盘的滚筒执行结果，返回其提示语；失败时记入错误反馈待重发。
/// </summary>
public sealed class SetRollResult
{
    private readonly IStockRepository _stockRepository;
    private readonly WmsAPIService _wmsService;

    public SetRollResult(IStockRepository stockRepository, WmsAPIService wmsService)
    {
        _stockRepository = stockRepository;
        _wmsService = wmsService;
    }

    public async Task<string> Handler(string barcode, string code, string message, int @operator)
    {
        var start = DateTime.Now;
        var result = await _wmsService.RollResult(barcode, code, message, @operator);
        if (!result.Success)
        {
            // Roll results have no request number, so null fills that slot. ParamOut falls back to
            // the message when the service returned none.
            await _stockRepository.AddErrorFeedback(WmsAPIService.RollResultMethod, null, barcode, result.ParamIn, result.ParamOut ?? result.Message, start);
        }
        return result.Message;
    }
}
