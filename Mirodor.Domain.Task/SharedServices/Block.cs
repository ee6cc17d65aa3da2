/*
 * Turns a task id and message into a BlockCommand and dispatches it through the command bus
 * without a cancellation token.
 */
namespace Mirodor.Domain.Task.SharedServices;
using Task = System.Threading.Tasks.Task;

public sealed class Block
{
    private readonly ICommandBus _commandBus;

    public Block(ICommandBus commandBus)
    {
        _commandBus = commandBus;
    }

    public Task Handler(int id, string message) => _commandBus.Execute(new Commands.BlockCommand
    {
        Id = id,
        Message = message,
    }, default);
}
