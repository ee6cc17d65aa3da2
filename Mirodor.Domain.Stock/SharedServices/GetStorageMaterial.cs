/*
 * Forwards a barcode to the stock repository's material lookup and returns the nullable material
 * id it gives, with no checks or caching of its own.
 */
using Mirodor.Domain.Stock.Repositories;

namespace Mirodor.Domain.Stock.SharedServices;

/// <summary>
/// 根据条码获取材料：托盘首条明细的物料，无库存时为 null。
/// </summary>
public sealed class GetStorageMaterial
{
    private readonly IStockRepository _stockRepository;

    public GetStorageMaterial(IStockRepository stockRepository)
    {
        _stockRepository = stockRepository;
    }

    public Task<int?> Handler(string barcode) => _stockRepository.GetMaterial(barcode);
}
