/*
 * Carries the ids of error-feedback rows to report again, and fails validation when no id is
 * given.
 */
namespace Mirodor.Domain.Stock.Commands
{
    /// <summary>
    /// 重新发送芯片入库任务：按错误反馈标识重新上报
    /// </summary>
    public class BatchReFeedbackCommand : CommandValidator<BatchReFeedbackCommand>, ICommand
    {
        /// <summary>
        /// 错误反馈标识集合
        /// </summary>
        public int[] idList { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            // An id array that is null or empty cannot start a resend.
            RuleFor(r => r.idList, "标识")
                .NotEmpty();
        }
    }
}
