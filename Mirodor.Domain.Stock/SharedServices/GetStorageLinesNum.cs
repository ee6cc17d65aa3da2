/*
 * Counts the stock lines at a cell through the stock repository. A null cell id short-circuits to
 * zero, so the repository is never called without a cell.
 */
using Mirodor.Domain.Stock.Repositories;

namespace Mirodor.Domain.Stock.SharedServices;

/// <summary>
/// 查询此库位存在多少条明细；没有库位时为 0。
/// </summary>
public sealed class GetStorageLinesNum
{
    private readonly IStockRepository _stockRepository;

    public GetStorageLinesNum(IStockRepository stockRepository)
    {
        _stockRepository = stockRepository;
    }

    public async Task<int> Handler(int? cellId) => cellId == null ? 0 : await _stockRepository.GetLinesNum(cellId.Value);
}
