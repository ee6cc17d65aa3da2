/*
 * Deletes the task carrying a barcode, finding it through the task repository before deleting by
 * id.
 */
using Mirodor.Domain.Task.Repositories;

namespace Mirodor.Domain.Task.SharedServices;
using Task = System.Threading.Tasks.Task;

public sealed class DeleteTask
{
    private readonly ITaskRepository _taskRepository;

    public DeleteTask(ITaskRepository taskRepository)
    {
        _taskRepository = taskRepository;
    }

    /// <summary>
    /// 删除任务
    /// </summary>
    /// <param name="barcode">条码</param>
    /// <returns></returns>
    public async Task Handler(string barcode)
    {
        var task = await _taskRepository.GetTaskByBarcode(barcode);
        // A missing task or one with a non-positive id is skipped silently, so deleting the same
        // barcode twice does nothing the second time.
        if (task != null && task.Id > 0)
        {
            await _taskRepository.DeleteTask(task.Id);
        }
    }

}
