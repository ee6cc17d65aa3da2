using MediatR;

namespace Mirodor.Domain.Task.Commands
{
    /// <summary>
    /// 阻塞设置指令
    /// </summary>
    public class BlockCommand : CommandValidator<BlockCommand>, ICommand
    {
        /// <summary>
        /// 任务标识
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 堵塞原因
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            // NotEmpty rejects Id 0, so 0 can never name a task here.
            RuleFor(r => r.Id, "标识")
                .NotEmpty();
        }
    }
}
