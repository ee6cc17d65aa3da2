/*
 * Forwards a barcode to the stock repository's cell lookup and passes the result back untouched,
 * so null means the repository found no placed stock.
 */
using Mirodor.Domain.Stock.Repositories;

namespace Mirodor.Domain.Stock.SharedServices;

/// <summary>
/// 获取条码的库位：储位或站台；无库存或只登记未落位时为 null。
/// </summary>
public sealed class GetCell
{
    private readonly IStockRepository _stockRepository;

    public GetCell(IStockRepository stockRepository)
    {
        _stockRepository = stockRepository;
    }

    public Task<int?> Handler(string barcode) => _stockRepository.GetCell(barcode);
}
