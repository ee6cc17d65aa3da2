/*
 * Stock detail line extending MaterialProperty with quantity, inbound and inventory times, ages in
 * days, an enabled flag, a remark and a sort order.
 */
using System;
using System.Threading.Tasks;
using Mirodor.Infrastructure.Configuration;

namespace Mirodor.Domain.Task.Models;

/// <summary>
/// Material here holds a material id as an int rather than a Material object.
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


    /// <summary>库存时间</summary>
    public DateTime InventoryTime { get; set; }


    /// <summary>库存天数</summary>
    public int InventoryAge { get; set; }


    /// <summary>物料天数</summary>
    public int? MaterialAge { get; set; }


    /// <summary>启用</summary>
    public bool? Enabled { get; set; }


    /// <summary>备注</summary>
    public object Remark { get; set; }


    /// <summary>排序</summary>
    public int? Order { get; set; }
}
