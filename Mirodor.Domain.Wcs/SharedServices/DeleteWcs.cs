using Microsoft.Extensions.Logging;
using Mirodor.Domain.Wcs.Repositories;

namespace Mirodor.Domain.Wcs.SharedServices;

/// <summary>
/// Removes a task's control orders, so the WCS no longer sees them.
/// </summary>
public sealed class DeleteWcs
{
    private readonly ILogger<DeleteWcs> _logger;
    private readonly IWcsRepository _wcsRepository;

    public DeleteWcs(ILogger<DeleteWcs> logger, IWcsRepository wcsRepository)
    {
        _logger = logger;
        _wcsRepository = wcsRepository;
    }

    /// <summary>
    /// 删除WCS任务
    /// </summary>
    /// <param name="task">任务</param>
    /// <param name="message">信息</param>
    /// <returns></returns>
    public async Task Handler(int task, string message)
    {
        var count = await _wcsRepository.DeleteOutput(task);
        _logger.LogInformation("删除WCS任务：任务[{Task}]，指令{Count}条，原因[{Message}]", task, count, message);
    }
}
