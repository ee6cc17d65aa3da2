using MediatR;
using System;

namespace Mirodor.Domain.Task.Commands
{
    /// <summary>
    /// 入库质检任务
    /// </summary>
    public class InfeedCheckCommand : CommandValidator<InfeedCheckCommand>, ICommand
    {
        /// <summary>
        /// 仓库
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
            // Rejects a Warehouse of 0.
            RuleFor(r => r.Warehouse, "库房")
                .NotEmpty();
            // Rejects a null, empty or whitespace barcode.
            RuleFor(r => r.Barcode, "托盘条码")
                .NotEmpty();
            // Destination is not validated, so an infeed check may be created with only an origin.
            RuleFor(r => r.Original, "操作位置")
                .NotEmpty();
        }

        /// <summary>
        /// 任务标识
        /// </summary>
        [Output]
        public int Id { get; set; }
        /// <summary>
        /// 产品
        /// </summary>
        public int? Material { get; set; }
        /// <summary>
        /// 扩展参数集合
        /// </summary>
        public string Parameters { get; set; }
    }
}
