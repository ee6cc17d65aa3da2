/*
 * Wraps a barcode and a dynamic origin in a BypassEmptyCommand and executes it; original is bound
 * at run time, so type mismatches surface only then.
 */
namespace Mirodor.Domain.Task.SharedServices;
using Task = System.Threading.Tasks.Task;

public sealed class BypassEmpty
{
    private readonly ICommandBus _commandBus;

    public BypassEmpty(ICommandBus commandBus)
    {
        _commandBus = commandBus;
    }

    public Task Handler(string barcode, dynamic original) => _commandBus.Execute(new Commands.BypassEmptyCommand
    {
        Barcode = barcode,
        Original = original
    }, default);
}
