using Mirodor.Infrastructure.Soap.AGV;
using Newtonsoft.Json.Linq;

namespace Mirodor.Domain.Stock.SharedServices;

/// <summary>
/// 派車：托盘到达 AGV 站台后，派 AGV 把它搬到任务标签里的槽道口（slTarget）。标签 isAgv 为 "0"
/// （人工取消 AGV）时不派车。调度系统拒绝或不可达时通知任务状态 AgvFail。
/// </summary>
public sealed class SendAGV
{
    private readonly ICommandBus _commandBus;
    private readonly AgvService _agvService;

    public SendAGV(ICommandBus commandBus, AgvService agvService)
    {
        _commandBus = commandBus;
        _agvService = agvService;
    }

    public async Task Handler(string barcode, string tag, int destination)
    {
        // A tag that is not JSON (e.g. "@Avert") names no target: the dispatcher refuses it.
        JObject tagObj = null;
        try { tagObj = string.IsNullOrEmpty(tag) ? null : JObject.Parse(tag); } catch (Newtonsoft.Json.JsonException) { }
        if (tagObj?.SelectToken("isAgv")?.ToString() == "0") return;

        var target = tagObj?.SelectToken("slTarget")?.ToString();
        var requestNo = tagObj?.SelectToken("requestNo")?.ToString();
        var result = await _agvService.Dispatch(barcode, destination.ToString(), target, requestNo);
        if (!result.Success)
        {
            await _commandBus.Notify("TaskState", $"AGV派车失败：{result.Message}", "AgvFail");
        }
    }
}
