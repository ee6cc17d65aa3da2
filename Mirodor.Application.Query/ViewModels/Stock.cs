/*
 * Carries one stock entry: barcode, cell and lane, the material and batch with quantity, plus
 * quality, age, times and availability. Quantity is a plain decimal, while the dates, Overdue and
 * Enabled are nullable, so an unset value stays null.
 */
using System;

namespace Mirodor.Application.Query.ViewModels
{
    public sealed class Stock
    {
        public int Id { get; set; }

        public int Area { get; set; }

        public int? Category { get; set; }

        public string Barcode { get; set; }

        public string Cell { get; set; }

        /// <summary>
        /// Laneway is a nullable int, the same type as Cell.Laneway, while Cell here is the cell's
        /// text rather than an id.
        /// </summary>
        public int? Laneway { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string Batch { get; set; }

        public decimal Quantity { get; set; }

        /// <summary>
        /// 质量状态
        /// </summary>
        public string QualityState { get; set; }

        /// <summary>
        /// 库龄状态
        /// </summary>
        public string MaterialAgeStatus { get; set; }

        /// <summary>
        /// 入库时间
        /// </summary>
        public DateTime? InboundTime { get; set; }

        /// <summary>
        /// 盘点时间
        /// </summary>
        public DateTime? InventoryTime { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        public DateTime? ManufacturingDate { get; set; }

        /// <summary>
        /// 超期时间
        /// </summary>
        public int? Overdue { get; set; }

        /// <summary>
        /// 可用状态
        /// </summary>
        public bool? Enabled { get; set; }

        public string Remark { get; set; }

        /// <summary>
        /// Supplier, WorkorderNo and Bill are free text with no format enforced here.
        /// </summary>
        public string Supplier { get; set; }

        public string WorkorderNo { get; set; }

        public string Bill { get; set; }
    }
}
