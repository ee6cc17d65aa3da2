/*
 * Carries an order number and posting user for cancelling an AGV outbound task; Validation
 * registers a not-empty rule on RequestNo alone.
 */
using Mirodor.Domain.Stock.Models;
using MediatR;

namespace Mirodor.Domain.Task.Commands
{
    /// <summary>
    /// 取消立体库任务中的AGV出库任务
    /// </summary>
    public class CancelAgvApplyOutCommand : CommandValidator<CancelAgvApplyOutCommand>, ICommand, IRequest
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string RequestNo { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        public string PostUser { get; set; }
        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
                // PostUser has no rule, so a request may arrive without an operator.
                RuleFor(r => r.RequestNo, "申请编号")
                .NotEmpty();
        }
    }
}
