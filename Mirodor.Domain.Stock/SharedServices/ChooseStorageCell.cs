/*
 * Thin pass-through to IStockRepository.ChooseStorageCell, which does all the filtering and
 * first-in-first-out ordering. The handler adds no checks of its own and returns the repository's
 * nullable cell id unchanged.
 */
using Mirodor.Domain.Stock.Repositories;

namespace Mirodor.Domain.Stock.SharedServices;

/// <summary>
/// 挑选库位：出库目标（区域缓存、站台或区域）所在库房中，存放该物料、未锁定、未禁用、托盘无任务的
/// 储位，先入先出；没有时为 null。bEnable 只取可用（未冻结、质检合格、未超期）的明细；物料类型、
/// 工单、质检状态、生产日期为空时不限。isLocal（原位退库）不影响挑选。
/// </summary>
public sealed class ChooseStorageCell
{
    private readonly IStockRepository _stockRepository;

    public ChooseStorageCell(IStockRepository stockRepository)
    {
        _stockRepository = stockRepository;
    }

    public Task<int?> Handler(int destination, int goodsid, bool bEnable, string isLocal, string materialType, string workOrderNo, string qualityState, string productDate) =>
        _stockRepository.ChooseStorageCell(destination, goodsid, bEnable, materialType, workOrderNo, qualityState, productDate);
}
