/*
 * Names the order type to disable by its id; the handler turns its flag off and keeps the row.
 */
namespace Mirodor.Domain.Order.Commands
{
    /// <summary>
    /// 任务类型删除
    /// </summary>
    public class DeleteTypeCommand : CommandValidator<DeleteTypeCommand>, ICommand
    {
        /// <summary>
        /// 类型标识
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
