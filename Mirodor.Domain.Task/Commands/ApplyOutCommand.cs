using System;
using System.Collections.Generic;
using Mirodor.Domain.Stock.Models;
using MediatR;

namespace Mirodor.Domain.Task.Commands
{
    /// <summary>
    /// 出库申请
    /// </summary>
    public partial class ApplyOutCommand : CommandValidator<ApplyOutCommand>, ICommand, IRequest
    {
        /// <summary>
        /// 库房
        /// </summary>
        public int Warehouse { get; set; }
        /// <summary>
        /// 托盘条码
        /// </summary>
        public string Barcode { get; set; }
        /// <summary>
        /// 目标
        /// </summary>
        public dynamic Destination { get; set; }
        /// <summary>
        /// 操作位置
        /// </summary>
        public dynamic Original { get; set; }
        /// <summary>
        /// 优先级
        /// </summary>
        public int? Priority { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        public int Operator { get; set; }
        /// <summary>
        /// 手动
        /// </summary>
        public bool Manual { get; set; }
        /// <summary>
        /// 附加
        /// </summary>
        public string Tag { get; set; }
        /// <summary>
        /// 上一个任务
        /// </summary>
        public int? Previous { get; set; }
        /// <summary>
        /// 物料集合
        /// Each entry is matched to one storage cell, in order. The handler stops at the first
        /// entry for which no cell is found.
        /// </summary>
        public IEnumerable<int>? Materials { get; set; }
        /// <summary>
        /// 批次
        /// </summary>
        public Batch? Batch { get; set; }
        /// <summary>
        /// 时间戳
        /// </summary>
        internal DateTime? Timestamp { get; set; }
        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            // Destination is the only field validated. Warehouse, Barcode, Original and the order
            // fields are accepted as given, so a Warehouse of 0 or a null Barcode passes.
            RuleFor(r => r.Destination, "目标位置")
                .NotEmpty();
        }

        /// <summary>
        /// 任务标识
        /// </summary>
        [Output]
        public int Id { get; private set; }

        /// <summary>
        /// 交易
        /// </summary>
        public string Transaction { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string RequestNo { get; set; }
        /// <summary>
        /// 数量
        /// Above zero, cells are taken until their line counts add up to this number. Zero or less
        /// means one cell per material entry.
        /// </summary>
        public int Qty { get; set; }
        /// <summary>
        /// NA（默认传NA）
        /// </summary>
        public string Qc { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public bool enable { get; set; }
        /// <summary>
        /// 分米栈配置
        /// </summary>
        public string IsLocal { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
    }
}
