namespace Mirodor.Domain.Task.SharedServices;
using Task = System.Threading.Tasks.Task;

/// <summary>
/// Forwards an inbound request as an InfeedCommand with every value unchanged. original and
/// destination are dynamic, so a value the command can't hold fails only at run time.
/// </summary>
public sealed class Infeed
{
    private readonly ICommandBus _commandBus;

    public Infeed(ICommandBus commandBus)
    {
        _commandBus = commandBus;
    }

    /// <summary>
    /// 入库指令
    /// </summary>
    /// <param name="warehouse"></param>
    /// <param name="barcode"></param>
    /// <param name="spec"></param>
    /// <param name="original"></param>
    /// <param name="destination"></param>
    /// <param name="priority"></param>
    /// <param name="operator"></param>
    /// <param name="tag"></param>
    /// <param name="previous"></param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public Task Handler(int warehouse, string barcode, int? spec, dynamic original, dynamic destination, int? priority, int @operator, string tag, int? previous, string parameters) => _commandBus.Execute(new Commands.InfeedCommand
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
    }, default);
}
