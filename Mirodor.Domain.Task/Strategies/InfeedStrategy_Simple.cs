/*
 * Picks the inbound destination as the first free cell the warehouse repository returns for the
 * station's device, spec, pallet type and material.
 */
using Mirodor.Domain.Task.Repositories;

namespace Mirodor.Domain.Task.Strategies;

public sealed class InfeedStrategy_Simple : InfeedStrategy
{
    private readonly IWarehouseRepository _warehouseRepository;

    public InfeedStrategy_Simple(IWarehouseRepository warehouseRepository)
    {
        _warehouseRepository = warehouseRepository;
    }

    public override async Task<Models.Cell> AutoDestination(string pallet, Models.Station original, int? spec, int? goodsid)
    {
        // A null candidate list and an empty one both yield null.
        return (await _warehouseRepository.GetFreeCell(original.Device, spec, pallet, goodsid))?.FirstOrDefault();
    }
}
