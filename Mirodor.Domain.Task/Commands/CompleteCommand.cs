using MediatR;

namespace Mirodor.Domain.Task.Commands
{
    /// <summary>
    /// 任务完成
    /// </summary>
    public class CompleteCommand : CommandValidator<CompleteCommand>, ICommand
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
        /// 是否撤销AGV任务
        /// </summary>
        public string IsCancelAgv { get; set; }

        /// <summary>
        /// 是否撤销高位库任务
        /// </summary>
        public string IsCancelHiwms { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            // Only Id is checked (0 rejected). The IsCancelAgv and IsCancelHiwms strings may be
            // null.
            RuleFor(r => r.Id, "标识")
                .NotEmpty();
        }
    }
}
