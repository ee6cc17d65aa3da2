/*
 * Moves a pallet's stock to a new location and logs the move. If the pallet has no stock, it sends
 * a notification under the Barcode key and stops. Otherwise it reads the lines, moves the stock,
 * and records the transaction with the lines it captured before the move.
 */
using Mirodor.Domain.Stock.Repositories;

namespace Mirodor.Domain.Stock.SharedServices;

/// <summary>
/// 交易转移：托盘库存从起点移到终点（给出规格时一并更新），按交易类型记录开始与结束时间。
/// </summary>
public sealed class Relocate
{
    private readonly ICommandBus _commandBus;
    private readonly IStockRepository _stockRepository;

    public Relocate(ICommandBus commandBus, IStockRepository stockRepository)
    {
        _commandBus = commandBus;
        _stockRepository = stockRepository;
    }

    public async Task Handler(string transaction, string barcode, int? spec, int original, int destination, int @operator, string tag, (DateTime, DateTime) timestamp)
    {
        if (!await _stockRepository.HasStorage(barcode))
        {
            await _commandBus.Notify("Barcode", $"托盘[{barcode}]库存不存在", barcode);
            return;
        }
        var lines = await _stockRepository.GetLines(barcode);
        // The spec is passed through as given, including null.
        await _stockRepository.MoveStorage(barcode, destination, spec);
        // Item1 of the tuple is the begin time and Item2 is the end time.
        await _stockRepository.Record(transaction, barcode, original, destination, @operator, tag, timestamp.Item1, timestamp.Item2, lines);
    }
}
