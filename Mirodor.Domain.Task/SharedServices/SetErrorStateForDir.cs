/*
 * Changes a task's status by barcode by delegating straight to the task repository's
 * SetErrorStatus, passing the state and message unchanged. Nothing is looked up or checked here,
 * so the handling of unknown barcodes rests with the repository.
 */
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Repositories;

namespace Mirodor.Domain.Task.SharedServices;
using Task = System.Threading.Tasks.Task;

public sealed class SetErrorStateForDir
{
    private readonly ICommandBus _commandBus;

    private readonly ITaskRepository _taskRepository;
    public SetErrorStateForDir(ICommandBus commandBus, ITaskRepository taskRepository)
    {
        _commandBus = commandBus;

        _taskRepository = taskRepository;
    }

    /// <summary>
    /// 通过条码等信息修改状态
    /// </summary>
    /// <param name="barcode">条码</param>
    /// <param name="taskState">任务状态</param>
    /// <param name="message">提示语</param>
    /// <returns></returns>
    public async Task Handler(string barcode, string taskState, string message)
    {
        await _taskRepository.SetErrorStatus(barcode, taskState, message);
    }
}
