/*
 * Handles a barcode mismatch by changing the task's state: parameters of the form errorMessage:
 * plus the expected barcode select the task, and a SetTaskStateCommand sets it to ScanError with
 * type TaskWcs and a message naming both barcodes.
 */
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Repositories;

namespace Mirodor.Domain.Task.SharedServices;
using Task = System.Threading.Tasks.Task;

public sealed class ScanError
{
    private readonly ICommandBus _commandBus;
    private readonly ITaskRepository _taskRepository;

    public ScanError(ICommandBus commandBus, ITaskRepository taskRepository)
    {
        _commandBus = commandBus;
        _taskRepository = taskRepository;
    }

    /// <summary>
    /// 设定错误状态
    /// </summary>
    /// <param name="scanBarcode">扫描条码</param>
    /// <param name="parameters">参数</param>
    public async Task Handler(string scanBarcode, string parameters)
    {
        if (!string.IsNullOrEmpty(parameters))
        {
            if (parameters.StartsWith("errorMessage:"))
            {
                // Text after the 13-character prefix is the task barcode, so "errorMessage:P001"
                // gives P001; a null, empty or unprefixed value, or no matching task, sends
                // nothing.
                var task = await _taskRepository.GetTaskByBarcode(parameters[13..]);
                if (task != null)
                {
                    await _commandBus.Execute(new SetTaskStateCommand
                    {
                        Id = task.Id,
                        Message = $"扫描条码{scanBarcode}与任务条码{parameters[13..]}不一致",
                        State = "ScanError",
                        Type = "TaskWcs"
                    });
                }
            }
        }
    }
}
