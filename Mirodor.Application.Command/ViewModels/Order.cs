/*
 * An order header with int references to its type, flow and node, plus its Lines. Quantity,
 * Executing and Finished are decimals per line. The profile maps the order to the create and
 * modify commands and each line to OrderLine.
 */
using System;
using System.Collections.Generic;

namespace Mirodor.Application.Command.ViewModels
{
    using Infrastructure = Mirodor.Infrastructure.Configuration;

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

        public IEnumerable<Line> Lines { get; set; }

        /// <summary>
        /// Inherits the members of Infrastructure.MaterialProperty, and those members also take
        /// part in AutoMapper's name matching onto OrderLine.
        /// </summary>
        public sealed class Line : Infrastructure.MaterialProperty
        {
            public int Id { get; set; }

            public int Material { get; set; }

            public decimal Quantity { get; set; }

            /// <summary>
            /// 作业中数量
            /// </summary>
            public decimal Executing { get; set; }

            /// <summary>
            /// 已完成数量
            /// </summary>
            public decimal Finished { get; set; }

            /// <summary>
            /// Nullable, so a line can exist without a stock reference.
            /// </summary>
            public int? Stock { get; set; }
        }
    }
}
