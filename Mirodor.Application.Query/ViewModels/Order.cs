/*
 * Holds an order header (type, flow, node, state, number, creator and time) and, on detail rows,
 * the fields of one line as well. Every line field is nullable or a reference type, so a
 * header-only row can leave them unset.
 */
using System;

namespace Mirodor.Application.Query.ViewModels
{
    /// <summary>
    /// 单据；单据明细列表的每一行也是一个Order，带明细的成员
    /// </summary>
    public sealed class Order
    {
        public int Id { get; set; }

        public int Type { get; set; }

        public int Flow { get; set; }

        public int Node { get; set; }

        public string State { get; set; }

        public string No { get; set; }

        public string Creater { get; set; }

        public DateTime? CreateTime { get; set; }

        /// <summary>
        /// 当前节点对该单据类型可用的操作
        /// </summary>
        public string[][] Action { get; set; }

        /// <summary>
        /// 明细标识
        /// </summary>
        public int? LineId { get; set; }

        /// <summary>
        /// Material is an integer reference, while Code, Name and Batch carry the line's material
        /// text.
        /// </summary>
        public int? Material { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string Batch { get; set; }

        /// <summary>
        /// Quantity, Executing and Finished are independent nullable decimals; none is computed
        /// from the others here.
        /// </summary>
        public decimal? Quantity { get; set; }

        /// <summary>
        /// 作业中数量
        /// </summary>
        public decimal? Executing { get; set; }

        /// <summary>
        /// 已完成数量
        /// </summary>
        public decimal? Finished { get; set; }
    }
}
