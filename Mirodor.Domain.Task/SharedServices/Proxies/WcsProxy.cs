namespace Mirodor.Domain.Task.SharedServices.Proxies;
using Task = System.Threading.Tasks.Task;

/// <summary>
/// Calls into the Wcs domain by name, like StockProxy, so method names and argument order must
/// match the Wcs side. SendOutput takes warehouse and locations as strings but the task as an int
/// id, and the other calls take that same int id.
/// </summary>
public sealed class WcsProxy
{
    private readonly IDomain _domain;

    public WcsProxy(IDomain domain)
    {
        _domain = domain;
    }

    /// <summary>
    /// 发送出库任务
    /// </summary>
    /// <param name="task">任务</param>
    /// <param name="warehouse">仓库编码</param>
    /// <param name="function">功能</param>
    /// <param name="priority">优先级</param>
    /// <param name="barcode">条码</param>
    /// <param name="original">起点</param>
    /// <param name="destination">终点</param>
    /// <param name="endWarehouse">终点仓库</param>
    /// <param name="timestamp">时间戳</param>
    /// <param name="operator">操作工</param>
    /// <returns></returns>
    public Task SendOutput(int task, string warehouse, int function, int priority, string barcode, string original, string destination, string endWarehouse, DateTime timestamp, int @operator) => _domain["Wcs"].Item2["SendOutput"].Invoke(task, warehouse, function, priority, barcode, original, destination, endWarehouse, timestamp, @operator);

    /// <summary>
    /// 删除WCS任务
    /// </summary>
    /// <param name="task">任务</param>
    /// <param name="message">信息</param>
    /// <returns></returns>
    public Task DeleteWcs(int task, string message) => _domain["Wcs"].Item2["DeleteWcs"].Invoke(task, message);

    /// <summary>
    /// 设置出库状态
    /// </summary>
    /// <param name="task">任务</param>
    /// <param name="status">状态</param>
    /// <returns></returns>
    public Task SetOutputStatus(int task, int status) => _domain["Wcs"].Item2["SetOutputStatus"].Invoke(task, status);

    /// <summary>
    /// 设置优先级
    /// </summary>
    /// <param name="task">任务ID</param>
    /// <param name="priority">优先级</param>
    /// <returns></returns>
    public Task SetPriority(int task, int priority) => _domain["Wcs"].Item2["SetPriority"].Invoke(task, priority);
}
