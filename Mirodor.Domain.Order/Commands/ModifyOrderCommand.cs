using System;
using System.Collections.Generic;
using Mirodor.Domain.Order.Models;

namespace Mirodor.Domain.Order.Commands
{
    /// <summary>
    /// 任务修改
    /// </summary>
    public class ModifyOrderCommand : CommandValidator<ModifyOrderCommand>, ICommand
    {
        /// <summary>
        /// 任务标识
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 任务类型
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// 流程
        /// </summary>
        public int Flow { get; set; }
        /// <summary>
        /// 当前节点
        /// </summary>
        public int Node { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string No { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public string Creater { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreateTime { get; set; }
        /// <summary>
        /// 明细
        /// </summary>
        public IEnumerable<OrderLine> Lines { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            RuleFor(r => r.Id, "标识")
                .NotEmpty();
            RuleFor(r => r.Type, "任务类型")
                .NotEmpty();
            RuleFor(r => r.Flow, "流程")
                .NotEmpty();
            RuleFor(r => r.No, "单号")
                .NotEmpty();
        }
    }
}
