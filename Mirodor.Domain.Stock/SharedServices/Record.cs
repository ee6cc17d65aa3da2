/*
 * Writes a movement record for a pallet without changing its stock. It reads the pallet's current
 * lines and then passes them, with the caller's begin and end times, to the repository's Record.
 */
using Mirodor.Domain.Stock.Repositories;

namespace Mirodor.Domain.Stock.SharedServices;

/// <summary>
/// 记录：按交易类型记录托盘一次移动（如任务取消），带托盘当前的明细，库存不变。
/// </summary>
public sealed class Record
{
    private readonly IStockRepository _stockRepository;

    public Record(IStockRepository stockRepository)
    {
        _stockRepository = stockRepository;
    }

    public async Task Handler(string transaction, string barcode, int original, int destination, int @operator, string tag, DateTime beginTime, DateTime timestamp)
    {
        // The lines are read first so that the record shows what the pallet holds at this moment.
        var lines = await _stockRepository.GetLines(barcode);
        await _stockRepository.Record(transaction, barcode, original, destination, @operator, tag, beginTime, timestamp, lines);
    }
}
