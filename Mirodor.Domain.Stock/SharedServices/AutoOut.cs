using Mirodor.Domain.Stock.Repositories;

namespace Mirodor.Domain.Stock.SharedServices;

/// <summary>
/// 移库重写：任务完成后托盘库存移到终点（出库站台），按任务类型记录，开始时间为任务时间。
/// A pallet without stock (nothing registered) has nothing to move and is left alone.
/// </summary>
public sealed class AutoOut
{
    private readonly IStockRepository _stockRepository;

    public AutoOut(IStockRepository stockRepository)
    {
        _stockRepository = stockRepository;
    }

    public async Task Handler(string transaction, string barcode, int original, int destination, int @operator, string tag, DateTime timestamp)
    {
        if (!await _stockRepository.HasStorage(barcode)) return;
        var lines = await _stockRepository.GetLines(barcode);
        await _stockRepository.MoveStorage(barcode, destination);
        await _stockRepository.Record(transaction, barcode, original, destination, @operator, tag, timestamp, DateTime.Now, lines);
    }
}
