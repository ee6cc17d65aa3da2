using System;
using MediatR;

namespace Mirodor.Domain.Task.Commands
{
    /// <summary>
    /// 直接出库
    /// </summary>
    public class DirectOutboundCommand : CommandValidator<DirectOutboundCommand>, ICommand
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
        /// 目标位置
        /// </summary>
        public dynamic Destination { get; set; }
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
        /// 时间戳
        /// </summary>
        internal DateTime? Timestamp { get; set; }
        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            // Rejects a Warehouse of 0.
            RuleFor(r => r.Warehouse, "库房")
                .NotEmpty();
            // Rejects a null, empty or whitespace barcode.
            RuleFor(r => r.Barcode, "托盘条码")
                .NotEmpty();
            // No Original is carried or checked; only the destination is required.
            RuleFor(r => r.Destination, "目标位置")
                .NotEmpty();
        }

        /// <summary>
        /// 任务标识
        /// </summary>
        [Output]
        public int Id { get; private set; }
    }
}
