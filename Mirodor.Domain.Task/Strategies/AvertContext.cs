/*
 * Holds one AvertStrategy of type T and forwards AutoCommand to it. T is built by reflection from
 * its first public constructor, with each parameter resolved from the service provider.
 */
namespace Mirodor.Domain.Task.Strategies;

public sealed class AvertContext<T> where T : AvertStrategy
{
    private readonly T _strategy;

    public AvertContext(IServiceProvider serviceProvider)
    {
        _strategy = Activator.CreateInstance(typeof(T),
            typeof(T).GetConstructors().First().GetParameters().Select(p => serviceProvider.GetService(p.ParameterType)).ToArray()) as T;
    }

    public Task<Commands.TransferCommand> AutoCommand(Models.Cell cell) => _strategy.AutoCommand(cell);
}
