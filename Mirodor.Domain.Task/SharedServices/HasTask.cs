/*
 * Forwards a barcode with origin and destination groups to the task repository's HasTask query and
 * returns its answer unchanged.
 */
namespace Mirodor.Domain.Task.SharedServices;

public sealed class HasTask
{
    private readonly Repositories.ITaskRepository _taskRepository;

    public HasTask(Repositories.ITaskRepository taskRepository)
    {
        _taskRepository = taskRepository;
    }

    public Task<bool> Handler(string barcode, string originalGroup, string destinationGroup) => _taskRepository.HasTask(barcode, originalGroup, destinationGroup);
}
