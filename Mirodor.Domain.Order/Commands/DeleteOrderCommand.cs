namespace Mirodor.Domain.Order.Commands
{
    /// <summary>
    /// 任务删除
    /// </summary>
    public class DeleteOrderCommand : CommandValidator<DeleteOrderCommand>, ICommand
    {
        /// <summary>
        /// 任务标识
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 强制删除：为false时，有作业中明细的任务不删除
        /// </summary>
        public bool State { get; set; }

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
