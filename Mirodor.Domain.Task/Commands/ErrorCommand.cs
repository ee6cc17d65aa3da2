using MediatR;

namespace Mirodor.Domain.Task.Commands
{
    /// <summary>
    /// 设为错误任务
    /// </summary>
    public class ErrorCommand : CommandValidator<ErrorCommand>, ICommand
    {
        /// <summary>
        /// 任务标识
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 错误原因
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            // Rejects Id 0. Message is optional.
            RuleFor(r => r.Id, "标识")
                .NotEmpty();
        }
    }
}
