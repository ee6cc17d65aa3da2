namespace Mirodor.Domain.Task.SharedServices;
using Task = System.Threading.Tasks.Task;

public sealed class BypassMivelor
{
    private readonly ICommandBus _commandBus;

    public BypassMivelor(ICommandBus commandBus)
    {
        _commandBus = commandBus;
    }

    /// <summary>
    /// Same shape as BypassEmpty but sends BypassMivelorCommand. original is converted at run time.
    /// </summary>
    public Task Handler(string barcode, dynamic original) => _commandBus.Execute(new Commands.BypassMivelorCommand
    {
        Barcode = barcode,
        Original = original
    }, default);
}
