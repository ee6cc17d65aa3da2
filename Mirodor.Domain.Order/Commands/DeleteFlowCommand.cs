/*
 * Names the workflow to disable by its id; the handler only turns the flow's flag off.
 */
namespace Mirodor.Domain.Order.Commands
{
    /// <summary>
    /// 任务流程删除
    /// </summary>
    public class DeleteFlowCommand : CommandValidator<DeleteFlowCommand>, ICommand
    {
        /// <summary>
        /// 流程标识
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            RuleFor(r => r.Id, "标识")
                .NotEmpty();
        }
    }
}
