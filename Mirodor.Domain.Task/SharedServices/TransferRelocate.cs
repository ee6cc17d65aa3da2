/*
 * Sends a TransferRelocateCommand for the given task id through the command bus, with the default
 * cancellation token.
 */
namespace Mirodor.Domain.Task.SharedServices;
using Task = System.Threading.Tasks.Task;

public sealed class TransferRelocate
{
    private readonly ICommandBus _commandBus;

    public TransferRelocate(ICommandBus commandBus)
    {
        _commandBus = commandBus;
    }

    public Task Handler(int id) => _commandBus.Execute(new Commands.TransferRelocateCommand
    {
        Id = id
    }, default);
}
