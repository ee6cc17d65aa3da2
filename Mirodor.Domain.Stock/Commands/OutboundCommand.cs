using System.Collections.Generic;
using Mirodor.Domain.Stock.Models;

namespace Mirodor.Domain.Stock.Commands
{
    /// <summary>
    /// 出库：明细为空时整托出库
    /// </summary>
    public class OutboundCommand : CommandValidator<OutboundCommand>, ICommand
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
        /// 
        /// </summary>
        protected override void Validation()
        {
            RuleFor(r => r.Barcode, "托盘条码")
                .NotEmpty();
        }
    }
}
