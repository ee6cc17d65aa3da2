/*
 * Base for strategies choosing a destination cell for a pallet at a station.
 */
namespace Mirodor.Domain.Task.Strategies;

public abstract class InfeedStrategy
{
    public abstract Task<Models.Cell> AutoDestination(string pallet, Models.Station original, int? spec,int? goodsid);
}
