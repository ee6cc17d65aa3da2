using Mirodor.Domain.Wcs.Repositories;

namespace Mirodor.Domain.Wcs.SharedServices;

/// <summary>
/// Tells the WCS a task's state through its control orders. This program wrote it, so it is not
/// synced back to the task.
/// </summary>
public sealed class SetOutputStatus
{
    private readonly IWcsRepository _wcsRepository;

    public SetOutputStatus(IWcsRepository wcsRepository)
    {
        _wcsRepository = wcsRepository;
    }

    /// <summary>
    /// 设置出库状态
    /// </summary>
    /// <param name="task">任务</param>
    /// <param name="status">状态，a TaskState value</param>
    /// <returns></returns>
    public Task Handler(int task, int status) => _wcsRepository.SetOutputStatus(task, status);
}
