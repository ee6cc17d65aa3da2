/*
 * Sets a task's state, message and type through a SetTaskStateCommand. The task is named by a
 * positive id or, when the id is zero or negative, by looking up its barcode in the task
 * repository.
 */
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Repositories;

namespace Mirodor.Domain.Task.SharedServices;
using Task = System.Threading.Tasks.Task;

public sealed class SetTaskState
{
    private readonly ICommandBus _commandBus;
    private readonly ITaskRepository _taskRepository;

    public SetTaskState(ICommandBus commandBus, ITaskRepository taskRepository)
    {
        _commandBus = commandBus;
        _taskRepository = taskRepository;
    }

    /// <summary>
    /// 通过条码等信息修改状态
    /// </summary>
    /// <param name="taskId">任务ID</param>
    /// <param name="barcode">条码</param>
    /// <param name="taskState">任务状态</param>
    /// <param name="message">提示语</param>
    /// <param name="type">类型</param>
    /// <returns></returns>
    public async Task Handler(int taskId,string barcode, string taskState, string message,string type)
    {
        // Example: taskId 0 with barcode B1 takes the id of B1's task, while taskId 7 skips the
        // lookup.
        if (taskId <= 0)
        {

            // A lookup failure is notified and no command is sent.
            try
            {
                var task = await _taskRepository.GetTaskByBarcode(barcode);
                if (task != null)
                {

                    // If no task has the barcode, taskId keeps its non-positive value and the
                    // command is still sent with it.
                    taskId = task.Id;
                }

            }
            catch (Exception ex)
            {
                await _commandBus.Notify(nameof(barcode), ex.Message);
                return;
            }
        }
        await _commandBus.Execute(new SetTaskStateCommand
        {
            Id = taskId,
            State = taskState,
            Message = message,
            Type = type
        });
    }
}
