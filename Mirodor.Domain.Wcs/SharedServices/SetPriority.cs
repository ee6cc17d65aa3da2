using Mirodor.Domain.Wcs.Repositories;

namespace Mirodor.Domain.Wcs.SharedServices;

/// <summary>
/// Changes the priority of a task's control orders.
/// </summary>
public sealed class SetPriority
{
    private readonly IWcsRepository _wcsRepository;

    public SetPriority(IWcsRepository wcsRepository)
    {
        _wcsRepository = wcsRepository;
    }

    /// <summary>
    /// 设置优先级
    /// </summary>
    /// <param name="task">任务ID</param>
    /// <param name="priority">优先级</param>
    /// <returns></returns>
    public Task Handler(int task, int priority) => _wcsRepository.SetPriority(task, priority);
}
