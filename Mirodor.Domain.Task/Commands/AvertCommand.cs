using System;
using Mirodor.Domain.Task.Models;

namespace Mirodor.Domain.Task.Commands
{
    /// <summary>
    /// 规避任务创建
    /// </summary>
    public class AvertCommand : CommandValidator<AvertCommand>, ICommand
    {
        /// <summary>
        /// 
        /// </summary>
        internal const string Feature = "@Avert";
        /// <summary>
        /// 入库
        /// </summary>
        public const string Entering = nameof(Entering);
        /// <summary>
        /// 出库
        /// </summary>
        public const string Leaving = nameof(Leaving);

        /// <summary>
        /// 当前货位
        /// </summary>
        public Cell Cell { get; set; }

        /// <summary>
        /// 入库|出库
        /// </summary>
        public string Behavior { get; set; }

        /// <summary>
        /// 优先级
        /// </summary>
        public int? Priority { get; set; }

        /// <summary>
        /// 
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
            // NotEmpty rejects a null Cell.
            RuleFor(r => r.Cell, "位置")
                .NotEmpty();
            // NotEmpty rejects null, empty or whitespace. Any other string is accepted, not just
            // Entering or Leaving.
            RuleFor(r => r.Behavior, "行为")
                .NotEmpty();
        }

        /// <summary>
        /// 任务标识
        /// </summary>
        [Output]
        public int? Id { get; private set; }
    }
}
