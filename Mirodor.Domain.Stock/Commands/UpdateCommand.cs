using System.Collections.Generic;
using Mirodor.Domain.Stock.Models;

namespace Mirodor.Domain.Stock.Commands
{
    /// <summary>
    /// 更新：以明细覆盖托盘库存
    /// </summary>
    public class UpdateCommand : CommandValidator<UpdateCommand>, ICommand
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
        /// 交易类型
        /// </summary>
        public string Transaction { get; set; }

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
