using System;
using MediatR;

namespace Mirodor.Domain.Task.Commands
{
    /// <summary>
    /// 空托盘转移
    /// </summary>
    public class BypassEmptyCommand : CommandValidator<BypassEmptyCommand>, ICommand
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
        /// 满托盘数量
        /// </summary>
        public int? Spec { get; set; }
        /// <summary>
        /// 操作位置
        /// </summary>
        public dynamic Original { get; set; }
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
            // Warehouse and Destination are not validated here, so a transfer with no destination
            // passes.
            RuleFor(r => r.Barcode, "托盘条码")
                .NotEmpty();
            // The dynamic origin only has to be non-null and non-default.
            RuleFor(r => r.Original, "操作位置")
                .NotEmpty();
        }

        /// <summary>
        /// 任务标识
        /// </summary>
        [Output]
        public int Id { get; private set; }
    }
}
