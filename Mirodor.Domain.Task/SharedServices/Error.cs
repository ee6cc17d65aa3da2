/*
 * Marks a task as failed after a barcode mismatch. parameters must start with the errorMessage:
 * prefix followed by the expected barcode; when a task with that barcode exists, an ErrorCommand
 * records a message naming both barcodes. A null, empty or unprefixed value does nothing.
 */
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Repositories;

namespace Mirodor.Domain.Task.SharedServices;
using Task = System.Threading.Tasks.Task;

public sealed class Error
{
    private readonly ICommandBus _commandBus;
    private readonly ITaskRepository _taskRepository;

    public Error(ICommandBus commandBus, ITaskRepository taskRepository)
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
                // The 13-character prefix is cut off, so "errorMessage:P001" looks up the task
                // with barcode P001.
                var task = await _taskRepository.GetTaskByBarcode(parameters[13..]);
                if (task != null)
                {
                    await _commandBus.Execute(new ErrorCommand
                    {
                        Id = task.Id,
                        Message = $"扫描条码{scanBarcode}与任务条码{parameters[13..]}不一致",
                    });
                }
            }
        }
    }
}
