/*
 * Records a scan report by creating a task of type Report for a barcode and returning the id the
 * repository assigns. The task is written straight to the repository; no command goes through the
 * bus.
 */
using Mirodor.Domain.Task.Enums;
using Mirodor.Domain.Task.Models;
using Mirodor.Domain.Task.Repositories;

namespace Mirodor.Domain.Task.SharedServices;

public sealed class Report
{
    private readonly ICommandBus _commandBus;
    private readonly ITaskRepository _taskRepository;

    public Report(ICommandBus commandBus, ITaskRepository taskRepository)
    {
        _commandBus = commandBus;
        _taskRepository = taskRepository;
    }

    /// <summary>
    /// 扫描条码
    /// </summary>
    /// <param name="tag">标签</param>
    /// <param name="barcode">条码</param>
    /// <param name="destination">目的地</param>
    /// <param name="operator">操作工</param>
    /// <returns>任务ID</returns>
    public async Task<int> Handler(string tag, string barcode, int destination, int @operator)
    {

         // The destination argument is stored as the task's Original, and the timestamp uses local
         // time.
         var task = new Models.Task
                {
                    Type = TaskType.Report,
                    Tag = tag,
                    Barcode = barcode,
                    Original = destination,
                    Timestamp = DateTime.Now,
                    Operator = @operator
                };

               return await _taskRepository.CreateTask(task);
    }
}
