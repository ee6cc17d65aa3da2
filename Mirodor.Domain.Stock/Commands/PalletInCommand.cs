using System.Collections.Generic;
using Mirodor.Domain.Stock.Models;

namespace Mirodor.Domain.Stock.Commands
{
    /// <summary>
    /// 托盘入库
    /// </summary>
    public class PalletInCommand : CommandValidator<PalletInCommand>, ICommand
    {
        /// <summary>
        /// 托盘条码
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// 库存明细
        /// </summary>
        public IEnumerable<StockLine> Lines { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        public int Operator { get; set; }

        /// <summary>
        /// 标签
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// 目标位置，空时库存不落位
        /// </summary>
        public int? Destination { get; set; }

        /// <summary>
        /// 满托
        /// </summary>
        public bool? Full { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            RuleFor(r => r.Barcode, "托盘条码")
                .NotEmpty();
            // Rejects a null or empty collection.
            RuleFor(r => r.Lines, "库存明细")
                .NotEmpty();
        }
    }
}
