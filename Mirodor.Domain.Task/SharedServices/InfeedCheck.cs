/*
 * Turns one inbound check call into an InfeedCheckCommand on the command bus, copying every
 * argument as given.
 */
namespace Mirodor.Domain.Task.SharedServices;
using Task = System.Threading.Tasks.Task;

public sealed class InfeedCheck
{
    private readonly ICommandBus _commandBus;

    public InfeedCheck(ICommandBus commandBus)
    {
        _commandBus = commandBus;
    }

    /// <summary>
    /// original and destination are dynamic, so a value the command's properties can't hold fails
    /// only at run time, when the command is built.
    /// </summary>
    public async Task Handler(int warehouse, string barcode, int? spec, dynamic original, dynamic destination, int? priority, int @operator, string tag, int? previous, string parameters)
    {
        // Carries the same fields as Infeed but sends an InfeedCheckCommand, and awaits it here.
        await _commandBus.Execute(new Commands.InfeedCheckCommand
        {
            Warehouse = warehouse,
            Barcode = barcode,
            Spec = spec,
            Original = original,
            Destination = destination,
            Priority = priority,
            Operator = @operator,
            Tag = tag,
            Previous = previous,
            Parameters = parameters,
        });
    }
}
