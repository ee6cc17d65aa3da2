/*
 * Starts execution of the task named by Id; Validation has one rule, on Id.
 */
using MediatR;

namespace Mirodor.Domain.Task.Commands
{
    /// <summary>
    /// 开始执行任务
    /// </summary>
    public class ExecuteCommand : CommandValidator<ExecuteCommand>, ICommand
    {
        /// <summary>
        /// 任务标识
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            // No other field exists to check.
            RuleFor(r => r.Id, "标识")
                .NotEmpty();
        }
    }
}
