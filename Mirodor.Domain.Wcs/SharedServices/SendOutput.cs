using Mirodor.Domain.Wcs.Models;
using Mirodor.Domain.Wcs.Repositories;

namespace Mirodor.Domain.Wcs.SharedServices;

/// <summary>
/// Writes a new control order for the WCS. The direction comes from the function table.
/// </summary>
public sealed class SendOutput
{
    private readonly IWcsRepository _wcsRepository;

    public SendOutput(IWcsRepository wcsRepository)
    {
        _wcsRepository = wcsRepository;
    }

    /// <summary>
    /// 发送出库任务
    /// </summary>
    /// <param name="task">任务，0 for a pass-move</param>
    /// <param name="warehouse">仓库编码</param>
    /// <param name="function">功能：1 入库，2 出库，3 移库，4 过站</param>
    /// <param name="priority">优先级</param>
    /// <param name="barcode">条码</param>
    /// <param name="original">起点设备</param>
    /// <param name="destination">终点设备</param>
    /// <param name="endWarehouse">终点仓库</param>
    /// <param name="timestamp">时间戳</param>
    /// <param name="operator">操作工</param>
    /// <returns></returns>
    public Task Handler(int task, string warehouse, int function, int priority, string barcode, string original, string destination, string endWarehouse, DateTime timestamp, int @operator) =>
        _wcsRepository.CreateOutput(task, warehouse, function, WcsFunction.All[function].Direction, priority, barcode, original, destination, endWarehouse, timestamp, @operator);
}
