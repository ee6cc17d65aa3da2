using Mirodor.Infrastructure.Configuration;

namespace Mirodor.Domain.Stock.Models;

/// <summary>
/// 库存明细。One line of a pallet's stock with its material properties.
/// </summary>
public class StockLine : MaterialProperty
{
    /// <summary>明细标识</summary>
    public int Id { get; set; }

    /// <summary>物料</summary>
    public int Material { get; set; }

    /// <summary>数量</summary>
    public decimal Quantity { get; set; }

    /// <summary>入库时间</summary>
    public DateTime InboundTime { get; set; }

    /// <summary>盘点时间</summary>
    public DateTime InventoryTime { get; set; }

    /// <summary>可用状态</summary>
    public bool? Enabled { get; set; }

    /// <summary>备注</summary>
    public object Remark { get; set; }

    /// <summary>排序</summary>
    public int? Order { get; set; }
}
