/*
 * Passes a barcode to the stock repository's spec lookup and returns its nullable result directly,
 * so the fallback to a cell's spec is left to the caller.
 */
using Mirodor.Domain.Stock.Repositories;

namespace Mirodor.Domain.Stock.SharedServices;

/// <summary>
/// 获取规格：托盘库存的规格，未知时为 null（调用方取储位的规格）。
/// </summary>
public sealed class GetSpec
{
    private readonly IStockRepository _stockRepository;

    public GetSpec(IStockRepository stockRepository)
    {
        _stockRepository = stockRepository;
    }

    public Task<int?> Handler(string barcode) => _stockRepository.GetSpec(barcode);
}
