/*
 * One shape shared by the inbound, outbound, update, combine, inventory, scan-inbound and
 * pallet-in commands. A barcode carries lines of material, quantity and state, and Operator and
 * Tag are set per request.
 */
using System;
using System.Collections.Generic;

namespace Mirodor.Application.Command.ViewModels
{
    using Infrastructure = Mirodor.Infrastructure.Configuration;
    public sealed class Stock
    {
        public string Barcode { get; set; }

        public IEnumerable<Line> Lines { get; set; }

        public int Operator { get; set; }

        public string Tag { get; set; }

        /// <summary>
        /// Inherits the members of MaterialProperty, and those members also map onto StockLine by
        /// name.
        /// </summary>
        public sealed class Line : Infrastructure.MaterialProperty
        {
            public int Id { get; set; }

            public int Material { get; set; }

            public decimal Quantity { get; set; }

            /// <summary>
            /// 入库时间
            /// </summary>
            public DateTime InboundTime { get; set; }

            /// <summary>
            /// 盘点时间
            /// </summary>
            public DateTime InventoryTime { get; set; }

            /// <summary>
            /// 可用状态
            /// </summary>
            public bool? Enabled { get; set; }

            /// <summary>
            /// Typed as object, so any JSON value is accepted here.
            /// </summary>
            public object Remark { get; set; }

            /// <summary>
            /// Nullable, so a line need not refer to an order.
            /// </summary>
            public int? Order { get; set; }
        }
    }
}
