using MediatR;

namespace Mirodor.Domain.Task.Commands
{
    /// <summary>
    /// 呼叫删除
    /// </summary>
    public class CallDeleteCommand : CommandValidator<CallDeleteCommand>, ICommand
    {
        /// <summary>
        /// 任务标识
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 是否为手动
        /// </summary>
        public int ManualFlg { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        public int Operator { get; set; }
        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            // Rejects Id 0. ManualFlg and Operator are not checked.
            RuleFor(r => r.Id, "标识")
                .NotEmpty();
        }
    }
}
