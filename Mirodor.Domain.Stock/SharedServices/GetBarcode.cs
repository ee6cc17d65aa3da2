/*
 * Forwards a cell id to the stock repository's barcode lookup and returns its answer unchanged.
 * The handler holds no state beyond the injected repository.
 */
using Mirodor.Domain.Stock.Repositories;

namespace Mirodor.Domain.Stock.SharedServices;

/// <summary>
/// 获取条码：位置上托盘的条码，空位为 null。
/// </summary>
public sealed class GetBarcode
{
    private readonly IStockRepository _stockRepository;

    public GetBarcode(IStockRepository stockRepository)
    {
        _stockRepository = stockRepository;
    }

    public Task<string> Handler(int cell) => _stockRepository.GetBarcode(cell);
}
