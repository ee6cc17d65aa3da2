using System.Collections.Generic;
using Mirodor.Domain.Stock.Models;

namespace Mirodor.Domain.Stock.Commands
{
    /// <summary>
    /// 申请入库（AGV 申请入库、WCS 申请入库）：登记托盘及其明细到入库源区域。
    /// Source comes in as the source area and goes out as the request id.
    /// </summary>
    public class PreScanInboundCommand : CommandValidator<PreScanInboundCommand>, ICommand
    {
        /// <summary>
        /// 申请编号
        /// </summary>
        public string RequestNo { get; set; }

        /// <summary>
        /// 托盘条码
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// 入库源区域；处理后为申请编号
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// 提交人
        /// </summary>
        public string Postuser { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        public int Operator { get; set; }

        /// <summary>
        /// 中间过站信息（条箱）
        /// </summary>
        public IEnumerable<Batch> Batchs { get; set; }

        /// <summary>
        /// 标签
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// 单据（SFC）
        /// </summary>
        public string[] Sfc { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public object Remark { get; set; }

        /// <summary>
        /// 质量状态
        /// </summary>
        public string Qc { get; set; }

        /// <summary>
        /// AGV申请入库标识
        /// </summary>
        public bool AgvApplyInFlag { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            RuleFor(r => r.Barcode, "托盘条码")
                .NotEmpty();
            RuleFor(r => r.Source, "入库源")
                .NotEmpty();
        }
    }
}
