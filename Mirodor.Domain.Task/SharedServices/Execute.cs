/*
 * Sends an ExecuteCommand for the given task id through the command bus, with the default
 * cancellation token.
 */
namespace Mirodor.Domain.Task.SharedServices;
using Task = System.Threading.Tasks.Task;

public sealed class Execute
{
    private readonly ICommandBus _commandBus;

    public Execute(ICommandBus commandBus)
    {
        _commandBus = commandBus;
    }

    public Task Handler(int id) => _commandBus.Execute(new Commands.ExecuteCommand
    {
        Id = id
    }, default);
}
