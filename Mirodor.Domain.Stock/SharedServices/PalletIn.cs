/*
 * Wraps an inbound request as a PalletInCommand with exactly one stock line, holding the given
 * material at quantity 1, and sends it through the command bus. The task returned completes when
 * the bus's Execute completes, and no other result comes back.
 */
using Mirodor.Domain.Stock.Commands;
using Mirodor.Domain.Stock.Models;

namespace Mirodor.Domain.Stock.SharedServices;

/// <summary>
/// 入库申请：托盘（一个该物料）在目标地点入库存，例如登记未知的空托盘。
/// </summary>
public sealed class PalletIn
{
    private readonly ICommandBus _commandBus;

    public PalletIn(ICommandBus commandBus)
    {
        _commandBus = commandBus;
    }

    public Task Handler(string barcode, int destination, int material, int @operator, string tag) =>
        _commandBus.Execute(new PalletInCommand
        {
            Barcode = barcode,
            Destination = destination,
            Lines = new[] { new StockLine { Material = material, Quantity = 1 } },
            Operator = @operator,
            Tag = tag,
        });
}
