/*
 * Turns a whole-pallet outbound request into an OutboundCommand and hands it to the command bus.
 * This class only builds the command, and no result is returned beyond completion.
 */
using Mirodor.Domain.Stock.Commands;

namespace Mirodor.Domain.Stock.SharedServices;

/// <summary>
/// 出库申请：整托出库。
/// </summary>
public sealed class OutboundForPallet
{
    private readonly ICommandBus _commandBus;

    public OutboundForPallet(ICommandBus commandBus)
    {
        _commandBus = commandBus;
    }

    public Task Handler(string barcode, int @operator, string tag) =>
        _commandBus.Execute(new OutboundCommand { Barcode = barcode, Operator = @operator, Tag = tag });
}
