/*
 * Creates an InfeedStrategy of type T by reflection, filling its first public constructor's
 * parameters from the service provider, and forwards AutoDestination calls to it. Parameters the
 * provider cannot supply are passed as null.
 */
namespace Mirodor.Domain.Task.Strategies;

public sealed class InfeedContext<T> where T : InfeedStrategy
{
    private readonly T _strategy;

    public InfeedContext(IServiceProvider serviceProvider)
    {
        _strategy = Activator.CreateInstance(typeof(T),
            typeof(T).GetConstructors().First().GetParameters().Select(p => serviceProvider.GetService(p.ParameterType)).ToArray()) as T;
    }

    public Task<Models.Cell> AutoDestination(string pallet, Models.Station original, int? spec, int? goodsid) => _strategy.AutoDestination(pallet, original, spec, goodsid);
}
