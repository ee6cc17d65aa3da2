/*
 * Plans a move for the pallet in a cell. It reads the cell's barcode and stock spec, interprets
 * the barcode into a pallet type, reads the stored material, and picks a free cell in the same
 * laneway.
 */
using Mirodor.Domain.Task.Repositories;
using Mirodor.Infrastructure.Configuration;

namespace Mirodor.Domain.Task.Strategies;

public sealed class AvertStrategy_Simple : AvertStrategy
{
    private readonly IWarehouseRepository _warehouseRepository;
    private readonly BarcodeInterpreter _barcodeInterpreter;
    private readonly SharedServices.Proxies.StockProxy _stockProxy;

    public AvertStrategy_Simple(IWarehouseRepository warehouseRepository, BarcodeInterpreter barcodeInterpreter, 
        SharedServices.Proxies.StockProxy stockProxy)
    {
        _warehouseRepository = warehouseRepository;
        _barcodeInterpreter = barcodeInterpreter;
        _stockProxy = stockProxy;
    }

    public override async Task<Commands.TransferCommand> AutoCommand(Models.Cell cell)
    {
        var barcode = await _stockProxy.GetBarcode(cell.Id);
        if (barcode == null)
        {
            // A cell with no barcode yields a TransferCommand with no barcode or destination.
            return new Commands.TransferCommand();
        }

        // The stock spec wins; the cell's own Spec is used only when the stock has none.
        var spec = await _stockProxy.GetSpec(barcode) ?? cell.Spec;
        var pallet = await _barcodeInterpreter.Interpret(barcode);
        var material = await _stockProxy.GetStorageMaterial(barcode);
        // Takes the deepest free cell first, then the lowest row and column: candidates (Deep 1,
        // Row 1) and (Deep 2, Row 4) give the Deep 2 cell.
        var destination = (await _warehouseRepository.GetFreeCell(cell.Laneway, spec, pallet, material)).OrderByDescending(c => c.Deep).ThenBy(r => r.Row).ThenBy(r => r.Column).FirstOrDefault();

        // With no free cell, Destination is null and Warehouse is 0.
        return new Commands.TransferCommand
        {
            Barcode = barcode,
            Destination = destination,
            Warehouse = destination == null ? 0 : destination.Warehouse
        };
    }
}
